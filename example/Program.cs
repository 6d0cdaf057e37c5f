// The library's one short example: one command a job, printing the APIResponse as JSON.
using System;
using DataAccess.Common;
using DataAccess.MobileUserReg;
using Newtonsoft.Json;
using ShareModel.Common;
using ShareModel.MobileUserReg;

var a = args;
// The first argument picks the job, and the later arguments fill its model by position; too few
// arguments throw IndexOutOfRangeException before any call, e.g. "verify 9000000001" reading a[2].
APIResponse res = a.Length == 0 ? null : a[0] switch
{
    "register" => new DL_MobileUserReg().SaveMobileUserData(new PL_MobileUserReg { Name = a[1], MobileNo = a[2], LoginId = a[3], Password = a[4] }),
    "verify" => new DL_OtpVerification().GetOtpMatches(new PL_OtpVerification { MobileNo = a[1], GeneratedOTP = a[2] }),
    "resend" => new DL_OtpVerification().ResentOTP(a[1]),
    "login" => new DL_Login().GetLogin(new ClsUserMaster { LoginID = a[1], UserPassword = a[2] }),
    "upload" => new DL_MobileUserDocUpload().SaveComplainDocUploadMobile(new PL_MobileUserDocUpload
    {
        ComplainNo = a[1], ComplainNoOdp = a[2], EntryUserCode = a[3], DocTypeCode = a[4], DocTypeDesc = a[5], DocPath = a[6], DocFormat = a[7]
    }),
    "sms" => new DL_ClsCommon().CallSMSGetApi(a[1], a[2], new ComplainReg { var_1 = a[3] }),
    _ => null
};
// Null comes only from no arguments or an unknown command, and then the usage text goes to stderr
// with exit code 1.
if (res == null)
{
    Console.Error.WriteLine("usage: register NAME MOBILE LOGINID PASSWORD | verify MOBILE OTP | resend MOBILE | login LOGINID PASSWORD"
        + " | upload COMPLAINNO COMPLAINNOODP USERCODE DOCTYPECODE DOCTYPEDESC DOCPATH DOCFORMAT | sms MOBILE TEMPLATEID VALUE");
    return 1;
}
// Exit code 0 follows any response, whatever its successcode; Json.NET writes a DataTable in data
// as an array of row objects.
Console.WriteLine(JsonConvert.SerializeObject(res, Formatting.Indented));
return 0;
