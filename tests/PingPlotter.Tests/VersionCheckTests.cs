using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AlertLog.Views;
using AppShell;
using IcmpSockets;
using PingPlotter.Mac;
using Seldevel.Common;
using UpdateServer;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class VersionCheckTests
    {
        [Fact]
        public async Task NewerVersionInTheAnswerIsOffered()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string versionFile = Path.Combine(folder, "version.json");
            File.WriteAllText(versionFile, "{\"build\":\"9999\",\"headline\":\"PingPlotter 6 is available.\",\"description\":\"PingPlotter 6 is past your maintenance.\","
                + "\"buttonHeadline\":\"Get PingPlotter 6\",\"url\":\"http://127.0.0.1:48084/PingPlotter-6.zip\",\"published\":1767225600,\"sha\":\"6.0.0\"}");
            c.UserProfile.a(new Ui.AppInfo());
            var settings = new PlatformSettings();
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(AppDelegate).GetMethod("SetLicenseService", flags).Invoke(null, new object[] { new LicenseService(new LicenseServiceTests.MemoryState()) });
            typeof(AppDelegate).GetField("settingsFile", flags).SetValue(null, new SettingsFile(folder, SettingsFile.DefaultFileName, new SerializableSettings[] { settings }));

            using (new UpdateStandIn(versionFile))
                await VersionChecker.CheckForUpdatesAsync(settings, false);

            object offered = typeof(NewVersionModalController).GetField("ExistingInstance", flags).GetValue(null);
            Assert.NotNull(offered);
            Assert.Equal("http://127.0.0.1:48084/PingPlotter-6.zip", typeof(NewVersionModalController).GetField("downloadUrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(offered));
            Assert.Contains("\"updateAvailable\":\"Yes\"", settings.LastVersioncheckResults);
        }
    }
}
