using System;
using System.IO;
using DeviceDiscovery;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    public class SettingStorageTests : IDisposable
    {
        // a ping type's own settings, as a packet generator brings them
        public class PingTypeSettings : SettingsBase, IPacketGeneratorSettings
        {
            [Setting(64)]
            public int Ttl { get; set; }
        }

        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-settings-" + Guid.NewGuid().ToString("N"));

        public SettingStorageTests()
        {
            Directory.CreateDirectory(_dataDirectory);
            lock (HubConfiguration.PacketGenInfoList)
            {
                if (HubConfiguration.PacketGenInfoList.Count == 0)
                    HubConfiguration.PacketGenInfoList.Add(new PacketGenInfo { ID = "TestPing", Name = "ICMP", CreateSettings = info => new PingTypeSettings() });
            }
        }

        public void Dispose()
        {
            Directory.Delete(_dataDirectory, true);
        }

        internal SettingStorage Open()
        {
            return new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null);
        }

        [Fact]
        public void ChangedSettingsAreKeptAndDefaultsAreNotWritten()
        {
            var storage = Open();
            storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            var client = storage.GetClientSettings();
            client.General.ShowHelperTips = false;
            storage.SaveClientSettings(client);
            var server = storage.GetServerSettings();
            server.AutoPurge = true;
            server.WebServerSettings.Port = 9000;
            server.AdHocSettings.PersistTimeThresholdMinutes = 30;
            storage.GetServerConfiguration().Engine.MaxHops = 20;
            storage.SaveServerSettings(server);

            var reopened = Open();
            Assert.False(reopened.GetClientSettings().General.ShowHelperTips);
            Assert.True(reopened.GetServerSettings().AutoPurge);
            Assert.Equal(9000, reopened.GetServerSettings().WebServerSettings.Port);
            Assert.Equal(30, reopened.GetServerSettings().AdHocSettings.PersistTimeThresholdMinutes);
            Assert.Equal(20, reopened.GetServerConfiguration().Engine.MaxHops);
            Assert.Equal(TimeSpan.FromSeconds(2.5), reopened.GetServerConfiguration().Engine.TraceInterval);

            var serverFile = File.ReadAllText(storage.SettingsFileServerPath);
            var clientFile = File.ReadAllText(storage.SettingsFileClientPath);
            foreach (var name in new[] { "AutoPurgePeriod", "StartNewSessionsAdHocMode", "RemoteEngineRecycleThreshold", "IsSentinelClient", "UpdateMode", "SecurePort", "TraceInterval", "FinalHopOnly" })
                Assert.DoesNotContain("\"" + name + "\"", serverFile);
            foreach (var name in new[] { "ShowWelcomeScreen", "IconInToolTray", "GraphPeriod", "RouteGraphHeight" })
                Assert.DoesNotContain("\"" + name + "\"", clientFile);
        }

        [Fact]
        public void AClonedConfigurationIsSavedAndSelectedByItsID()
        {
            var storage = Open();
            storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            var server = storage.GetServerSettings();
            var original = storage.GetServerConfiguration();
            original.Engine.MaxHops = 12;
            original.Engine.TraceInterval = TimeSpan.FromSeconds(10);

            var clone = storage.CreateServerConfiguration();
            clone.Name = "Slow probes";
            clone.Engine.CopyFrom(original.Engine);
            server.Configurations.Add(clone);
            storage.SaveServerSettings(server);

            var reopened = Open();
            var selected = reopened.GetServerConfiguration(clone.ID);
            Assert.Equal("Slow probes", selected.Name);
            Assert.Equal(12, selected.Engine.MaxHops);
            Assert.Equal(TimeSpan.FromSeconds(10), selected.Engine.TraceInterval);
            Assert.Equal(original.ID, reopened.GetServerConfiguration(null).ID);
            Assert.Equal(original.ID, reopened.GetServerConfiguration("no such configuration").ID);
        }

        [Fact]
        public void InFreeModeOnlyTheFirstConfigurationsSharedPartIsSaved()
        {
            var licensed = Open();
            licensed.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            var licensedSettings = licensed.GetServerSettings();
            licensedSettings.AutoPurge = true;
            licensedSettings.Configurations.Add(licensed.CreateServerConfiguration());
            licensed.SaveServerSettings(licensedSettings);

            var free = Open();
            free.EnsureDefaultSettingsCreated(LicenseStatusMode.Free);
            var freeSettings = free.GetServerSettings();
            Assert.False(freeSettings.AutoPurge);
            Assert.Single(freeSettings.Configurations);
            freeSettings.Configurations[0].Shared.LatencyLevelWarn = 150;
            freeSettings.AutoPurgePeriod = 7;
            free.SaveServerSettings(freeSettings);

            var saved = Open().GetServerSettings();
            Assert.True(saved.AutoPurge);
            Assert.Equal(2, saved.Configurations.Count);
            Assert.Equal(150, saved.Configurations[0].Shared.LatencyLevelWarn);
            Assert.Equal(1, saved.AutoPurgePeriod);
        }
    }
}
