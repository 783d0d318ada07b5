/*
 * Installs, restarts and uninstalls a macOS launch daemon for the app, running each privileged
 * step through an Authorization obtained from PrivilegeHelper. InstallAsync drives the whole
 * sequence: it authorizes, stops any running service, may move the bundle, prepares and migrates
 * the app data folder, copies license files, installs the plist, starts the service and polls
 * until it accepts a connection. Helpers return false when a privileged command is cancelled and
 * let other exceptions rise, so the public methods can show an informative alert for a cancel and
 * a critical alert for a failure. StopService and StartService are shared by install, restart and
 * uninstall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Security;
using Menus;
using App.Platform;
using AppShell;
using Ui;
using Controls;
using PingPlotter.Mac;

namespace AppUi
{
	public static class ServiceInstaller
	{
		private const string ServicePlistName = "com.zennonex.pingplotter.mac_service.plist";
		private const string LaunchDaemonsFolder = "/Library/LaunchDaemons/";
		private const string ServicePlistPath = "/Library/LaunchDaemons/com.zennonex.pingplotter.mac_service.plist";
		public const string ServiceLabel = "PingPlotter Service";
		private const string BundleIdentifier = "com.zennonex.pingplotter.mac";

		/// <summary>
		/// Resolved once, when the class is first used; every call that starts, stops or unloads
		/// the service runs this executable.
		/// </summary>
		private static string ServiceHelperPath = BundleFileProvider.ResolveDefaultPath (StringTable.GetString379 ());

		/// <summary>
		/// Any caller may set this; StopService runs it before each stop and ignores anything it
		/// throws.
		/// </summary>
		public static Action PreStopHandler;

		/// <summary>
		/// The returned delegate reads the bundle's Info dictionary each time it is invoked, so the
		/// string always reflects the running bundle.
		/// </summary>
		public static Func<string> GetVersionProvider ()
		{
			return () => string.Format (StringTable.CachedString777 (), (object)NSBundle.MainBundle.InfoDictionary [StringTable.CachedString778 ()]);
		}

		public static string GetVersionedName ()
		{
			// The result is the plist source path that InstallServicePlist passes to its first
			// privileged command.
			return GetVersionProvider ().Invoke () + StringTable.DP ();
		}

		public static bool IsServicePlistPresent ()
		{
			// Checks the same path that InstallServicePlist writes to and that UninstallAsync
			// removes.
			return NSFileManager.DefaultManager.FileExists (StringTable.Dp ());
		}

		public static bool IsRunningFromInstallLocation ()
		{
			// Compares the running bundle's path with the provider's string; InstallAsync uses the
			// result to decide whether to move the bundle and later whether to delete the source.
			var is_up = NSBundle.MainBundle.BundlePath == GetVersionProvider ().Invoke ();
			return is_up;
		}

		static string GetApplicationsFolder ()
		{
			// Of the local Applications directories, only the last one is kept, and symlinks in it
			// are then resolved.
			var appFolder = NSSearchPath.GetDirectories (NSSearchPathDirectory.ApplicationDirectory, NSSearchPathDomain.Local, true).Last ();
			var clean = (string)((NSString)appFolder).ResolveSymlinksInPath ();
			return clean;
		}

		/// <summary>
		/// The first button just closes the alert, and the second passes the exception to
		/// SendExceptionAsync.
		/// </summary>
		public static void ShowErrorAlert (string message, Exception exception)
		{
			AlertDialog.ShowWithButtons (message, StringTable.DQ (), NSAlertStyle.Critical, new ActionButton [] {
				ActionButton.Create (StringTable.Dq (), null),
				ActionButton.Create (StringTable.DR (), async () => await SupportTicketSender.SendExceptionAsync (exception))
			});
		}

		#region install

		/// <summary>
		/// Each stage returns false right after showing its own alert, so a caller only needs the
		/// bool. Stages after the bundle move run with the bundle already moved, and stages after
		/// StopService run with the service stopped.
		/// </summary>
		public async static Task<bool> InstallAsync (bool deleteSource = true, bool showLoading = true)
		{
			var ht = await PrivilegeHelper.RequestAuthorizationAsync ();
			var authorization = ht.Authorization;
			if (ht.Status == AuthorizationStatus.Canceled) {
				AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString779 ());
				return false;
			} else if (ht.Status != AuthorizationStatus.Success) {
				ShowErrorAlert (StringTable.CachedString780 (), new Exception (StringTable.CachedString781 () + ht.Status));
				return false;
			}

			try {
				// The service is stopped before any file is moved or replaced; if the stop is
				// cancelled, installation halts.
				if (!StopService (authorization)) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString782 ());
					return false;
				}
			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString783 (), new Exception (StringTable.CachedString784 (), e));
				return false;
			}

			if (!IsRunningFromInstallLocation ()) {

				try {

					var originalPath = Path.GetDirectoryName (NSBundle.MainBundle.BundlePath);
					var showAlert = new NSAlert {
						MessageText = StringTable.DQ (),
						InformativeText = StringTable.CachedString785 () + originalPath + StringTable.CachedString786 () + GetVersionProvider ().Invoke () + StringTable.CachedString787 (),
					};

					var alertResult = showAlert;
					alertResult.AddButton (StringTable.K ());
					alertResult.AddButton (StringTable.CachedString788 ());

					// 1000 is the AppKit result for the first button, so choosing the first added
					// button aborts the install.
					if ((long)alertResult.RunModal () == 1000) {
						return false;
					}

					var result = LetsMove.ForceMove (GetVersionProvider ().Invoke (), authorization, false, false, false);
					if (result == LetsMove.MoveResult.Canceled) {
						AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString789 () + GetVersionProvider ().Invoke () + StringTable.CachedString790 ());
						return false;
					} else if (result == LetsMove.MoveResult.Failed) {
						AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString779 ());
						return false;
					} else if (result != LetsMove.MoveResult.Success) {
						// A move result other than Success, Canceled or Failed is turned into an
						// exception that the surrounding catch reports.
						throw new Exception (StringTable.CachedString791 ());
					}

				} catch (Exception e) {
					ShowErrorAlert (StringTable.CachedString792 (), new Exception (StringTable.CachedString793 (), e));
					return false;
				}

			}

			try {
				// A cancel inside the helper returns false here; any other exception it throws is
				// reported by the catch below.
				if (!UpgradeRemovedLaunchPreloadsFolder (authorization)) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString779 ());
					return false;
				}
			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString794 (), new Exception (StringTable.CachedString795 (), e));
				return false;
			}

			// Any exception from MigrateAppData is swallowed inside it, so a failed migration does
			// not stop installation.
			MigrateAppData (authorization);

			try {

				var appData = AppHost.GetAppDataPath (true);

				var toCopy = new [] { LicenseStorage.GetBackupPath (), LicenseStorage.GetLicensePath (), LicenseStorage.GetSecondaryPath () };
				// A license file is copied only if it exists at the source and is missing at the
				// destination, so existing files at the destination are never overwritten.
				foreach (var path in toCopy) {
					var destPath = Path.Combine (appData, Path.GetFileName (path));
					var is_source = NSFileManager.DefaultManager.FileExists (path);
					var is_dest = NSFileManager.DefaultManager.FileExists (destPath);
					if (is_source && !is_dest) {
						File.Copy (path, destPath, true);
						// 7 + 56 + 448 is 511, which in Unix mode bits is octal 0777: read, write
						// and execute for owner, group and others.
						FilePermissions.SetPermissions (destPath, (short)(7 + 56 + 448));
					}
				}

			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString796 (), new Exception (StringTable.CachedString797 (), e));
				return false;
			}

			try {
				if (!InstallServicePlist (authorization)) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString779 ());
					return false;
				}

			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString798 (), new Exception (StringTable.CachedString799 (), e));
				return false;
			}
			try {
				if (!StartService (authorization)) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString800 ());
					return false;
				}

			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString801 (), new Exception (StringTable.CachedString802 (), e));
				return false;
			}

			// With showLoading false the method returns true without confirming that the service
			// answers.
			if (showLoading) {
				if (!await WaitForServiceAsync ()) {
					return false;
				}
			}

			// The location is checked again after the move; the source bundle is deleted or
			// trashed only when deleteSource is true.
			if (!IsRunningFromInstallLocation () && deleteSource) {
				LetsMove.DeleteOrTrash (NSBundle.MainBundle.BundlePath);
			}

			return true;
		}

		/// <summary>
		/// Copies the three groups of names from the app data folder given by
		/// EnsureAppDataDirectory(false) to the one given by GetAppDataPath(true). Names in the
		/// third group use a different privileged command from the first two groups.
		/// </summary>
		static void MigrateAppData (Authorization authorization)
		{
			try {
				var files = new Triple<string [], string [], string []> (
					new string [] { StringTable.Dr (), StringTable.DS (), StringTable.Ds () },
					new string [] { StringTable.DT (), StringTable.Dt (), StringTable.DU (), StringTable.Du (), StringTable.DV (), StringTable.Dv () },
					new string [] { StringTable.bP (), StringTable.bo (), StringTable.bp () });

				var allFiles = new List<string> ();
				allFiles.AddRange (files.First);
				allFiles.AddRange (files.Second);
				allFiles.AddRange (files.Third);

				var source = AppHost.EnsureAppDataDirectory (false);
				var destination = AppHost.GetAppDataPath (true);

				// If any listed name already exists at the destination, the migration is treated
				// as done and nothing is copied.
				if (allFiles.Select (name => Path.Combine (destination, name)).Any (path => File.Exists (path) || Directory.Exists (path))) {
					return;
				}

				if (source == destination) {
					return;
				}

				foreach (var name in allFiles) {
					try {
						var from = Path.Combine (source, name);
						var to = Path.Combine (destination, name);
						// Only names that exist as files at the source are processed; missing ones
						// are skipped silently.
						if (File.Exists (from)) {
							try {
								if (files.Third.Contains (name)) {
									AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.DW (), new string [] { StringTable.Dw (), from, to });
								} else {
									AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.DX (), new string [] { StringTable.Dw (), from, to });
								}
							} catch (OperationCanceledException) {
								AlertDialog.ShowInformative (StringTable.DQ (), StringTable.Dx ());
								return;
							} catch (Exception e) {
								// Any other failure is shown to the user, and the loop then goes
								// on to the next name.
								ShowErrorAlert (StringTable.DY () + from + StringTable.Dy () + to + StringTable.bR (), e);
							}
						}
					} catch {
					}
				}

				// After the per-file loop, one more command runs on a single entry with the source
				// and destination paths.
				AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.DW (), new string [] {
					StringTable.DZ (),
					Path.Combine (source, StringTable.Dz ()),
					Path.Combine (destination, StringTable.Dz ())
				});
			} catch {
			}
		}

		#endregion

		#region wait for service

		static async Task<bool> WaitForServiceAsync ()
		{
			// A 100-second timeout races the polling task; the loading sheet's token stops polling
			// once a result is known.
			var loading = LoadingSheet.Show (true, StringTable.CachedString803 (), null);
			var timeout = Task.Delay (TimeSpan.FromSeconds (100));

			try {

				var all_tasks = await Task.WhenAny (new [] { timeout, WaitForServiceReadyAsync (loading.CancelToken.Token) });
				// If the timeout wins, an OperationCanceledException is raised on purpose so that
				// it shares the cancel path below.
				if (all_tasks == timeout)
					throw new OperationCanceledException ();
				await all_tasks;
				loading.CancelToken.Cancel ();
			} catch (OperationCanceledException) {

				loading.CancelToken.Cancel ();

				// The timeout task's status shows which case happened: completed means 100 seconds
				// passed, otherwise the token was cancelled while polling.
				var is_timed_out = timeout.Status == TaskStatus.RanToCompletion;
				if (is_timed_out) {
					ShowErrorAlert (StringTable.CachedString804 (), new Exception (StringTable.CachedString805 ()));
				} else {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString806 ());
				}
				return false;
			} catch (Exception e) {

				loading.CancelToken.Cancel ();

				ShowErrorAlert (StringTable.CachedString807 (), new Exception (StringTable.CachedString808 (), e));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tries to connect every 300 ms until a connection succeeds or the token is cancelled. A
		/// connection is disposed as soon as it opens, since it only proves that the service is
		/// listening.
		/// </summary>
		private async static Task WaitForServiceReadyAsync (CancellationToken token)
		{
			while (!token.IsCancellationRequested) {
				try {
					using (var client = await ServiceHost.ConnectAsync (true)) {
					}

					return;
				} catch (SocketException) {
				}
				await TimerDelay.Delay (TimeSpan.FromMilliseconds (300));
			}

			token.ThrowIfCancellationRequested ();
		}

		#endregion

		#region uninstall

		public async static Task UninstallAsync ()
		{
			var ht = await PrivilegeHelper.RequestAuthorizationAsync ();
			var auth = ht.Authorization;
			if (ht.Status == AuthorizationStatus.Canceled) {
				AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString809 ());
				return;
			} else if (ht.Status != AuthorizationStatus.Success) {
				ShowErrorAlert (StringTable.CachedString810 (), new Exception (StringTable.CachedString811 () + ht));
				return;
			}

			// An error while stopping is reported, but uninstall goes on to remove the plist.
			try {
				StopService (auth);
			} catch (Exception e) {
				ExceptionReporter.Current.ShowException (e, true, null, null, null);
			}

			try {
				AuthorizationExtensions.ExecuteWithArguments (auth, StringTable.dd (), new string [] { StringTable.Dw (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString812 ());
				return;
			} catch (Exception e) {
				// The error is shown only if the plist still exists; if the file is already gone,
				// the failure is ignored.
				if (IsServicePlistPresent ()) {
					ShowErrorAlert (StringTable.CachedString813 (), e);
				}
			}

			try {
				AuthorizationExtensions.ExecuteAndWait (auth, ServiceHelperPath, new string [] { StringTable.dA (), StringTable.CachedString814 (), StringTable.dB () }, false);
			} catch (OperationCanceledException) {
				AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString812 ());
				return;
			} catch (AuthExecuteBadReturnCodeException e) when (e.ReturnCode == 3) {
				return;
			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString815 (), e);
			}
		}

		#endregion

		#region restart

		/// <summary>
		/// Pass an existing authorization to avoid a second prompt; with null, one is requested
		/// here.
		/// </summary>
		public async static Task<bool> RestartServiceAsync (Authorization auth = null)
		{
			if (auth == null) {

				var ht = await PrivilegeHelper.RequestAuthorizationAsync ();
				auth = ht.Authorization;
				if (ht.Status == AuthorizationStatus.Canceled) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString816 ());
					return false;
				} else if (ht.Status != AuthorizationStatus.Success) {
					ShowErrorAlert (StringTable.CachedString817 (), new Exception (StringTable.CachedString818 () + ht));
					return false;
				}
			}

			try {
				// A stop failure is reported but does not prevent the start attempt.
				StopService (auth);
			} catch (Exception e) {
				ExceptionReporter.Current.ShowException (e, true, null, null, null);
			}

			try {
				if (!StartService (auth)) {
					AlertDialog.ShowInformative (StringTable.DQ (), StringTable.CachedString819 ());
					return false;
				}
			} catch (Exception e) {
				ShowErrorAlert (StringTable.CachedString801 (), new Exception (StringTable.CachedString820 (), e));
				return false;
			}

			if (!await WaitForServiceAsync ()) {
				return false;
			}

			return true;
		}

		#endregion

		#region helpers

		static bool MakeSurePingPlotterIsActuallyDead (Authorization authorization)
		{
			// Returns true when the helper exits with a non-zero code.
			var result = AuthorizationExtensions.ExecuteAndWait (authorization, ServiceHelperPath, new [] { StringTable.dA (), StringTable.da (), StringTable.dB () }, false);
			return result != 0;
		}

		/// <summary>
		/// Runs two privileged commands on the app data path. Only cancellation gives false; other
		/// exceptions go to the caller, which in InstallAsync shows a critical alert.
		/// </summary>
		static bool UpgradeRemovedLaunchPreloadsFolder (Authorization authorization)
		{
			var appData = AppHost.GetAppDataPath (true);

			try {
				AuthorizationExtensions.ExecuteAndWait (authorization, StringTable.db (), new string [] { StringTable.dC (), appData }, false);
			} catch (OperationCanceledException) {
				return false;
			}

			try {
				AuthorizationExtensions.ExecuteAndWait (authorization, StringTable.dc (), new string [] { StringTable.dD (), appData }, false);
			} catch (OperationCanceledException) {
				return false;
			}
			return true;
		}

		static bool RemoveOldServiceLaunchDaemonFileIfExist (Authorization authorization)
		{
			try {
				// Runs the same command and arguments as the plist removal step in UninstallAsync.
				AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.dd (), new string [] { StringTable.Dw (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Three privileged commands run in order: copy the versioned plist into place, then two
		/// more commands on the installed path. A cancel at any step returns false, and the steps
		/// before it are not undone.
		/// </summary>
		static bool InstallServicePlist (Authorization authorization)
		{
			try {
				AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.DW (), new string [] { StringTable.Dw (), GetVersionedName (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			}

			try {
				AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.dE (), new string [] { StringTable.de (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			}

			try {
				AuthorizationExtensions.ExecuteWithArguments (authorization, StringTable.dc (), new string [] { StringTable.dF (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			}

			return true;
		}

		static bool StopService (Authorization authorization)
		{
			try {
				// The handler runs before the helper command, so its work happens while the
				// service is still loaded.
				PreStopHandler?.Invoke ();
			} catch {
			}

			try {
				AuthorizationExtensions.ExecuteWithArguments (authorization, ServiceHelperPath, new [] { StringTable.dA (), StringTable.GetString375 (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			}

			// Blocks the calling thread for 200 ms after the stop command before reporting
			// success.
			Thread.Sleep (200);
			return true;
		}

		static bool StartService (Authorization authorization)
		{
			try {
				AuthorizationExtensions.ExecuteWithArguments (authorization, ServiceHelperPath, new [] { StringTable.dA (), StringTable.GetString376 (), StringTable.GetString377 (), StringTable.Dp () });
			} catch (OperationCanceledException) {
				return false;
			} catch (Exception e) {
				// Wrapping keeps cancellation separate: a cancel returns false, and every other
				// error comes back as an exception with its own message.
				throw new Exception (StringTable.GetString378 (), e);
			}

			return true;
		}

		#endregion
	}
}
