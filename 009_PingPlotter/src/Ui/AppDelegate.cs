/*
 * Collects application identity from the bundle's info dictionary and stores license state in
 * files under the app data directory. A license is assembled from up to three sources: an encoded
 * file, a secondary text file, and a hex-encoded settings string. That settings string comes from
 * a local file or, failing that, from the names of entries in a folder inside the bundle.
 * SaveLicense writes a checksum of the settings string to a backup file. LoadLicense compares
 * against that checksum, so a changed settings string makes loading fall back to the bundled
 * record.
 */
using System;
using System.IO;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using App.Platform;
using b;
using c;
using C;
using DeviceDiscovery;
using Seldevel.Common;
using Seldevel.Licensing;
using Seldevel.Utils;

namespace Ui
{
    /// <summary>
    /// Information about the running application
    /// </summary>
    public class AppInfo : AppInfoBase
	{
		/// <summary>
		/// Gets the data folder.
		/// </summary>
		/// <value>The data folder.</value>
		public String DataFolder => global::AppShell.AppHost.AppDataDirectory;

		/// <summary>
		/// Gets the operating system of the product.
		/// </summary>
		/// <value>The operating system.</value>
		public ProductOS ProductOs { get; private set; }

		/// <summary>
		/// Gets the build information.
		/// </summary>
		/// <value>The build information.</value>
		public BuildInfo BuildInfo { get; private set; }

		/// <summary>
		/// Gets the platform.
		/// </summary>
		/// <value>The platform.</value>
		public ProductPlatform Platform { get; private set; }

		/// <summary>
		/// Gets the product name.
		/// </summary>
		/// <value>The product name.</value>
		public String ProductName { get; private set; }

		/// <summary>
		/// Gets the machine name.
		/// </summary>
		/// <value>The machine name.</value>
		public String MachineName { get; private set; }

		/// <summary>
		/// Gets the name of the user.
		/// </summary>
		/// <value>The name of the user.</value>
		public String UserName { get; private set; }

		public AppInfo()
		{
			NSDictionary bundleInfo = NSBundle.MainBundle.InfoDictionary;
			// A version such as "5.2.1" splits into "5", "2" and "1". Fewer than three parts makes
			// the indexing below throw, and any extra parts are ignored.
			string[] versionParts = bundleInfo[new NSString(StringTable.bm())].ToString().Split('.');
			string buildVersion = bundleInfo[new NSString(StringTable.bN())].ToString();
			string dateOffset = bundleInfo[new NSString(StringTable.bn())].ToString();
			// The entry must parse as a long or this throws. It is multiplied by 1000 before
			// conversion, so a stored 5 is passed as 5000.
			DateTime date = DateTimeExtensions.FromUnixTime(long.Parse(dateOffset) * 1000L);

			BuildInfo = new BuildInfo(
				StringTable.bO(),
				versionParts[0],
				versionParts[1],
				versionParts[2],
				buildVersion,
				date);

			ProductOs = ProductOS.Mac;
			Platform = ProductPlatform.Player;
			ProductName = StringTable.bO();

			MachineName = Environment.MachineName;
			UserName = Environment.UserName;
		}
	}

	/// <summary>
	/// Local license store
	/// </summary>
	public class LicenseStorage : LicenseStoreBase
	{
		/// <summary>
		/// Gets the locations.
		/// </summary>
		/// <value>The locations.</value>
		public IEnumerable<IPayload> Entries => m_settingStoreLocations;

		/// <summary>
		/// List of all locations that we will attempt to save to
		/// </summary>
		private List<IPayload> m_settingStoreLocations;

        /// <summary>
        /// Delegate to get the license
        /// </summary>
        private Func<ILicense> m_getLicense;

		/// <summary>
		/// Path to license file
		/// </summary>
		public static string GetLicensePath()
		{
			return Path.Combine(global::AppShell.AppHost.AppDataDirectory, StringTable.bo());
		}

		/// <summary>
		/// Path to secondary license file
		/// </summary>
		public static string GetSecondaryPath()
		{
			return Path.Combine(global::AppShell.AppHost.AppDataDirectory, StringTable.bP());
		}

		/// <summary>
		/// Path to checksum backup file
		/// </summary>
		public static string GetBackupPath()
		{
			return Path.Combine(global::AppShell.AppHost.AppDataDirectory, StringTable.bp());
		}

