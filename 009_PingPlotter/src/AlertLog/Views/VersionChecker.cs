/*
 * Decides whether to tell the user about a newer version or an expiring build, and which dialog to
 * show. IsBundleValid compares one main-bundle Info.plist value with a fixed string, and the
 * result gates both the build-expiry check and the special path in CheckForUpdatesAsync. The
 * update check fetches fresh JSON only when throttling allows it, writes the timing and raw
 * results into the shared PlatformSettings and saves them, and falls back to cached or built-in
 * JSON when the fetch fails. It then opens either a NewVersionModalController or a MessageDialog.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using App.Platform;
using AppShell;
using c;
using Foundation;
using LocalizationResources;
using Menus;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PingPlotter.Mac;
using Seldevel.Utils;

namespace AlertLog.Views
{
	using Strings = LocalizationResources.Strings;
	/// <summary>Contains logic for the maintenance system.</summary>
	public static class VersionChecker
	{
		/// <summary>The period for expiration notifications.</summary>
		public const int TrialDays = 180;

		/// <summary>Determines whether the bundle identifier matches the expected identifier.</summary>
		/// <returns>Returns true if the bundle identifier matches, false otherwise.</returns>
		public static bool IsBundleValid()
		{
			// A missing Info.plist entry gives null here rather than throwing.
			string pathToBundleIdentifier = NSBundle.MainBundle.ObjectForInfoDictionary(StringTable.GetString458())?.ToString();
			bool macAppStoreExists = pathToBundleIdentifier == StringTable.GetString460();
			return macAppStoreExists;
		}

		/// <summary>Determines if the build is expired.</summary>
		/// <returns>Returns true if the app is expired, false otherwise.</returns>
		public static bool IsTrialExpired()
		{
			// Outside the matching bundle a build never counts as expired.
			if (!IsBundleValid())
			{
				return false;
			}

			// Expiry is measured from the executing assembly file's last-write time, so rewriting
			// that file moves the expiry. A file written on day 0 expires from just after day 180,
			// because the test is a strict >.
			DateTime exeLastWrite = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
			DateTime buildExpires = exeLastWrite.AddDays(180);
			return DateTime.Now > buildExpires;
		}

		/// <summary>
		///     Checks to see if a new version is available.
		/// </summary>
		/// <param name="settings">The platform settings holding the version check state.</param>
		/// <param name="force">If set to true user will be notified if no updates are available.</param>
		/// <returns>An awaitable task.</returns>
		public static async Task CheckForUpdatesAsync(PlatformSettings settings, bool force)
		{
			bool macAppStoreMode = IsBundleValid();
			DateTime exeLastWrite = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;

			// Give the main window time to load in before we present dialogs, if necessary.
			if (!force)
			{
				// Only non-forced checks wait; forced ones run at once.
				await Task.Delay(TimeSpan.FromSeconds(0.5D));
			}

			// The check is skipped only when it is not forced, notifications are set to Never and
			// the bundle does not match.
			if (force || settings.NotifyVersionMethod != NotifyVersionMethod.Never || macAppStoreMode)
			{
				JObject versionCheckResults = null;
				bool versionUpdateAvailable = false;

				// Skip this section if the user has selected "never", to preserve bandwidth.
				if (force || macAppStoreMode ||
				    (settings.NotifyVersionMethod != NotifyVersionMethod.Never &&
				     (settings.LastVersionCheckDate.AddDays(7) < DateTime.Now ||
				      UserProfile.A().a().c() != settings.LastCheckedVersionNumber)))
				{
					// A fetch happens when forced, in bundle mode, or when not Never and either
					// more than 7 days have passed since the last check or the running version
					// differs from the last one checked.
					try
					{
						// Forced checks also send the extra diagnostics field. A failed request
						// returns a fallback string, and any parse failure below lands in the
						// catch.
						string versionCheckJson = await UpdateClient.FetchVersionInfoAsync(force);
						VersionInfo versionInfo = JsonConvert.DeserializeObject<VersionInfo>(versionCheckJson);
						versionCheckResults = JObject.Parse(versionCheckJson);
						settings.LastVersionCheckDate = DateTime.Now;
						settings.LastCheckedVersionNumber = UserProfile.A().a().c();

						if (settings.NotifyVersionMethod == NotifyVersionMethod.NextVersion)
						{
							// In NextVersion mode, a Sha that differs from the cached results
							// counts as an update. The mode is reset to Normal and the delay is
							// set a minute in the past, so the delay test below passes straight
							// away.
							VersionInfo oldVersionInfo =
								JsonConvert.DeserializeObject<VersionInfo>(settings.LastVersioncheckResults);

							if (oldVersionInfo.Sha() != versionInfo.Sha())
							{
								versionUpdateAvailable = true;

								// Revert to default so that the next notification isn't delyed at all.
								settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
								settings.DelayVersionNotificationTill = DateTime.Now.AddMinutes(-1);
							}
						}

						// The raw JSON is kept for the fallback below and for the next Sha
						// comparison.
						settings.LastVersioncheckResults = versionCheckJson;
						AppDelegate.SaveSettingsFile();
					}
					catch (Exception)
					{
						versionCheckResults = null;
					}
				}

				// Results come from the fresh fetch first, then the cached JSON, then a built-in
				// JSON string.
				if (versionCheckResults == null)
				{
					try
					{
						versionCheckResults = JObject.Parse(settings.LastVersioncheckResults);
					}
					catch
					{
						versionCheckResults = JObject.Parse(StringTable.CachedString821());
					}
				}

				bool isExpired = versionCheckResults.Value<string>(StringTable.CachedString901()) == StringTable.aO() ||
				                 versionCheckResults.Value<string>(StringTable.CachedString901()) == StringTable.CachedString902();

				if (force || isExpired || macAppStoreMode)
				{
					string newVersionHeadline = versionCheckResults.Value<string>(StringTable.CachedString903());
					string versionDescriptionText = versionCheckResults.Value<string>(StringTable.CachedString904());
					string dialogButtonHeadline = versionCheckResults.Value<string>(StringTable.CachedString905());

					if (string.IsNullOrWhiteSpace(dialogButtonHeadline))
					{
						// Fallback to old behavior
						dialogButtonHeadline = newVersionHeadline;
					}

					string downloadLink = DebugLogging.a()?.Value<string>(StringTable.CachedString907()) ?? versionCheckResults.Value<string>(StringTable.CachedString907());
					// The published value is multiplied by 1000 before conversion, so 1700 becomes
					// 1700000.
					DateTime newVersionExpires = DateTimeExtensions.FromUnixTime(versionCheckResults.Value<long>(StringTable.CachedString910()) * 1000L);

					if (macAppStoreMode)
					{
						// In bundle mode the dialog appears when forced, when expired or when the
						// build is over 90 days old. The method then returns, so none of the later
						// dialogs are reached.
						DateTime buildExpires = exeLastWrite.AddDays(TrialDays);
						bool buildIsExpired = DateTime.Now > buildExpires;
						string macAppStoreDescription = buildIsExpired == false ? StringTable.CachedString913() + buildExpires.ToShortDateString() + StringTable.CachedString914() : StringTable.CachedString911() + buildExpires.ToShortDateString() + StringTable.CachedString912();

						if (force || buildIsExpired || DateTime.Now - exeLastWrite > TimeSpan.FromDays(90))
						{
							new NewVersionModalController(macAppStoreDescription, downloadLink, settings, buildIsExpired);
						}

						return;
					}

					if (!isExpired)
					{
						if (force)
						{
							// A non-expired result is shown only on forced checks, using built-in
							// text if the headline is null.
							await MessageDialog.ShowAsync(AppDelegate.BundleVersion(), newVersionHeadline ?? StringTable.CachedString915(), new[] { Strings.DialogOkayButton });
						}
					}
					else if ((force || versionUpdateAvailable || settings.NotifyVersionMethod != NotifyVersionMethod.NextVersion) &&
					         (force || settings.NotifyVersionMethod != NotifyVersionMethod.Normal ||
					          !(settings.DelayVersionNotificationTill > DateTime.Now)))
					{
						// A license without active maintenance is uncovered only when its end date
						// is set and falls before the new version's time. An unset (default) date
						// leaves it covered.
						bool isCovered = true;

						if (!AppDelegate.CurrentLicense().IsMaintenanceActive())
						{
							DateTime coverageEnds = AppDelegate.CurrentLicense().GetEOMTDate();

							if (coverageEnds != default(DateTime) && AppDelegate.CurrentLicense().GetEOMTDate() < newVersionExpires)
							{
								isCovered = false;
							}
						}

						string message = isCovered ? newVersionHeadline : versionDescriptionText;

						// Free mode always uses the button headline, whatever the coverage.
						if (AppDelegate.CurrentLicense().IsFreeMode())
						{
							message = dialogButtonHeadline;
						}

						new NewVersionModalController(message, downloadLink, settings, false);
					}
				}
			}
		}
	}
}
