using DataAccess.Common;
using Newtonsoft.Json;
using Stubs;
using Xunit;

public class JobTests
{
    static JobTests()
    {
        SmsGatewayStub.Start("http://127.0.0.1:5080/");
    }

    const string OtpTemplate = "1407161769114350582";

    static string LastSms(string mobileNo) => SmsGatewayStub.Outbox.Last(sms => sms.Target == mobileNo).Text;

    [Fact]
    public void SendRequestGivesEachTemplateKeyItsValueAndTakesTheSettings()
    {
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
    public void TemplateSmsIsSentWithItsValueAndAnUnknownTemplateIsAnError()
    {
        var res = new DL_ClsCommon().CallSMSGetApi("9000000051", OtpTemplate, new ComplainReg { var_1 = "4711" });
        Assert.Equal("1", res.successcode);
        Assert.StartsWith("4711 is your OTP", LastSms("9000000051"));

        res = new DL_ClsCommon().CallSMSGetApi("9000000051", "999", new ComplainReg { var_1 = "4711" });
        Assert.Equal(("0", "Some error Occure"), (res.successcode, res.msg));
    }
}
