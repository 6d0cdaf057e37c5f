// Stand-in for the DLT SMS gateway: its token, template and send endpoints, as DL_ClsCommon.CallSMSGetApi calls them.
// It holds the templates below, delivers each SMS to its Outbox and prints it.
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs;

public static class SmsGatewayStub
{
    static readonly Dictionary<string, string> Templates = new()
    {
        ["1407161769114350582"] = "{#var_1#} is your OTP to verify your mobile number. Do not share it with anyone.",
    };

    /// <summary>
    /// Messages only reach this list and the console, and no SMS goes to any phone, unlike a real
    /// gateway, which delivers them.
    /// </summary>
    public static readonly List<(string Target, string Text)> Outbox = new();
    static readonly HashSet<string> Tokens = new();
    // Set by a test alone: every endpoint then fails, as a gateway that is down does.
    public static bool Down;

    public static void Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(HttpListenerContext context)
    {
        var (status, answer) = (401, "");
        try
        {
            var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            string path = context.Request.Url.AbsolutePath;
            string bearer = (context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            lock (Tokens)
            {
                if (Down)
                    status = 503;
                else if (path == "/token")
                {
                    if (new[] { "Username", "Password", "Service_Id" }.All(k => !string.IsNullOrEmpty((string)request[k])))
                    {
                        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                        Tokens.Add(token);
                        (status, answer) = (200, JsonConvert.SerializeObject(token));
                    }
                }
                else if (!Tokens.Contains(bearer))
                {
                    // not a token this gateway issued: the answer stays 401
                }
                else if (!Templates.TryGetValue((string)request["Content_Template_Id"] ?? "", out var text))
                    status = path == "/send" ? 400 : 404;
                else if (path == "/template")
                    (status, answer) = (200, JsonConvert.SerializeObject(new
                    {
                        Is_Flash = "false",
                        Is_Unicode = "false",
                        Message_Type = "N",
                        Consent_Template_Id = (string)null,
                        Content_Template_Id = (string)request["Content_Template_Id"],
                        Operation_Name = "Send_SMS",
                        Template_Keys_and_Values = Regex.Matches(text, @"\{#(\w+)#\}").Select(m => new { Key = m.Groups[1].Value, Value = "" }),
                    }));
                else if (path != "/send")
                    status = 404;
                else if (string.IsNullOrEmpty((string)request["Target"]))
                    status = 400;
                else
                {
                    foreach (var pair in request["Template_Keys_and_Values"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                        text = text.Replace("{#" + pair["Key"] + "#}", (string)pair["Value"]);
                    Outbox.Add(((string)request["Target"], text));
                    Console.WriteLine($"SMS to {request["Target"]}: {text}");
                    (status, answer) = (200, JsonConvert.SerializeObject(new { Status = "Sent", Message_Id = Outbox.Count.ToString() }));
                }
            }
        }
        catch (JsonException)
        {
            status = 400;
        }
        context.Response.StatusCode = status;
        using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(answer);
    }
}
