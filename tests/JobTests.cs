using DataAccess.Common;
using Newtonsoft.Json;
using Xunit;

public class JobTests
{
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
}
