using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DeviceDiscovery;
using IcmpSockets;
using Archive;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using SelfHostedWebAPI;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class WebServerTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-web-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            SelfHostedWebServer.Stop();
            Directory.Delete(_dataDirectory, true);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // the server on a free loopback port with log-in on (root user "admin"/"secret"), over the given engine
        private async Task<int> StartServer(IPingServer pingServer, bool https = false)
        {
            Directory.CreateDirectory(_dataDirectory);
            var settingStorage = new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null);
            var serverSettings = settingStorage.GetServerSettings();
            var port = FreePort();
            serverSettings.WebServerSettings.Port = port;
            serverSettings.WebServerSettings.SecurePort = FreePort();
            serverSettings.WebServerSettings.EnableHTTPS = https;
            serverSettings.WebServerSettings.Authenticate = true;
            serverSettings.WebServerSettings.Username = "admin";
            serverSettings.WebServerSettings.Password = "secret";
            settingStorage.SaveServerSettings(serverSettings);
            // no licence key: Free mode, so the server listens on this machine only
            var licenseService = new LicenseService(Fake.Create<IStateHolder>(new Dictionary<string, Func<object[], object>>()));
            var connection = await ServerConnection.Create(null, pingServer, licenseService, null, null);

            await SelfHostedWebServer.Start(connection, settingStorage, null, _dataDirectory, _dataDirectory, ex => { }, false);
            return port;
        }

        private static IPingServer Engine(Dictionary<string, Func<object[], object>> members)
        {
            members["GetAllHostStatDefs"] = args => new IHostStatDef[0];
            members.TryAdd("GetRunningCollectorsIDs", args => new string[0]);
            members.TryAdd("GetAllSummaryDetails", args => new List<ISummaryDetails>());
            return Fake.Create<IPingServer>(members);
        }

        private static HttpClient Client(int port, CookieContainer cookies = null)
        {
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = new Uri("http://localhost:" + port) };
        }

        private static Task<HttpResponseMessage> LogIn(HttpClient http, string username, string password)
        {
            return http.PostAsync("/api/account/login", JsonContent.Create(new { Username = username, Password = password }));
        }

        [Fact]
        public async Task ServesTheIndexPageAndRefusesTheApiWithoutLogin()
        {
            var port = await StartServer(Engine(new Dictionary<string, Func<object[], object>>()));

            using (var http = new HttpClient())
            {
                var index = await http.GetAsync("http://localhost:" + port + "/");
                Assert.Equal(HttpStatusCode.OK, index.StatusCode);
                Assert.Contains("<title>PingPlotter</title>", await index.Content.ReadAsStringAsync());

                var users = await http.GetAsync("http://localhost:" + port + "/api/user");
                Assert.Equal(HttpStatusCode.Unauthorized, users.StatusCode);
            }
        }

        // HTTPS on with no certificate file: the server makes one for its data folder, under a password of its own each time
        [Fact]
        public async Task HttpsWithoutACertificateServesOneMadeUnderItsOwnPassword()
        {
            var passwords = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                await StartServer(Engine(new Dictionary<string, Func<object[], object>>()), true);
                var settings = new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null).GetServerSettings().WebServerSettings;
                string thumbprint = X509CertificateLoader.LoadPkcs12FromFile(settings.CertificatePath, settings.CertificatePassword).Thumbprint;
                using (var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => certificate.Thumbprint == thumbprint }))
                    Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("https://localhost:" + settings.SecurePort + "/")).StatusCode);
                passwords.Add(settings.CertificatePassword);
                SelfHostedWebServer.Stop();
                File.Delete(settings.CertificatePath);
            }
            Assert.NotEqual(passwords[0], passwords[1]);
        }

        [Fact]
        public async Task RootCreatesAViewerWhoIsRefusedAnEdit()
        {
            var port = await StartServer(Engine(new Dictionary<string, Func<object[], object>>()));
            var root = Client(port);

            Assert.Equal(HttpStatusCode.Unauthorized, (await LogIn(root, "admin", "wrong")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await LogIn(root, "admin", "secret")).StatusCode);
            var created = await root.PostAsync("/api/user?password=view", JsonContent.Create(new { EmailAddress = "viewer@example.com", Roles = new string[0] }));
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);

            var viewer = Client(port);
            Assert.Equal(HttpStatusCode.OK, (await LogIn(viewer, "viewer@example.com", "view")).StatusCode);
            Assert.Contains("viewer@example.com", await viewer.GetStringAsync("/api/account/currentuser"));
            var edit = await viewer.PostAsync("/api/user?password=x", JsonContent.Create(new { EmailAddress = "other@example.com", Roles = new string[0] }));
            Assert.Equal(HttpStatusCode.Forbidden, edit.StatusCode);
            // a new password that the password rules refuse leaves the viewer's own in force
            string id = (await created.Content.ReadFromJsonAsync<SelfHostedWebAPI.Identity.UserDTO>()).Id;
            Assert.False((await root.PatchAsync($"/api/user?id={id}&newPassword=%20", null)).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.OK, (await LogIn(Client(port), "viewer@example.com", "view")).StatusCode);
        }

        [Fact]
        public async Task KeyValueSetIsReadBackAfterARestart()
        {
            var root = Client(await StartServer(Engine(new Dictionary<string, Func<object[], object>>())));
            await LogIn(root, "admin", "secret");
            Assert.True(bool.Parse(await (await root.PutAsync("/api/kvp/set?kvpType=Account&key=GoogleBackupPass&value=first", null)).Content.ReadAsStringAsync()));
            await root.PutAsync("/api/kvp/set?kvpType=Account&key=GoogleBackupPass&value=second", null);

            SelfHostedWebServer.Stop();
            root = Client(await StartServer(Engine(new Dictionary<string, Func<object[], object>>())));
            await LogIn(root, "admin", "secret");
            Assert.Equal("second", await root.GetStringAsync("/api/kvp/get?kvpType=Account&key=GoogleBackupPass"));
            var entry = Assert.Single(JArray.Parse(await root.GetStringAsync("/api/kvp/list?kvpType=Account")));
            Assert.Equal("GoogleBackupPass", (string)entry["Key"]);
            Assert.Equal("second", (string)entry["Value"]);
        }

        [Fact]
        public async Task LiveShareLinkOpensTheSharedSummary()
        {
            var summaries = new List<ISummaryDetails>
            {
                new SummaryDetails { UniqueID = "shared", Name = "Shared", Hosts = new List<ISummaryItem>() },
                new SummaryDetails { UniqueID = "other", Name = "Other", Hosts = new List<ISummaryItem>() },
            };
            var port = await StartServer(Engine(new Dictionary<string, Func<object[], object>>
            {
                ["GetAllSummaryDetails"] = args => summaries,
                ["FindSummaryByUniqueID"] = args => Fake.Create<ISummary>(new Dictionary<string, Func<object[], object>>()),
            }));
            var root = Client(port);
            await LogIn(root, "admin", "secret");
            var all = JArray.Parse(await root.GetStringAsync("/cmd/getsummaries"));
            var summaryId = (string)all.Single(s => (string)s["Name"] == "Shared")["UniqueID"];

            var link = JObject.Parse(await (await root.PostAsync("/api/liveshare", JsonContent.Create(new { SummaryID = summaryId, Active = true }))).Content.ReadAsStringAsync());
            var url = await root.GetStringAsync("/api/liveshare/" + link["ShareId"] + "/url");
            Assert.Equal("http://localhost:" + port + "/live/" + link["ShareId"] + "/" + link["SecurePW"], url);

            var visitor = Client(port);
            Assert.Equal(HttpStatusCode.Unauthorized, (await visitor.GetAsync("/cmd/getsummaries")).StatusCode);
            var opened = await visitor.PostAsync("/api/liveshare/open/" + link["ShareId"] + "/" + link["SecurePW"], null);
            Assert.Equal(summaryId, await opened.Content.ReadAsStringAsync());
            var shown = JArray.Parse(await visitor.GetStringAsync("/cmd/getsummaries"));
            Assert.Equal("Shared", (string)Assert.Single(shown)["Name"]);
            Assert.Single(JArray.Parse(await root.GetStringAsync("/api/liveshare/" + link["ShareId"] + "/history")));
        }

        [Fact]
        public async Task HubClientGetsAPushWhenATargetsHopUpdates()
        {
            var traceHop = new TaskCompletionSource<TraceEventHandler>();
            var collector = Fake.Create<ICollector>(new Dictionary<string, Func<object[], object>>
            {
                ["add_TraceHopEvent"] = args => { traceHop.TrySetResult((TraceEventHandler)args[0]); return null; },
                ["get_SessionID"] = args => "session-1",
            });
            var port = await StartServer(Engine(new Dictionary<string, Func<object[], object>>
            {
                ["GetRunningCollectorsIDs"] = args => new[] { "c1" },
                ["GetCollectorByID"] = args => collector,
            }));
            var cookies = new CookieContainer();
            await LogIn(Client(port, cookies), "admin", "secret");
            var hub = new HubConnectionBuilder().WithUrl("http://localhost:" + port + "/mainHub", o => o.Cookies = cookies).Build();
            var pushed = new TaskCompletionSource<string>();
            hub.On<string, DateTime>("HostUpdated", (sessionId, traceDate) => pushed.TrySetResult(sessionId));
            await hub.StartAsync();
            await hub.InvokeAsync("Register", "session-1");

            (await traceHop.Task.WaitAsync(TimeSpan.FromSeconds(10)))(new TraceEventData { CollectorId = "c1", HostID = 3, TraceDate = DateTime.UtcNow });

            Assert.Equal("session-1", await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            await hub.DisposeAsync();
        }
    }
}
