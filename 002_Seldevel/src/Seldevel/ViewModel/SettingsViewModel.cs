/*
 * Loads a layout tree and client settings from storage, fetches the per-client configuration meta
 * from the ping server, and builds one settings tree with the client branch first and the server
 * branch second. Load must run first, because it sets TraitTree, _clientSettings and Settings,
 * which every other method reads. Creating, cloning, moving and removing a configuration each act
 * on both the client list and the server list, pairing entries by configuration id. Choosing a
 * ping type pulls that type's meta from the server and grafts it under CurrentConfigMeta, which
 * must be set beforehand. Save writes edits back into the client settings, sends the server-change
 * subtree to the server, and then stores the client settings.
 */
using MetaUI;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.ViewModel
{
   [Obfuscation(ApplyToMembers = true)]
   public class SettingsViewModel
   {
      /// <summary>
      /// Configuration node being edited; GetPingType falls back to the default when it is null,
      /// but SetInitialPingType and SetPingType index into it directly, so it must be set before
      /// they are called.
      /// </summary>
      private MetaSetting _currentConfigMeta = null;
      public MetaSetting CurrentConfigMeta { get { return _currentConfigMeta; } set { _currentConfigMeta = value; } }

      /// <summary>
      /// Taken from the packet type meta's Template in SetPingType; stays null until a ping type
      /// has been applied.
      /// </summary>
      public string PingTypeTemplate = null;
      /// <summary>
      /// Raised last in SetPingType, after the layout is merged and the settings grafted, so
      /// handlers see the updated tree.
      /// </summary>
      public event Action<string> PingTypeChanged;
      public event Action OnReloadPageNeeded;

      /// <summary>
      /// Client configurations that PrepareClientConfigurations took out of the visible list
      /// because no server configuration had their id; entries build up across calls and are never
      /// re-added.
      /// </summary>
      private readonly List<ClientConfiguration> _hiddenClientConfigs = new List<ClientConfiguration>();

      /// <summary>
      /// Null until Load reads it from storage; PrepareClientConfigurations, MergeSettings and Save
      /// all dereference it.
      /// </summary>
      private ClientSettings _clientSettings = null;

      public TraitTree TraitTree;
      private MetaSettings _metaSettings;
      /// <summary>
      /// The setter passes the new tree to TraitTree. TraitTree is a plain field, so assigning it
      /// later does not give it the current settings; this is why Load sets TraitTree before
      /// MergeSettings assigns Settings.
      /// </summary>
      public MetaSettings Settings
      {
         get { return _metaSettings; }
         set
         {
            _metaSettings = value;
            if (TraitTree != null)
            {
               TraitTree.Settings = Settings;
            }
         }

      }

      /// <summary>
      /// The license getter is called at each use rather than once here, so Load and
      /// PrepareClientConfigurations see the license in effect at that moment.
      /// </summary>
      public SettingsViewModel(Func<ILicense> currentLicenseGetter, IPingServerSettings pingServer, ISettingStorage storage)
      {
         _storage = storage;
         _pingServer = pingServer;
         _currentLicenseGetter = currentLicenseGetter;
      }

      private readonly ISettingStorage _storage;
      private readonly IPingServerSettings _pingServer;
      private readonly Func<ILicense> _currentLicenseGetter;


      /// <summary>
      /// Only the top-level traits are compared. Each incoming trait removes the first existing
      /// trait equal to it and is then appended, so a replaced trait moves to the end. Nothing
      /// happens when either tree has no root children.
      /// </summary>
      public void MergeLayouts(TraitTree incomingTree)
      {
         if (incomingTree?.Root?.Children != null)
         {
            if (TraitTree?.Root?.Children != null)
            {
               foreach (var trait in incomingTree.Root.Children)
               {
                  Trait foundTrait = null;
                  foreach (var inner in TraitTree.Root.Children)
                  {
                     // All four fields must be equal; a trait that differs only in DisplayName
                     // stays, and the incoming one is added beside it.
                     if (inner.Name == trait.Name && inner.SettingPath == trait.SettingPath && inner.Type == trait.Type && inner.DisplayName == trait.DisplayName)
                     {
                        foundTrait = inner;
                        break;
                     }
                  }

                  if (foundTrait != null)
                  {
                     TraitTree.Root.Children.Remove(foundTrait);
                     foundTrait = null;
                  }

                  TraitTree.Root.AddChild(trait);
               }
            }
         }
      }

      /// <summary>
      /// Move server client setting configurations to the client setting file.
      /// </summary>
      public void PrepareClientConfigurations(MetaSettings serverSettings)
      {
         MetaSetting serverClientConfigurations = serverSettings.GetSetting(SettingIDs.PER_CLIENT_CONFIGURATION_LIST);

         // clone the configurations confgured by the server
         List<MetaSetting> configurationsFromServer = new List<MetaSetting>();
         // Without pro mode only the first server configuration is offered. With 3 server entries
         // and no pro license, only Children[0] is used; with 0 or 1 entries the whole list is
         // taken in either mode.
         if (_currentLicenseGetter().IsProMode() || serverClientConfigurations.Children.Count < 2)
         {
            configurationsFromServer.AddRange(serverClientConfigurations.Children);
         }
         else
         {
            configurationsFromServer.Add(serverClientConfigurations.Children[0]);
         }

         // move server conf settings into the client settings model setting
         List<ClientConfiguration> clientConfigurations = new List<ClientConfiguration>();
         // Copying before Clear lets the loop walk the old entries while the list is rebuilt in
         // place with only the matched ones.
         clientConfigurations.AddRange(_clientSettings.Configurations);
         _clientSettings.Configurations.Clear();

         foreach (var clientConfiguration in clientConfigurations)
         {
            bool isMatchFound = false;

            foreach (var serverConfiguration in configurationsFromServer)
            {
               MetaSetting id = serverConfiguration.GetSetting(SettingIDs.CLIENT_CONFIGURATION_ID);

               if (id != null)
               {
                  string idStr = id.GetValue<string>();

                  if (idStr == clientConfiguration.ID)
                  {
                     _clientSettings.Configurations.Add(clientConfiguration);
                     // Taking the matched server entry out leaves only server entries with no
                     // client counterpart for the loop below. The break right after it is
                     // required, because going on with the foreach over a modified List would
                     // throw.
                     configurationsFromServer.Remove(serverConfiguration);

                     isMatchFound = true;
                     break;
                  }
               }
            }

            // A client configuration with no server entry of the same id stays out of
            // _clientSettings.Configurations.
            if (!isMatchFound)
            {
               _hiddenClientConfigs.Add(clientConfiguration);
            }
         }

         // Each server configuration left unmatched becomes a new client configuration, built from
         // a SharedConfiguration filled by saving the server entry's SHARED node. A blank or
         // whitespace name becomes "Untitled config".
         foreach (var serverConfiguration in configurationsFromServer)
         {
            MetaSetting idMeta = serverConfiguration.GetSetting(SettingIDs.CLIENT_CONFIGURATION_ID);

            SharedConfiguration sharedConfig = new SharedConfiguration();
            serverConfiguration.GetSetting(SettingIDs.SHARED).Save(sharedConfig);

            ClientConfiguration clientConfig = new ClientConfiguration(sharedConfig);
            clientConfig.ID = idMeta.GetValue<string>();
            clientConfig.Name = serverConfiguration.GetSetting(SettingIDs.CLIENT_CONFIGURATION_NAME).GetValue<string>();

            if (string.IsNullOrWhiteSpace(clientConfig.Name))
            {
               clientConfig.Name = "Untitled config";
            }

            clientConfig.DisplaySettings = new DisplaySettings(clientConfig);

            _clientSettings.Configurations.Add(clientConfig);
         }
      }


      /// <summary>
      /// Merge the client and server settings into a single settings tree.
      /// </summary>
      public void MergeSettings(MetaSettings serverSettings)
      {
         // The client settings get their own tree, whose root becomes the first child of a new
         // root. The server root, when given, becomes the second. Load passes null when the server
         // gave no usable meta, and the result is then a client-only tree.
         MetaSettings settings = new MetaSettings();
         settings.Load(_clientSettings);

         MetaSettings metaSettings = new MetaSettings();

         metaSettings.Root.AddChild(settings.Root);

         if (serverSettings != null)
         {
            metaSettings.Root.AddChild(serverSettings.Root);
         }

         Settings = metaSettings;
      }



      public bool CanMoveConfigUp(MetaSetting clientSettings)
      {
         // IndexOf gives -1 for a node not in the list, so that case is reported as not movable.
         int position = Settings[SettingIDs.CLIENT_LIST].Children.IndexOf(clientSettings);
         return position > 0;
      }

      public bool CanMoveConfigDown(MetaSetting clientSettings)
      {
         int position = Settings[SettingIDs.CLIENT_LIST].Children.IndexOf(clientSettings);
         // The last entry cannot move down: with 3 entries, index 2 gives 2 < 2, which is false.
         return position < Settings[SettingIDs.CLIENT_LIST].Children.Count - 1;
      }

      public bool CanRemoveConfig(MetaSetting ClientSetting)
      {
         // Removal is only offered while more than one configuration is listed.
         MetaSetting settings = Settings.GetSetting(SettingIDs.CLIENT_LIST, null);

         return settings.Children.Count > 1;
      }

      /// <summary>
      /// Moves the entry with this id up one place in the client list and, separately, in the
      /// server list, so lists that start in the same order stay aligned. An entry missing from one
      /// list, or already first, is left as it is.
      /// </summary>
      public void MoveConfigUp(string configId)
      {
         MetaSetting toMove = SearchConfigForID(SettingIDs.CLIENT_LIST, configId);
         if (toMove != null)
         {
            MetaSetting parent = toMove.Parent;
            int position = parent.Children.IndexOf(toMove);
            if (position > 0)
            {
               parent.Children.Remove(toMove);
               // Removing the node leaves the indices before it unchanged, so inserting at
               // position - 1 puts it ahead of its former predecessor: in [A,B,C], moving C gives
               // [A,C,B].
               parent.Children.Insert(position - 1, toMove);
            }
         }

         toMove = SearchConfigForID(SettingIDs.CLIENT_CONFIGURATIONS, configId);
         if (toMove != null)
         {
            MetaSetting serverParent = toMove.Parent;
            int serverPosition = serverParent.Children.IndexOf(toMove);
            if (serverPosition > 0)
            {
               serverParent.Children.Remove(toMove);
               serverParent.Children.Insert(serverPosition - 1, toMove);
            }
         }
      }

      public void MoveConfigDown(string configId)
      {
         MetaSetting toMove = SearchConfigForID(SettingIDs.CLIENT_LIST, configId);
         if (toMove != null)
         {
            MetaSetting parent = toMove.Parent;
            int position = parent.Children.IndexOf(toMove);
            if (position >= 0 && position < parent.Children.Count - 1)
            {
               parent.Children.Remove(toMove);
               // After the removal the former successor sits at position, so inserting at position
               // + 1 puts the node after it: in [A,B,C], moving A gives [B,A,C].
               parent.Children.Insert(position + 1, toMove);
            }
         }

         toMove = SearchConfigForID(SettingIDs.CLIENT_CONFIGURATIONS, configId);
         if (toMove != null)
         {
            MetaSetting serverParent = toMove.Parent;
            int serverPosition = serverParent.Children.IndexOf(toMove);
            if (serverPosition >= 0 && serverPosition < serverParent.Children.Count - 1)
            {
               serverParent.Children.Remove(toMove);
               serverParent.Children.Insert(serverPosition + 1, toMove);
            }
         }
      }

      /// <summary>
      /// Search the entries of the specified list for the configuration with the given id.
      /// </summary>
      public MetaSetting SearchConfigForID(string path, string matchId)
      {
         // Returns the first child whose id node's ValueStr equals matchId. Children without an id
         // node are skipped through the null-conditional, and null is returned when the list is
         // absent or nothing matches.
         var list = this.Settings[path];

         if (list != null && list.Children != null)
         {
            foreach (MetaSetting item in list.Children)
            {
               if (item[SettingIDs.CLIENT_CONFIGURATION_ID]?.ValueStr == matchId)
               {
                  return item;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Removes only the first entry with this id from the client list and from the server list.
      /// Unlike SearchConfigForID it indexes the id node directly, so every child scanned must have
      /// one.
      /// </summary>
      public void RemoveConfigID(string ConfigID)
      {
         MetaSetting list = Settings[SettingIDs.CLIENT_LIST];
         for (int i = 0; i < list.Children.Count(); i++)
         {
            if (list.Children[i][SettingIDs.CLIENT_CONFIGURATION_ID].ValueStr == ConfigID)
            {
               list.Children.RemoveAt(i);
               break;
            }
         }

         MetaSetting serverList = Settings[SettingIDs.CLIENT_CONFIGURATIONS];
         for (int i = 0; i < serverList.Children.Count(); i++)
         {
            if (serverList.Children[i][SettingIDs.CLIENT_CONFIGURATION_ID].ValueStr == ConfigID)
            {
               serverList.Children.RemoveAt(i);
               break;
            }
         }
      }
      /// <summary>
      /// Creates a client entry with a new GUID and the name "Untitled" and a server entry from the
      /// server's template with the same id and name, so the pair can later be matched by id. Both
      /// are appended at the end of their lists, and the id is returned.
      /// </summary>
      public string CreateNewConfig()
      {
         ClientConfiguration tempPingSetting = new ClientConfiguration(new SharedConfiguration());
         tempPingSetting.ID = Guid.NewGuid().ToString();
         tempPingSetting.Name = "Untitled";

         MetaSettings temp = new MetaSettings(tempPingSetting);
         MetaSetting list = Settings.GetSetting(SettingIDs.CLIENT_LIST);
         list.AddChild(temp.Root);

         MetaSettings serverConfig = _pingServer.GetNewServerConfig();
         serverConfig.GetSetting(SettingIDs.CLIENT_CONFIGURATION_ID).SetValue(tempPingSetting.ID);
         serverConfig.GetSetting(SettingIDs.CLIENT_CONFIGURATION_NAME).SetValue(tempPingSetting.Name);

         var serverList = Settings.GetSetting(SettingIDs.CLIENT_CONFIGURATIONS);
         serverList.AddChild(serverConfig.Root);


         return tempPingSetting.ID;
      }
      /// <summary>
      /// Copies the client entry and the server entry with this id, gives both copies one new GUID,
      /// and appends each copy to the parent of its source. Throws when either source is missing.
      /// </summary>
      public string CloneConfigID(string cloneID)
      {
         string newId = Guid.NewGuid().ToString();
         MetaSetting clientSettingMeta = SearchConfigForID(SettingIDs.CLIENT_LIST, cloneID);
         if (clientSettingMeta == null)
         {
            throw new Exception("Clone config id " + cloneID + " not found");
         }

         MetaSetting list = clientSettingMeta.Copy(new MetaSetting(), false);
         list[SettingIDs.CLIENT_CONFIGURATION_ID].SetValue(newId);
         // The copy's name is the source name plus " copy": "Office" becomes "Office copy".
         list[SettingIDs.CLIENT_CONFIGURATION_NAME].SetValue(clientSettingMeta[SettingIDs.CLIENT_CONFIGURATION_NAME].ValueStr + " copy");

         clientSettingMeta.Parent.AddChild(list);

         MetaSetting serverClientSettingMeta = SearchConfigForID(SettingIDs.CLIENT_CONFIGURATIONS, cloneID);
         if (serverClientSettingMeta == null)
         {
            throw new Exception("Unable to find the server config for clone id " + cloneID + " not found");
         }

         MetaSetting serverList = serverClientSettingMeta.Copy(new MetaSetting(), false);
         serverList[SettingIDs.CLIENT_CONFIGURATION_ID].SetValue(newId);
         // The server copy takes its name from the client entry, not from the server entry, so the
         // two copies always carry the same name.
         serverList[SettingIDs.CLIENT_CONFIGURATION_NAME].SetValue(clientSettingMeta[SettingIDs.CLIENT_CONFIGURATION_NAME].ValueStr + " copy");

         serverClientSettingMeta.Parent.AddChild(serverList);

         return newId;
      }

      /// <summary>
      /// The layout is read for the license's effective mode before anything else. The server meta
      /// is used only when it has traits and settings: its settings are deserialized and
      /// initialised, its layout is merged, and the client configurations are reconciled with it.
      /// MergeSettings runs in every case, with null when the server meta was unusable.
      /// </summary>
      public void Load()
      {
         var license = _currentLicenseGetter();
         var layoutInfo = _storage.GetClientLayout(license.EffectiveMode);
         TraitTree = JsonConvert.DeserializeObject<TraitTree>(layoutInfo.Traits);

         _clientSettings = _storage.GetClientSettings();

         MetaSettings settings = null;
         var metaSettings = _pingServer.GetSettingMetaUI(SettingIDs.PER_CLIENT_CONFIGURATION_LIST);

         if (metaSettings != null && metaSettings.Traits != null && metaSettings.Settings != null)
         {
            settings = MetaSettings.Deserialize(metaSettings.Settings);

            settings.Init();

            TraitTree serverTraits = JsonConvert.DeserializeObject<TraitTree>(metaSettings.Traits);

            MergeLayouts(serverTraits);

            PrepareClientConfigurations(settings);
         }

         MergeSettings(settings);
      }

      /// <summary>
      /// Gives the ping type stored in the current configuration, or the default when there is no
      /// current configuration or it has no configuration node.
      /// </summary>
      public string GetPingType()
      {
         if (_currentConfigMeta != null)
         {
            var ping = _currentConfigMeta[SettingIDs.CLIENT_CONFIGURATION];

            if (ping != null)
            {
               var type = ping[SettingIDs.CLIENT_CONFIGURATION_PING_TYPE];

               return type.ValueStr;
            }
         }

         return SettingIDs.DEFAULT_PING_TYPE;
      }

      /// <summary>
      /// Applies the stored ping type when one is set. reset is passed as false when the
      /// ping-specific node already has children, and true when it is empty.
      /// </summary>
      public void SetInitialPingType()
      {
         var ping = _currentConfigMeta[SettingIDs.CLIENT_CONFIGURATION];

         var type = ping[SettingIDs.CLIENT_CONFIGURATION_PING_TYPE];
         var pingType = ping[SettingIDs.CLIENT_CONFIGURATION_PING_SPECIFIC];

         if (!string.IsNullOrEmpty(type.ValueStr))
         {
            //read the meta settings initially
            bool resetChanged = pingType.Children != null && pingType.Children.Count > 0;
            SetPingType(type.ValueStr, !resetChanged);
         }
      }

      /// <summary>
      /// Returns at once, raising no event, when the server has no meta for this type. Otherwise it
      /// merges the type's layout, grafts its settings into the current configuration, stores the
      /// template and raises PingTypeChanged.
      /// </summary>
      public void SetPingType(string pingTypeName, bool reset = true)
      {
         IMetaStuff stuff = _pingServer.GetPacketTypeMeta(pingTypeName);
         if (stuff == null)
         {
            return;
         }

         TraitTree serverTraits = JsonConvert.DeserializeObject<TraitTree>(stuff.Traits);
         MergeLayouts(serverTraits);

         MetaSettings pingMetaSettings = null;
         pingMetaSettings = MetaSettings.Deserialize(stuff.Settings);

         // The settings are added under the root's name, and this is the same id that
         // SetInitialPingType reads the ping-specific settings from.
         pingMetaSettings.Root.Name = SettingIDs.CLIENT_CONFIGURATION_PING_SPECIFIC;
         _currentConfigMeta[SettingIDs.CLIENT_CONFIGURATION].AddWithChildren(pingMetaSettings.Root, reset);

         PingTypeTemplate = stuff.Template;

         PingTypeChanged?.Invoke(pingTypeName);
      }

      public void Save()
      {
         // The client branch is saved into _clientSettings first, because the loop below reads
         // Name and Shared from _clientSettings.Configurations.
         this.Settings[SettingIDs.CLIENT_SHARED].Save(_clientSettings);

         // Save server settings meta to server
         MetaSetting configurations = this.Settings.GetSetting(SettingIDs.CLIENT_CONFIGURATION_SERVER_CHANGES);
         if (configurations != null)
         {
            MetaSetting serverConfigurations = this.Settings[SettingIDs.CLIENT_CONFIGURATIONS];
            if (serverConfigurations != null && serverConfigurations.Children != null)
            {
               for (int i = 0; i < serverConfigurations.Children.Count; i++)
               {
                  var config = serverConfigurations.Children[i];

                  // Each server configuration is paired with the client configuration of the same
                  // id. One with no client counterpart is sent unchanged, and an empty client name
                  // leaves the server's name in place.
                  var currentConfig = _clientSettings.Configurations.FirstOrDefault(c => c.ID == config[SettingIDs.CLIENT_CONFIGURATION_ID].ValueStr);
                  if (currentConfig != null)
                  {
                     if (!string.IsNullOrEmpty(currentConfig.Name))
                     {
                        config[SettingIDs.CLIENT_CONFIGURATION_NAME].SetValue(currentConfig.Name);
                     }

                     config[SettingIDs.SHARED].Save(currentConfig.Shared);
                  }
               }
            }

            MetaSettings temp = new MetaSettings();
            // Only the server-change subtree is wrapped and sent; the client settings are stored
            // locally afterwards whether or not that subtree exists.
            temp.Root = configurations;
            _pingServer.SaveMetaSettings(temp);
         }

         _storage.SaveClientSettings(_clientSettings);
      }

      /// <summary>
      /// Only raises OnReloadPageNeeded; with no subscribers it does nothing.
      /// </summary>
      public void ReloadPage()
      {
         OnReloadPageNeeded?.Invoke();
      }
   }
}
