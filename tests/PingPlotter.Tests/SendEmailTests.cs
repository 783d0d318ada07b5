using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Settings.Server;
using Xunit;

namespace PingPlotter.Tests
{
    // SendEmail's test, on the alert AlertSystemTests sets up.
    public partial class AlertSystemTests
    {
        // The action's default templates: the HTML one shows the time graph by its attachment tag.
        [Fact]
        public async Task SendEmailDeliversTheDefaultTemplateToTheSmtpServer()
        {
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var received = ReceiveMailAsync(smtp);
            var system = StartAlert(() => new SendEmail(), ConditionStateTrigger.NotifyOnFail, new JObject { ["SendEmailTo"] = "ops@example.test" });
            system.EmailSettings = new EmailSettings { ReturnAddress = "pingplotter@example.test", SmtpServer = "127.0.0.1", ServerPort = ((IPEndPoint)smtp.LocalEndpoint).Port, UseStartTls = false };

            Trace(20, 300);

            var mail = await received.WaitAsync(TimeSpan.FromSeconds(20));
            smtp.Stop();
            Assert.Contains("To: ops@example.test", mail);
            Assert.Contains("Subject: target.test Down!", mail);
            Assert.Contains("Alert \"Slow\" fired for target.test (127.0.0.1)", mail);
            Assert.Contains("<h2>Alert \"Slow\" fired for target.test (127.0.0.1)</h2>", mail);
            Assert.Contains("<img src=\"cid:target.test-timegraph.png\" />", mail);
            Assert.Equal("Sent email, to ops@example.test", system.GetAlertLogEntries().Single().ActionDesc);
        }

        // A loopback SMTP server for one message: the message's DATA as it came.
        private static async Task<string> ReceiveMailAsync(TcpListener listener)
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            var data = new StringBuilder();
            await writer.WriteLineAsync("220 localhost");
            for (var line = await reader.ReadLineAsync(); line != null && !line.StartsWith("QUIT"); line = await reader.ReadLineAsync())
            {
                if (line.StartsWith("DATA"))
                {
                    await writer.WriteLineAsync("354 go on");
                    for (line = await reader.ReadLineAsync(); line != "."; line = await reader.ReadLineAsync())
                        data.AppendLine(line);
                }
                await writer.WriteLineAsync("250 ok");
            }
            await writer.WriteLineAsync("221 bye");
            return data.ToString();
        }
    }
}
