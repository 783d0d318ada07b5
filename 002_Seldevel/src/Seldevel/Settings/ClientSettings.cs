/*
 * Holds the client-side settings tree: general and internet settings plus a list of
 * configurations. It resolves which configuration to use, falling back to the first one.
 * Initialize adds a default entry with a fresh GUID when the list is empty, so the list is not
 * empty afterwards. WorkStationSettings, WindowsSettings and MacSettings extend it with
 * per-platform flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;

namespace Seldevel.Settings {
 [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class ClientSettings : SettingsBase {
    GeneralSettings general;

    InternetSettings internet;

    System.Collections.Generic.List<ClientConfiguration> configurations;

    [Setting]
    public GeneralSettings General {
      get => this.general;
      set => this.general = value;
    }

    [Setting]
    public InternetSettings Internet {
      get => this.internet;
      set => this.internet = value;
    }

    [Setting]
    public List<ClientConfiguration> Configurations {
      get => this.configurations;
      set => this.configurations = value;
    }


    /// <summary>
    /// Every member is filled here, so no property is null right after construction; adding a
    /// configuration is left to Initialize.
    /// </summary>
    public ClientSettings() {
      this.Configurations = new List<ClientConfiguration>();
      this.General = new GeneralSettings();
      this.Internet = new InternetSettings();
    }

    public override void Initialize() {
      // Only an empty list gets a default entry, so calling Initialize again, or after
      // configurations were loaded, adds nothing.
      if (0 == this.Configurations.Count) {
        ClientConfiguration clientConfiguration = new ClientConfiguration(new SharedConfiguration());
        clientConfiguration.Name = aka.Messages2.HU();
        clientConfiguration.ID = Guid.NewGuid()
            .ToString();
        this.Configurations.Add(clientConfiguration);
      }
    }

    /// <summary>
    /// Returns the first configuration, or null when the list is empty, such as before Initialize.
    /// </summary>
    public ClientConfiguration GetDefaultConfiguration() {
      return this.Configurations.FirstOrDefault<ClientConfiguration>();
    }

    /// <summary>
    /// An unknown, null or empty ID yields the default configuration; null comes back only when the
    /// list is empty. Where IDs repeat, the first match wins.
    /// </summary>
    public ClientConfiguration GetConfiguration(string configID) {
      ClientConfiguration config;

      if (!string.IsNullOrEmpty(configID)) {
        config = this.Configurations.FirstOrDefault(c => c.ID == configID);

        if (null != config)
          return config;
        else
          return this.GetDefaultConfiguration();
      }
      else
        return this.GetDefaultConfiguration();
    }
  }

  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class WorkStationSettings
      : ClientSettings {
    bool launchOnStartup;

    System.DateTime hideMaintReminderTill;

    public bool LaunchOnStartup {
      get => this.launchOnStartup;
      set => this.launchOnStartup = value;
    }

    public System.DateTime HideMaintReminderTill {
      get => this.hideMaintReminderTill;
      set => this.hideMaintReminderTill = value;
    }
  }

  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class WindowsSettings
      :
      WorkStationSettings {
    bool minimizeToTray;

    public bool MinimizeToTray {
      get => this.minimizeToTray;
      set => this.minimizeToTray = value;
    }
  }

  [System.Reflection.Obfuscation(ApplyToMembers = true)]
  public class MacSettings
      :
      WorkStationSettings {
    bool doSomeCoolMacThing = false;

    public bool DoSomeCoolMacThing {
      get => this.doSomeCoolMacThing;
      set => this.doSomeCoolMacThing = value;
    }
  }
}
