/*
 * Drives each data-access job end to end against SqlServerStub and SmsGatewayStub, which the
 * static constructor starts once on the ports stubs/Program.cs uses. Users and sent SMS stay in
 * the stubs for the whole run, so each test uses its own mobile numbers and login IDs and reads
 * OTPs back from the newest SMS to its number. WhileGatewayDown makes the gateway fail for the
 * length of one job.
 */
using System.Data;
using System.Text.RegularExpressions;
using DataAccess.Common;
using DataAccess.MobileUserReg;
using Newtonsoft.Json;
using ShareModel.Common;
using ShareModel.MobileUserReg;
using Stubs;
using Xunit;

public class JobTests
{
    /// <summary>
    /// This must run once per test run, because a second Start on the same port would fail to bind.
    /// </summary>
    static JobTests()
    {
        SqlServerStub.Start(14330);
        SmsGatewayStub.Start("http://127.0.0.1:5080/");
    }

    /// <summary>
    /// This is the only template SmsGatewayStub knows; any other id, such as "999" below, is
    /// refused.
    /// </summary>
    const string OtpTemplate = "1407161769114350582";

    static APIResponse Register(string mobileNo, string loginId, string password) =>
        new DL_MobileUserReg().SaveMobileUserData(new PL_MobileUserReg { Name = "Test " + loginId, MobileNo = mobileNo, LoginId = loginId, Password = password });

    static string LastSms(string mobileNo) => SmsGatewayStub.Outbox.Last(sms => sms.Target == mobileNo).Text;

    /// <summary>
    /// OTPs from SqlServerStub lie between 100000 and 999999, so the first six-digit run of the
    /// text is the code: "482913 is your OTP..." gives "482913".
    /// </summary>
    static string Otp(string mobileNo) => Regex.Match(LastSms(mobileNo), @"\d{6}").Value;

    static (string, string) Verify(string mobileNo, string otp)
    {
        var res = new DL_OtpVerification().GetOtpMatches(new PL_OtpVerification { MobileNo = mobileNo, GeneratedOTP = otp });
        return (res.successcode, res.msg);
    }

    static APIResponse WhileGatewayDown(Func<APIResponse> job)
    {
        SmsGatewayStub.Down = true;
        // The finally block clears the flag even when the job throws, so later tests see a working
        // gateway.
        try { return job(); } finally { SmsGatewayStub.Down = false; }
    }

    static APIResponse Login(string loginId, string password) =>
        new DL_Login().GetLogin(new ClsUserMaster { LoginID = loginId, UserPassword = password });

    [Fact]
    public void SendRequestGivesEachTemplateKeyItsValueAndTakesTheSettings()
    {
        // The keys test placeholder mapping: "var" is expected to take var_1's value, and "var_10"
        // must get var_10's value, not var_1's.
        var template = new smsRes
        {
            Content_Template_Id = "T1",
            Template_Keys_and_Values = new[] { "var", "var_1", "var_2", "var_10" }.Select(k => new Template_Keys_and_ValuesCLS { Key = k, Value = "" }).ToArray(),
        };
        var request = JsonConvert.DeserializeObject<smsRes>(
            new DL_ClsCommon().Get_Req_For_SendSms("9000000001", template, new ComplainReg { var_1 = "a", var_2 = "b", var_10 = "j" }));
        Assert.Equal(new[] { "a", "a", "b", "j" }, request.Template_Keys_and_Values.Select(k => k.Value));
        Assert.Equal(("BKEND", "9000000001", "1001", "T1"), (request.Header, request.Target, request.Entity_Id, request.Content_Template_Id));
    }

    [Fact]
    public void RegisterReturnsTheUserWithoutTheOtpSendsItBySmsAndRefusesAKnownNumber()
    {
        var res = Register("9000000011", "ravi", "pw1");
        Assert.Equal("1", res.successcode);
        var table = Assert.IsType<DataTable>(res.data);
        Assert.Equal("9000000011", table.Rows[0]["MobileNo"]);
        // The OTP column that SqlServerStub returns must be gone from data; the code arrives only
        // by SMS.
        Assert.False(table.Columns.Contains("GeneratedOTP"));
        Assert.Matches(@"^\d{6} is your OTP", LastSms("9000000011"));

        res = Register("9000000011", "ravi2", "pw1");
        Assert.Equal(("2", "Mobile No. already Exists"), (res.successcode, res.msg));

        res = WhileGatewayDown(() => Register("9000000012", "ravi3", "pw1"));
        // With the gateway down the job gives "0" and a generic message, although SqlServerStub
        // has already stored the user and its OTP.
        Assert.Equal(("0", "Some error Occure"), (res.successcode, res.msg));
    }