		/// <summary>
		/// Path to the license folder inside the application bundle
		/// </summary>
		public static string GetBundleLicenseFolder()
		{
			var bundleFolderPath = Path.Combine(
				NSBundle.MainBundle.BundlePath,
				StringTable.bQ(),
				StringTable.bk());

			// Returns null when the folder is absent, so callers must check the result.
			if(Directory.Exists(bundleFolderPath))
			{
				return bundleFolderPath;
			}
			return null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseStorage"/> class.
		/// </summary>
        /// <param name="getLicense">Get license.</param>
        public LicenseStorage(Func<ILicense> getLicense)
        {
            m_getLicense = getLicense;
            // The delegate is assigned before the locations are built because every PageEntry is
            // handed m_getLicense at construction.
            InitializeStoreLocations();
        }

		/// <summary>
		/// Initializes the store locations.
		/// </summary>
		private void InitializeStoreLocations()
		{
			// Each lookup takes element [0], so it relies on the search returning at least one
			// directory.
			String[] sharedFolders = new[] {
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				NSSearchPath.GetDirectories(
					NSSearchPathDirectory.ApplicationSupportDirectory,
					NSSearchPathDomain.User, true)[0],
				NSSearchPath.GetDirectories(
					NSSearchPathDirectory.CachesDirectory,
					NSSearchPathDomain.User, true)[0],
				NSSearchPath.GetDirectories(
					NSSearchPathDirectory.CachesDirectory,
					NSSearchPathDomain.Local, true)[0],
				StringTable.bq()
			};

			String[] localFiles = new[] {
				global::Controls.SystemInfoReport.GetSerialNumber(), global::Controls.SystemInfoReport.GetHardwareUuid()
			};

			m_settingStoreLocations = new List<IPayload>();

			// Five folders times two names gives ten PageEntry items. The name appends i and j as
			// separate digits, so with i=1 and j=0 the serial number gets "10" appended.
			for(int i = 0; i < sharedFolders.Length; i++)
			{
				for(int j = 0; j < localFiles.Length; j++)
				{
					var localSettings = new PageEntry(
						sharedFolders[i],
						localFiles[j] + i + j,
                        m_getLicense);
					// Only the entries named after the serial number (j == 0) get aYs set.
					if(j == 0)
					{
						localSettings.aYs = StringTable.bR();
					}
					m_settingStoreLocations.Add(localSettings);
				}
			}

			// Two RemotePageEntry items follow, making twelve entries in all.
			foreach(var basePath in localFiles)
			{
				var remoteSettings = new RemotePageEntry(basePath);
				m_settingStoreLocations.Add(remoteSettings);
			}
		}

        /// <summary>
        /// Checks the license stored with the application.
        /// </summary>
        /// <returns><c>true</c> if the license is valid.</returns>
        public bool IsLicenseValid()
        {
            // The settings string may be null when neither source is found.
            return LicenseToken.Parse(GetPreferencesString()).Source == StringTable.br();
        }

        /// <summary>
        /// Returns the decoded settings string from the local hex file if it exists. Otherwise it
        /// decodes the bundle folder entry names, and returns null if neither is available.
        /// </summary>
        private String GetPreferencesString()
        {
            var localSettingsFilepath = Path.Combine(global::AppShell.AppHost.AppDataDirectory, StringTable.bS());

            if (File.Exists(localSettingsFilepath))
            {
                var localHexString = File.ReadAllText(localSettingsFilepath);
                // Reads two characters at each even index as one base-16 byte, so "4142" yields
                // 0x41 and 0x42, which is "AB". An odd-length string makes the final Substring
                // throw.
                var localHexData = Enumerable.Range(0, localHexString.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(localHexString.Substring(x, 2), 16)).ToArray();
                var localSettingsStr = System.Text.Encoding.UTF8.GetString(localHexData);

                return localSettingsStr;
            }

            var searchPath = Path.Combine(NSBundle.MainBundle.BundlePath, StringTable.bQ());
            var settingsFolderPaths = NSFileManager.DefaultManager.GetDirectoryContent(searchPath, out var err);
            // Picks the first entry whose name starts with the table prefix. The prefix check
            // ignores culture-specific ordering differences.
            String settingsFolderPath = settingsFolderPaths.FirstOrDefault(dirItem => dirItem.StartsWith(StringTable.GetString678(), StringComparison.InvariantCulture));

            if (!string.IsNullOrEmpty(settingsFolderPath))
            {
                settingsFolderPath = Path.Combine(searchPath, settingsFolderPath);
            }

            bool isDirectory = false;

            // The match must exist and be a directory. A plain file with the prefix is ignored.
            if (settingsFolderPath != null
                && NSFileManager.DefaultManager.FileExists(settingsFolderPath, ref isDirectory)
                && isDirectory)
            {
                var preferencesPath = NSFileManager.DefaultManager.GetDirectoryContent(settingsFolderPath, out var preferencesFolderError);

                if (preferencesPath != null && preferencesPath.Any())
                {
                    // Each entry name is a two-digit order number followed by a hex fragment. The
                    // entries are sorted by that number, the lowest is dropped, and the rest are
                    // joined. For "02cd", "00zz" and "01ab" the result is "abcd".
                    var remoteSettingsPath = string.Concat(preferencesPath
                                                .Select(a => {
                                                    // A name shorter than two characters, or with a
                                                    // non-numeric prefix, throws here.
                                                    var num = int.Parse(a.Substring(0, 2));

                                                    return new {
                                                        FileNumber = num,
                                                        FilePath = a.Substring(2)
                                                    };
                                                })
                                                .OrderBy(a => a.FileNumber)
                                                .Skip(1)
                                                .Select(a => a.FilePath));

                    var remoteHexData = Enumerable.Range(0, remoteSettingsPath.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(remoteSettingsPath.Substring(x, 2), 16)).ToArray();
                    var remoteSettingsStr = System.Text.Encoding.UTF8.GetString(remoteHexData);
                    return remoteSettingsStr;
                }
            }

            return null;
        }

		/// <summary>
		/// Saves the license data
		/// </summary>
		public override void SaveLicense(LicenseToken options)
		{
			// Both files are overwritten unconditionally; WriteAllText creates them if needed.
			File.WriteAllText(
				GetLicensePath(),
				options.Encode());

			File.WriteAllText(
				GetSecondaryPath(), options.ToText());

			// The checksum is written only when a settings string exists, so the backup can be
			// left stale from an earlier save.
			var settingsString = GetPreferencesString();
			if (settingsString != null)
			{
				string checkSumLicense = global::A.C.a(settingsString);
				File.WriteAllText(
					GetBackupPath(),
					checkSumLicense);
			}
		}

		/// <summary>
		/// Loads the license data
		/// </summary>
		/// <returns>The license data.</returns>
		public override LicenseToken LoadLicense()
		{
			LicenseToken settingsOptions = null;
			DeviceDiscovery.LicenseRecord licenseData = null;

			// Without the secondary file, licenseData stays null, which forces the bundled record
			// below.
			if(File.Exists(GetSecondaryPath()))
			{
				settingsOptions = LicenseToken.Parse(File.ReadAllText(GetSecondaryPath()));
				licenseData = DeviceDiscovery.LicenseRecord.FromPayload(settingsOptions.Payload, IcmpSockets.LicenseRecord.Va, false);
			}

			var settingsString = GetPreferencesString();
			if(settingsString != null)
			{
				DeviceDiscovery.LicenseRecord bundledLicenseData = DeviceDiscovery.LicenseRecord.FromPayload(settingsString, IcmpSockets.LicenseRecord.Va, false);

				bool shouldOverwriteWithLocal = false;

				// LoadLicense compares this checksum with the one SaveLicense stored. Editing or
				// replacing the settings string makes the two differ.
				string currentChecksum = global::A.C.a(settingsString);
				string savedChecksum = global::A.f.a(GetBackupPath());

				if(licenseData == null)
				{
					shouldOverwriteWithLocal = true;
				}
				else if(currentChecksum != savedChecksum)
				{
					shouldOverwriteWithLocal = true;
				}

				if(shouldOverwriteWithLocal)
				{
					licenseData = bundledLicenseData;
					// A fresh token discards whatever was parsed from the secondary file.
					settingsOptions = new LicenseToken();
				}
			}

			// This case covers the path where neither the secondary file nor a settings string was
			// found.
			if(settingsOptions == null)
			{
				settingsOptions = new LicenseToken();
			}

			// The encoded license file is applied on top of whichever token was chosen above.
			if(File.Exists(GetLicensePath()))
			{
				settingsOptions.LoadEncoded(File.ReadAllText(GetLicensePath()));
			}

			// The payload is always replaced. It becomes null when no record was obtained from
			// either source.
			settingsOptions.Payload = licenseData?.GetServerToken();

			// ProductName falls back first to a record attribute and then to the current user
			// name. A token without a name therefore still gets one.
			if(string.IsNullOrEmpty(settingsOptions.ProductName))
			{
				settingsOptions.ProductName = licenseData?.GetAttribute(StringTable.bs());
			}
			if(string.IsNullOrEmpty(settingsOptions.ProductName))
			{
				settingsOptions.ProductName = Environment.UserName;
			}

			return settingsOptions;
		}

		/// <summary>
		/// Removes the local license files
		/// </summary>
		public override void DeleteLicenseFiles()
		{
			// Only the license and secondary files are removed. The checksum backup and the store
			// entries are left in place.
			if(File.Exists(GetLicensePath()))
			{
				File.Delete(GetLicensePath());
			}

			if(File.Exists(GetSecondaryPath()))
			{
				File.Delete(GetSecondaryPath());
			}
		}
	} // End of class
} // End of namespace
