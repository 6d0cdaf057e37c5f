/*
 * Sends a templated SMS through a REST gateway in three chained POSTs, each to a URL read from
 * appSettings. CallSMSGetApi first gets a bearer token using the credential JSON built by
 * Token_Req. It then asks the gateway to describe the template named by tempId. Finally it posts
 * the send request that Get_Req_For_SendSms builds from that description, the target number and
 * the ComplainReg values. The token goes in the same Authorization header on the second and third
 * calls. The result is returned as an APIResponse whose successcode is "1" only when the final
 * send returns HTTP 200, and the remaining classes are the JSON shapes of these requests and
 * responses.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using ShareModel.Common;
using System.Configuration;
using RestSharp;

namespace DataAccess.Common
{
    public class DL_ClsCommon
    {
        /// <summary>
        /// Holds the result of the current call and is replaced at the start of each CallSMSGetApi,
        /// so one instance should not serve overlapping calls.
        /// </summary>
        APIResponse res;
        public APIResponse CallSMSGetApi(string MobileNo, string tempId, ComplainReg complainReg)
        {
            try
            {
                res = new APIResponse();

                //Get Token code
                var client = new RestClient(ConfigurationManager.AppSettings["Get_Token_url"]);
                client.Timeout = -1;

                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/json; charset=utf-8");
                string strTokenReqObj = Token_Req();
                request.AddParameter("application/json", strTokenReqObj, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
                var token = response.Content;
                // The token comes back as a JSON string literal, so its double quotes become
                // spaces and are trimmed away; for example the body "abc" with its quotes turns
                // into abc.
                token = token.Replace('"', ' ').Trim();
                var authorizationVal = "Bearer " + token;


                //Template code
                var client1 = new RestClient(ConfigurationManager.AppSettings["Get_Send_Request_Sample_url"]);
                client1.Timeout = -1;

                var request1 = new RestRequest(Method.POST);
                request1.AddHeader("Authorization", authorizationVal);
                request1.AddHeader("Content-Type", "application/json; charset=utf-8");
                // The template lookup body is built by hand with single-quoted names. tempId is
                // placed between quotes as given, and Consent_Template_Id is sent as the text null
                // rather than a JSON null.
                StringBuilder sb = new StringBuilder();
                sb.Append("{");
                sb.Append("'Content_Template_Id':'" + tempId + "',");
                sb.Append("'Consent_Template_Id':'null',");
                sb.Append("'Operation_Name':'Send_SMS'");
                sb.Append("}");
                request1.AddParameter("application/json; charset=utf-8", sb, ParameterType.RequestBody);

                IRestResponse response1 = client1.Execute(request1);
                // An empty body deserializes to null and is handled by the check below; a body
                // that is not valid JSON throws and ends in the catch.
                smsRes smsResAPI = JsonConvert.DeserializeObject<smsRes>(response1.Content);

                // If no template description comes back, the send is skipped and the call reports
                // code 0 with a generic message.
                if (smsResAPI != null)
                {
                    // Call Send Sms Code
                    var client2 = new RestClient(ConfigurationManager.AppSettings["Send_Sms_url"]);
                    client2.Timeout = -1;

                    var request2 = new RestRequest(Method.POST);
                    request2.AddHeader("Authorization", authorizationVal);
                    request2.AddHeader("Content-Type", "application/json; charset=utf-8");

                    // The flags and ids from the template description are copied into the send
                    // request, so the gateway receives the same template it just described.
                    string strSendSmsReq = Get_Req_For_SendSms(MobileNo, smsResAPI, complainReg);
                    request2.AddParameter("application/json; charset=utf-8",strSendSmsReq, ParameterType.RequestBody);
                    IRestResponse response2 = client2.Execute(request2);

                    // Only HTTP 200 counts as sent. Both branches return the gateway's raw body as
                    // data, so callers can inspect its reply.
                    if (HttpStatusCode.OK == response2.StatusCode)
                    {
                            res.successcode = "1";
                            res.data = response2.Content;
                    }
                    else
                    {
                        res.successcode = "0";
                        res.data = response2.Content;

                    }
                }
                else
                {
                    res = new APIResponse();
                    res.successcode = "0";
                    res.msg = "Some error Occure";
                }
            }
            catch (Exception ex)
            {
                // Any exception from configuration, network or JSON handling ends here. res was
                // already created at the top, so it is reused with its data cleared.
                res.successcode = "0";
                res.msg = ex.Message;
                res.data = null;
            }
            return res;
        }

        /// <summary>
        /// Serializes the gateway login (appSettings smsUser, smsPassword and smssenderId) as the
        /// token request body, with Token_Id fixed at "1" and IP_Addresses sent as null.
        /// </summary>
        public string Token_Req()
        {
            Token_Parameter token_Parameter = new Token_Parameter();
            token_Parameter.Username = ConfigurationManager.AppSettings["smsUser"];
            token_Parameter.Password = ConfigurationManager.AppSettings["smsPassword"];
            token_Parameter.Service_Id = ConfigurationManager.AppSettings["smssenderId"];
            token_Parameter.Token_Id = "1";
            token_Parameter.IP_Addresses = null;
            return JsonConvert.SerializeObject(token_Parameter);
        }

        /// <summary>
        /// obj is the description returned by the template lookup. Header and Entity_Id come from
        /// appSettings and the target is the caller's number.
        /// </summary>
        public string Get_Req_For_SendSms(string MobileNo, smsRes obj,ComplainReg complainReg)
        {
            smsRes smsObj = new smsRes();
            smsObj.Header = ConfigurationManager.AppSettings["smsHeader"];
            smsObj.Target = MobileNo;
            smsObj.Is_Flash = obj.Is_Flash;
            smsObj.Is_Unicode = obj.Is_Unicode;
            smsObj.Message_Type = obj.Message_Type;
            smsObj.Entity_Id = ConfigurationManager.AppSettings["Entity_Id"];
            smsObj.Consent_Template_Id = obj.Consent_Template_Id;
            smsObj.Content_Template_Id = obj.Content_Template_Id;

            // The output array matches obj's placeholder list in length and position, so
            // obj.Template_Keys_and_Values must not be null. A key other than var or var_1 to
            // var_10 leaves its slot null, and that slot is serialized as a JSON null entry.
            Template_Keys_and_ValuesCLS[] keysAndValues = new Template_Keys_and_ValuesCLS[obj.Template_Keys_and_Values.Length];
            for (int i = 0; i < obj.Template_Keys_and_Values.Length; i++)
            {
                // Keys var and var_1 both take complainReg.var_1. For example, keys var and var_2
                // yield the pairs (var, var_1 value) and (var_2, var_2 value).
                if (obj.Template_Keys_and_Values[i].Key == "var" || obj.Template_Keys_and_Values[i].Key == "var_1")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    if (obj.Template_Keys_and_Values[i].Key == "var_1")
                    {
                        keysAndValues[i].Value = complainReg.var_1;
                    }
                    else if (obj.Template_Keys_and_Values[i].Key == "var")
                    {
                        keysAndValues[i].Value = complainReg.var_1;
                    }
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_2")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_2;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_3")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_3;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_4")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_4;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_5")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_5;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_6")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_6;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_7")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_7;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_8")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_8;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_9")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_9;
                }
                else if (obj.Template_Keys_and_Values[i].Key == "var_10")
                {
                    keysAndValues[i] = new Template_Keys_and_ValuesCLS();
                    keysAndValues[i].Key = obj.Template_Keys_and_Values[i].Key;
                    keysAndValues[i].Value = complainReg.var_10;
                }
            }
            smsObj.Template_Keys_and_Values = keysAndValues;
            return JsonConvert.SerializeObject(smsObj);
        }
    }

    /// <summary>
    /// Body of the token request; Token_Req serializes it, and the property names become the JSON
    /// keys.
    /// </summary>
    public class Token_Parameter
    {
        public string Service_Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Token_Id { get; set; }
        public List<object> IP_Addresses { get; set; }
    }

    /// <summary>
    /// Serves both as the template description read back from the gateway and as the send request
    /// body. Get_Req_For_SendSms does not set Operation_Name, so it is sent as null.
    /// </summary>
    public class smsRes
    {
        public string Header { get; set; }
        public string Target { get; set; }
        public string Is_Flash { get; set; }
        public string Entity_Id { get; set; }
        public string Is_Unicode { get; set; }
        public string Message_Type { get; set; }
        public string Consent_Template_Id { get; set; }
        public string Content_Template_Id { get; set; }
        public string Operation_Name { get; set; }
        public Template_Keys_and_ValuesCLS[] Template_Keys_and_Values { get; set; }
    }

    public class Template_Keys_and_ValuesCLS
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Carries the placeholder values for the SMS template. Get_Req_For_SendSms reads var_1 to
    /// var_10, and the property named var is not read there.
    /// </summary>
    public class ComplainReg
    {
        public string var { get; set; }
        public string var_1 { get; set; }
        public string var_2 { get; set; }
        public string var_3 { get; set; }
        public string var_4 { get; set; }
        public string var_5 { get; set; }
        public string var_6 { get; set; }
        public string var_7 { get; set; }
        public string var_8 { get; set; }
        public string var_9 { get; set; }
        public string var_10 { get; set; }
    }
}
