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
    // The app with its engine in this process (as AppDelegate starts it when no engine service answers), in a data folder
    // of its own; its settings window opened as the HTML windows open it, on the default configuration's page.
    public class SettingsWindowTests
    {
        [Fact]
        public async Task ConfigurationPageComesFromTheScreenServerAndAValueSetThroughItsBridgeIsSaved()
        {
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-gui-" + Guid.NewGuid().ToString("N"));
            CommandLineOptions.Instance.AppDataPath = dataDirectory;
            var app = new AppDelegate();
            await (Task)typeof(AppDelegate).GetMethod("StartLocalServerAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
            try
            {
                var window = new SettingsWindowController(App.Platform.StringTable.DefaultPingConfigName());
                var page = (Ui.HtmlScrollView)typeof(SettingsWindowController).GetField("_scriptedPage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                Assert.Contains("name=\"Engine.MaxHops\" value=\"35\"", page.GetContainer().Document.Html);

                string id = AppDelegate.SettingsStore().GetServerConfiguration().ID;
                page.GetDocument().Execute("runAction('Settings/set.html', { configID: '" + id + "', path: 'Engine.MaxHops', value: '20' })");
                window.ContentView.ButtonSave.SendAction(null, null);

                Assert.Equal(20, new SettingStorage(dataDirectory, null).GetServerConfiguration(id).Engine.MaxHops);
            }
            finally
            {
                AppDelegate.PingServer().Dispose();
                Directory.Delete(dataDirectory, true);
            }
        }
    }
}
