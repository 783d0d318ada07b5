using System.Collections.Generic;
using System.Dynamic;
using App.Metrics;
using MetaUI;
using ScreenService;
using Seldevel.Licensing;
using Xunit;

namespace PingPlotter.Tests
{
    public class SettingsPageTests
    {
        [Fact]
        public void AConfigurationsPageShowsItsSettingsAndAChangeMadeThroughAnActionIsSaved()
        {
            // a data directory of its own, with the test ping type registered
            using (var settings = new SettingStorageTests())
            {
                var storage = settings.Open();
                storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
                var server = storage.GetServerSettings();
                var configID = storage.GetServerConfiguration().ID;
                var screens = new ScreenServer(new ResourceLoader(), null);

                var request = new ScreenRequest { Page = "Settings/config.html", EditableSettings = new MetaSettings(server), RequestParams = new ExpandoObject() };
                ((IDictionary<string, object>)request.RequestParams)["configID"] = configID;
                var page = screens.GetPage(request);
                Assert.Contains("name=\"Engine.MaxHops\" value=\"35\"", page.HTML);

                var change = new ScreenRequest { Page = "Settings/set.html", EditableSettings = page.EditableSettings, RequestParams = new ExpandoObject() };
                var args = (IDictionary<string, object>)change.RequestParams;
                args["configID"] = configID;
                args["path"] = "Engine.MaxHops";
                args["value"] = "20";
                screens.DoAction(change).EditableSettings.Root.Save(server);
                storage.SaveServerSettings(server);

                Assert.Equal(20, settings.Open().GetServerConfiguration(configID).Engine.MaxHops);
            }
        }
    }
}
