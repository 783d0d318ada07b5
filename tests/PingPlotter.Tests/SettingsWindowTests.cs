using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AppShell;
using PingPlotter.Mac;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The app with its engine in this process (as AppDelegate starts it when no engine service answers); its settings
    // window opened as the HTML windows open it, on the default configuration's page.
    [Collection("App")]
    public class SettingsWindowTests
    {
        [Fact]
        public async Task ConfigurationPageComesFromTheScreenServerAndAValueSetThroughItsBridgeIsSaved()
        {
            await AppUnderTest.Started;
            string dataDirectory = new Ui.AppInfo().DataFolder;
            var window = new SettingsWindowController(App.Platform.StringTable.DefaultPingConfigName());
            var page = (Ui.HtmlScrollView)typeof(SettingsWindowController).GetField("_scriptedPage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            Assert.Contains("name=\"Engine.MaxHops\" value=\"35\"", page.GetContainer().Document.Html);

            // Unlicensed the app is Free: it keeps only the first configuration's shared settings (SettingStorage.SaveServerSettings).
            string id = AppDelegate.SettingsStore().GetServerConfiguration().ID;
            page.GetDocument().Execute("runAction('Settings/set.html', { configID: '" + id + "', path: 'Shared.LatencyLevelWarn', value: '20' })");
            window.ContentView.ButtonSave.SendAction(null, null);

            Assert.Equal(20, new SettingStorage(dataDirectory, null).GetServerConfiguration(id).Shared.LatencyLevelWarn);
        }
    }
}
