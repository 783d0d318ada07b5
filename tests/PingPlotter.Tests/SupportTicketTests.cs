using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using TicketServer;
using Ui;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class SupportTicketTests
    {
        [Fact]
        public async Task TicketWithExceptionBundleReachesTheTicketServer()
        {
            c.UserProfile.a(new AppInfo());
            ExceptionBundle bundle = ExceptionReporter.CreateBundle(new InvalidOperationException("The trace window failed."));

            using (var server = new TicketStandIn(Directory.CreateTempSubdirectory().FullName))
            {
                await SupportTicketSender.SendBundleWithFilesAsync(bundle, CancellationToken.None, "Pat Example", "pat@example.com", "Tracing stopped after a minute.");

                TicketStandIn.Ticket ticket = Assert.Single(server.Tickets);
                Assert.Equal("Pat Example", ticket.Fields["name"].Single());
                Assert.Equal("pat@example.com", ticket.Fields["email"].Single());
                Assert.Equal("The trace window failed.", ticket.Fields["subject"].Single());
                Assert.Equal("Tracing stopped after a minute.", ticket.Fields["body"].Single());
                Assert.Contains(ticket.Fields["tags"], tag => tag.StartsWith("Mac: Version: "));
                using (var zip = new ZipArchive(new MemoryStream(ticket.Files["exception.zip"])))
                using (var reader = new StreamReader(zip.GetEntry(bundle.Id + ".json").Open()))
                    Assert.Contains("CLR Version=", reader.ReadToEnd());
            }
        }
    }
}
