using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using AppShell;
using MetaUI;
using PingPlotter.Mac;
using Seldevel.ScriptedDOMPage;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Xunit;

namespace PingPlotter.Tests
{
    // The app with its engine in this process (as AppDelegate starts it when no engine service answers); its settings
    // window opened as the HTML windows open it, on the default configuration's pages.
    [Collection("App")]
    public class SettingsWindowTests
    {
        private static T Field<T>(SettingsWindowController window, string name) =>
            (T)typeof(SettingsWindowController).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);

        [Fact]
        public async Task ConfigurationPageComesFromTheScreenServerAndAValueSetThroughItsBridgeIsSaved()
        {
            await AppUnderTest.Started;
            string dataDirectory = new Ui.AppInfo().DataFolder;
            var window = new SettingsWindowController(App.Platform.StringTable.DefaultPingConfigName());
            var page = Field<Ui.HtmlScrollView>(window, "_scriptedPage");
            Assert.Contains("name=\"Engine.MaxHops\" value=\"35\"", page.GetContainer().Document.Html);

            // Unlicensed the app is Free: it keeps only the first configuration's shared settings (SettingStorage.SaveServerSettings).
            string id = AppDelegate.SettingsStore().GetServerConfiguration().ID;
            page.GetDocument().Execute("runAction('Settings/set.html', { configID: '" + id + "', path: 'Shared.LatencyLevelWarn', value: '20' })");
            window.ContentView.ButtonSave.SendAction(null, null);

            Assert.Equal(20, new SettingStorage(dataDirectory, null).GetServerConfiguration(id).Shared.LatencyLevelWarn);
        }

        [Fact]
        public async Task PacketSizeSavedInTheWindowIsTheOneATraceAlreadyRunningProbesWith()
        {
            AppDelegate app = await AppUnderTest.Started;
            string id = AppDelegate.SettingsStore().GetServerConfiguration().ID;
            string collectorID = AppDelegate.PingServer().CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, id, TimeSpan.FromMilliseconds(500), null, true);
            SettingsWindowController window = null;
            app.InvokeOnMainThread(() => window = new SettingsWindowController(App.Platform.StringTable.DefaultPingConfigName()));
            var page = Field<Ui.HtmlScrollView>(window, "_scriptedPage");
            try
            {
                using (var capture = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp) { ReceiveTimeout = 10000 })
                {
                    capture.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                    app.InvokeOnMainThread(() => page.GetDocument().Execute("runAction('Settings/set.html', { configID: '" + id + "', path: 'Engine.PacketSize', value: '123' })"));
                    app.InvokeOnMainThread(() => window.ContentView.ButtonSave.SendAction(null, null));

                    // an echo request (ICMP type 8 after the IPv4 header) to 127.0.0.1 of the saved size, within seconds
                    var packet = new byte[1500];
                    int length;
                    DateTime until = DateTime.UtcNow.AddSeconds(10);
                    do
                        length = capture.Receive(packet);
                    while ((length != 123 || packet[(packet[0] & 0x0f) * 4] != 8) && DateTime.UtcNow < until);
                    Assert.Equal(123, length);
                }
            }
            finally
            {
                AppDelegate.PingServer().CloseCollector(collectorID);
                AppDelegate.SettingsStore().GetServerConfiguration(id).Engine.PacketSize = 56;
            }
        }

        [Fact]
        public async Task PacketTypeChosenOnItsPageIsTheOneATraceOfTheConfigurationProbesWith()
        {
            AppDelegate app = await AppUnderTest.Started;
            SettingsWindowController window = null;
            app.InvokeOnMainThread(() => window = new SettingsWindowController(App.Platform.StringTable.EditPingConfigName()));
            var page = Field<Ui.HtmlScrollView>(window, "_scriptedPage");
            var viewModel = Field<SettingsViewModel>(window, "_viewModel");
            Assert.Contains("<option value=\"CoreFoundationPacketGen\" selected=\"\">ICMP</option>", page.GetContainer().Document.Html);
            // options that the page's script puts in place of the list's: the list holds them alone, the selected one shown
            var controls = (System.Collections.Generic.Dictionary<ControlHtmlElement, Ui.IControlHost>)typeof(Ui.HtmlScrollView).GetField("controlsByElement", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            ControlHtmlElement pingType = null;
            Menus.ComboBoxWithHistory list = null;
            for (int i = 0; i < 50 && pingType == null; i++)
            {
                await Task.Delay(100);
                app.InvokeOnMainThread(() =>
                {
                    pingType = controls.Keys.FirstOrDefault(control => control.ID == "pingType" && controls[control].GetControl().Superview != null);
                    list = pingType == null ? null : (Menus.ComboBoxWithHistory)controls[pingType];
                });
            }
            app.InvokeOnMainThread(() => pingType.HtmlElement.InnerHtml = "<option value=\"a\">A</option><option value=\"b\" selected>B</option>");
            for (int i = 0; i < 50 && list.StringValue == ""; i++)
                await Task.Delay(100);
            Assert.Equal("B", list.StringValue);

            // Free mode: the page offers ICMP only (UDP needs Standard), and the window does not take UDP
            Assert.DoesNotContain("UnixUdpPacketGen", page.GetContainer().Document.Html);
            string id = AppDelegate.SettingsStore().GetServerConfiguration().ID;
            app.InvokeOnMainThread(() => page.GetDocument().Execute("runAction('Settings/set.html', { configID: '" + id + "', path: 'Engine.PingTypeID', value: 'UnixUdpPacketGen' })"));
            Assert.Equal("CoreFoundationPacketGen", viewModel.GetPingType());

            // behind the licence check: UDP taken as the window takes a packet type; the page comes back with UDP's own settings
            app.InvokeOnMainThread(() =>
            {
                viewModel.CurrentConfigMeta[SettingIDs.CLIENT_CONFIGURATION][SettingIDs.CLIENT_CONFIGURATION_PING_TYPE].SetValue("UnixUdpPacketGen");
                viewModel.SetPingType("UnixUdpPacketGen");
            });
            for (int i = 0; i < 50 && !page.GetContainer().Document.Html.Contains("id=\"TargetPortStart\" value=\"33434\""); i++)
                await Task.Delay(100);
            Assert.Contains("id=\"TargetPortStart\" value=\"33434\"", page.GetContainer().Document.Html);

            // Free mode keeps no packet type (SettingStorage.SaveServerSettings): the window's settings go to an engine
            // behind that check, as the view model's Save hands them on.
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-packettype-" + Guid.NewGuid().ToString("N"));
            using (var engine = (AlertClient.CloudConnectHost)PingServerTests.Engine(dataDirectory))
            using (var capture = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Udp) { ReceiveTimeout = 10000 })
            {
                engine.SaveMetaSettings(new MetaSettings { Root = viewModel.Settings[SettingIDs.CLIENT_CONFIGURATION_SERVER_CHANGES] });
                capture.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                engine.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, id, TimeSpan.FromMilliseconds(500), null, true);

                // a UDP datagram to the packet type's ports on 127.0.0.1 (IPv4 header, then the UDP header's ports), of the
                // configuration's packet size
                var packet = new byte[1500];
                int port, length;
                do
                {
                    length = capture.Receive(packet);
                    port = (packet[(packet[0] & 0x0f) * 4 + 2] << 8) | packet[(packet[0] & 0x0f) * 4 + 3];
                } while (port < 33434 || port > 33625);
                Assert.Equal(56, length);
            }
            Directory.Delete(dataDirectory, true);
        }
    }
}
