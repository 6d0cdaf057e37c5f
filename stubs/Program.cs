// Starts both stand-ins on 127.0.0.1 (the ports that example/App.config names) and runs until stopped.
using Stubs;

SqlServerStub.Start(14330);
SmsGatewayStub.Start("http://127.0.0.1:5080/");
Console.WriteLine("SQL Server stand-in on 127.0.0.1:14330, SMS gateway stand-in on http://127.0.0.1:5080/; Ctrl+C stops them.");
Thread.Sleep(Timeout.Infinite);
