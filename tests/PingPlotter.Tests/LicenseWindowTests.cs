using System.Threading.Tasks;
using AppKit;
using AppShell;
using Xunit;

namespace PingPlotter.Tests
{
    // The licence window the app shows at start (LicenseManager.ShowLicenseWindow), in the mode an unlicensed app is in: Free.
    [Collection("App")]
    public class LicenseWindowTests
    {
        [Fact]
        public async Task InFreeModeTheLicenseWindowIsTheTrialCountdown()
        {
            AppDelegate app = await AppUnderTest.Started;
            Assert.True(AppDelegate.CurrentLicense().IsFreeMode());

            NSWindow shown = null;
            app.InvokeOnMainThread(() =>
            {
                Ui.LicenseManager.ShowLicenseWindow(false);
                shown = NSApplication.SharedApplication.KeyWindow;
            });
            var dialog = Assert.IsType<Ui.DialogConfig>(shown);
            Assert.Contains("You are trying PingPlotter.", dialog.LiteHtmlView.LiteHtmlContainer.Document.Html);
            app.InvokeOnMainThread(shown.Close);
        }
    }
}