    [Fact]
    public void VerifyMatchesTheSentOtpOnly()
    {
        Register("9000000021", "meera", "pw2");
        // "000000" can never match, since OTPs from SqlServerStub start at 100000.
        Assert.Equal(("2", "OTP not matched"), Verify("9000000021", "000000"));
        Assert.Equal(("1", "success"), Verify("9000000021", Otp("9000000021")));
        // An unknown number gets no row back, which the job reports as "Record not found".
        Assert.Equal(("0", "Record not found"), Verify("9000000029", "123456"));
    }

    [Fact]
    public void ResendReplacesTheOtp()
    {
        Register("9000000031", "kiran", "pw3");
        string first = Otp("9000000031");
        var res = new DL_OtpVerification().ResentOTP("9000000031");
        Assert.Equal("1", res.successcode);
        Assert.False(((DataTable)res.data).Columns.Contains("GeneratedOTP"));
        Assert.NotEqual(first, Otp("9000000031"));
        // Resend overwrites the stored OTP, so the first code now gives "2".
        Assert.Equal("2", Verify("9000000031", first).Item1);
        Assert.Equal("1", Verify("9000000031", Otp("9000000031")).Item1);

        res = WhileGatewayDown(() => new DL_OtpVerification().ResentOTP("9000000031"));
        Assert.Equal(("0", "Some error Occure"), (res.successcode, res.msg));

        res = new DL_OtpVerification().ResentOTP("9000000039");
        Assert.Equal(("0", "Record not found"), (res.successcode, res.msg));
    }

    [Fact]
    public void LoginNeedsAVerifiedUserAndTheRightPassword()
    {
        Register("9000000041", "leela", "pw4");
        var res = Login("leela", "pw4");
        // The login is refused before verification, because SqlServerStub's login lookup matches
        // verified users only.
        Assert.Equal(("0", "Login-ID and Password not approved."), (res.successcode, res.msg));
        Verify("9000000041", Otp("9000000041"));
        Assert.Equal("Login-ID and Password not approved.", Login("leela", "wrong").msg);

        res = Login("leela", "pw4");
        Assert.Equal("1", res.successcode);
        Assert.Equal("9000000041", ((DataTable)res.data).Rows[0]["MobileNo"]);

        // A null login ID leaves @LoginId unsupplied, so SqlServerStub answers error 201 naming
        // it, and msg is expected to carry that text.
        res = Login(null, "pw4");
        Assert.Equal("0", res.successcode);
        Assert.Contains("@LoginId", res.msg);
    }

    [Fact]
    public void UploadSavesTheDocumentRecord()
    {
        var res = new DL_MobileUserDocUpload().SaveComplainDocUploadMobile(new PL_MobileUserDocUpload
        {
            ComplainNo = "CMP-1", ComplainNoOdp = "ODP-1", EntryUserCode = "U1", DocTypeCode = "DT1", DocTypeDesc = "Identity proof", DocPath = "/up/CMP-1/id.pdf", DocFormat = "pdf",
        });
        Assert.Equal("1", res.successcode);
        // Unlike register and login, upload returns its table as a JSON string; every
        // SqlServerStub column is text, so DocId casts to string.
        var saved = JsonConvert.DeserializeObject<DataTable>((string)res.data).Rows[0];
        Assert.Equal("/up/CMP-1/id.pdf", saved["DocPath"]);
        Assert.NotEmpty((string)saved["DocId"]);
    }

    [Fact]
    public void TemplateSmsIsSentWithItsValueAndAnUnknownTemplateIsAnError()
    {
        var res = new DL_ClsCommon().CallSMSGetApi("9000000051", OtpTemplate, new ComplainReg { var_1 = "4711" });
        Assert.Equal("1", res.successcode);
        Assert.StartsWith("4711 is your OTP", LastSms("9000000051"));

        res = new DL_ClsCommon().CallSMSGetApi("9000000051", "999", new ComplainReg { var_1 = "4711" });
        Assert.Equal(("0", "Some error Occure"), (res.successcode, res.msg));
    }
}
