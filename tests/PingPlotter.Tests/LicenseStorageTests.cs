using System;
using System.IO;
using System.Text;
using DeviceDiscovery;
using Seldevel.Licensing;
using Ui;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class LicenseStorageTests
    {
        [Fact]
        public void StoredLicenceReadsBackAndATamperedChecksumIsSeen()
        {
            // the program's data folder, set once for the test run (AppHost keeps the first it is asked for)
            string folder = new AppInfo().DataFolder;
            string preferences = "Username=Tester";
            File.WriteAllText(Path.Combine(folder, "preferences.dat"), Convert.ToHexString(Encoding.UTF8.GetBytes(preferences)));
            var storage = new LicenseStorage(() => null);
            var token = new LicenseToken { Payload = "License=unsigned", ProductId = "PP-5", ProductName = "Tester", Hash = "ab12", StatusMode = LicenseStatusMode.Professional };

            storage.SaveLicense(token);
            Assert.Equal(token, storage.LoadLicense());

            File.WriteAllText(LicenseStorage.GetBackupPath(), "0000");
            LicenseToken afterTampering = storage.LoadLicense();
            Assert.Null(afterTampering.ProductId);
            Assert.NotEqual(LicenseStatusMode.Professional, afterTampering.StatusMode);
            Assert.Equal(preferences, afterTampering.Payload);
            foreach (string file in new[] { "preferences.dat", "license.dat", "license2.dat", "license.bak" })
                File.Delete(Path.Combine(folder, file));
        }
    }
}
