using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceDiscovery;
using IcmpSockets;
using SelfHostedWebAPI;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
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

        [Fact]
        public async Task ServesTheIndexPageAndRefusesTheApiWithoutLogin()
        {
            Directory.CreateDirectory(_dataDirectory);
            var settingStorage = new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null);
            var serverSettings = settingStorage.GetServerSettings();
            var port = FreePort();
            serverSettings.WebServerSettings.Port = port;
            serverSettings.WebServerSettings.SecurePort = FreePort();
            serverSettings.WebServerSettings.EnableHTTPS = false;
            serverSettings.WebServerSettings.Authenticate = true;
            settingStorage.SaveServerSettings(serverSettings);
            var pingServer = Fake.Create<IPingServer>(new Dictionary<string, Func<object[], object>>
            {
                ["GetAllHostStatDefs"] = args => new IHostStatDef[0],
            });
            // no licence key: Free mode, so the server listens on this machine only
            var licenseService = new LicenseService(Fake.Create<IStateHolder>(new Dictionary<string, Func<object[], object>>()));
            var connection = await ServerConnection.Create(null, pingServer, licenseService, null, null);

            await SelfHostedWebServer.Start(connection, settingStorage, null, _dataDirectory, _dataDirectory, ex => { }, false);

            using (var http = new HttpClient())
            {
                var index = await http.GetAsync("http://localhost:" + port + "/");
                Assert.Equal(HttpStatusCode.OK, index.StatusCode);
                Assert.Contains("<title>PingPlotter</title>", await index.Content.ReadAsStringAsync());

                var users = await http.GetAsync("http://localhost:" + port + "/api/user");
                Assert.Equal(HttpStatusCode.Unauthorized, users.StatusCode);
            }
        }
    }
}
