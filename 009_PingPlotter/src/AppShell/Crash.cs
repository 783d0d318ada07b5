/*
 * Boots the macOS app: Main wires platform services, logging and error reporting, then runs as a
 * background service, performs an install move, or runs the AppKit event loop. Log and app-data
 * locations are resolved lazily and created on first use with open POSIX permissions, and the
 * service flag selects the system-wide Library domain instead of the user's. ProcessRunner
 * separately runs an external tool over temporary files and hands back the tool's output file.
 */
using AlertLog.Views;
using AppUi;
using Controls;
using MagHubClient;
using NLog;
using NLog.Config;
using NLog.Targets;
using PingPlotter.Mac;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ui;

namespace AppShell
{
	internal static class AppHost
	{
		public const string LogFileName = "App.log";

		/// <summary>
		/// Built on first read of LogFileTarget; CreateLogFactory reads it, so both the target and
		/// the factory share this one instance.
		/// </summary>
		private static Lazy<FileTarget> fileTarget = new Lazy<FileTarget>(CreateFileTarget);

		private static Lazy<LogFactory> logFactory = new Lazy<LogFactory>(CreateLogFactory);

		/// <summary>
		/// Held in a static field so the signal registrations stay alive for the life of the
		/// process.
		/// </summary>
		private static PosixSignalRegistration[] stopSignals;

		/// <summary>
		/// Per-thread re-entrancy guard: Assembly.Load inside ResolveAssembly can raise
		/// AssemblyResolve again on the same thread, and this flag makes that nested call return
		/// null instead of recursing.
		/// </summary>
		[ThreadStatic]
		private static bool resolvingAssembly;

		private static Lazy<string> appDataDirectory = new Lazy<string>(() => AppHost.EnsureAppDataDirectory(CommandLineOptions.Instance.ServiceMode));

		[DllImport("e_sqlite3", EntryPoint = "sqlite3_libversion")]
		private static extern IntPtr Sqlite3LibVersion();

		public static FileTarget LogFileTarget
		{
			get { return AppHost.fileTarget.Value; }
		}

		public static LogFactory LogFactory
		{
			get { return AppHost.logFactory.Value; }
		}

		private static void Main(string[] i)
		{
			SentinelNetworkInterfaceHelper.PlatformSpecificLogic = (NetworkInterfacePlatformSpecificLogic)new MacNetworkInterfaceLogic();
			LocalizationResources.Strings.Culture = CultureInfo.InvariantCulture;
			// The resolver is attached only around NSApplication.Init and removed right after, so
			// it covers just the loads that Init triggers.
			System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
			AppKit.NSApplication.Init();
			System.AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(ResolveAssembly);
			global::c.UserProfile.a(new AppInfo());
			global::A.HtmlDocument.BF = global::c.UserProfile.A().A().ToString();
			global::A.HtmlDocument.Bf = new Func<bool>(AppearanceMonitor.IsDarkMode);
			FileWatch.HttpClientFactory.SetPlatformFactory(new TrustAllHttpClientFactory());
			try
			{
				global::c.DebugLogging.A(AppDataDirectory, SystemInfoReport.GetHardwareUuid());
			}
			catch
			{
			}
			ExceptionReporter.EnsureInitialized();
			ExceptionReporter.ConfigureRemoting();
			NGraphics.Platforms.SetPlatform<NGraphics.ApplePlatform>();
			PackageLoader.RegisterPackageFiles(Seldevel.Licensing.LicenseStatusMode.Unknown);
			// In ServiceMode alone the service is started and Main returns. In LocalServiceMode,
			// StartAndWait blocks, and once it returns, execution falls through to the install
			// check and the UI.
			if (CommandLineOptions.Instance.ServiceMode || CommandLineOptions.Instance.LocalServiceMode) {
				ServiceHost serviceHost = new ServiceHost();
				// Ctrl+C and SIGTERM run the service's Stop before the program ends
				stopSignals = new[] { PosixSignalRegistration.Create(PosixSignal.SIGINT, context => serviceHost.Stop()), PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => serviceHost.Stop()) };
				if (CommandLineOptions.Instance.LocalServiceMode) {
					serviceHost.StartAndWait();
				} else {
					serviceHost.Start();
					return;
				}
			}
			// True means the install move finished (and possibly relaunched), so this process
			// ends; on false, including after a failure, the normal UI starts.
			if (AppHost.HandleInstallTarget())
			{
				return;
			}
			AppKit.NSApplication sharedApplication = AppKit.NSApplication.SharedApplication;
			sharedApplication.Delegate = new AppDelegate();
			Exception e = null;
			bool flag = true;
			// The flag forces the first pass. Later passes happen only after Run threw, so the
			// event loop is restarted rather than letting the exception end the process; the loop
			// exits once Run returns normally.
			while (flag || e != null)
			{
				try
				{
					flag = false;
					if (e != null)
					{
						// Copied to a local before e is cleared, so the delayed callback still
						// sees the exception after the next Run begins.
						Exception pendingException = e;
						e = null;
						// Dispatched one second later so the dialog is shown once the event loop
						// is running again.
						CoreFoundation.DispatchQueue.DefaultGlobalQueue.DispatchAfter(new CoreFoundation.DispatchTime(CoreFoundation.DispatchTime.Now, TimeSpan.FromSeconds(1.0)), () => ExceptionReporter.Current.ShowExceptionDialog(pendingException));
					}
					sharedApplication.Run();
				}
				catch (Exception ex)
				{
					e = ex;
				}
			}
		}

		/// <summary>
		/// Tries, in order, a normal load by name, then LoadFrom and UnsafeLoadFrom on
		/// "&lt;Name&gt;.dll" beside this assembly; any failure falls through to the next step, and
		/// null means no step worked.
		/// </summary>
		private static Assembly ResolveAssembly(object i, ResolveEventArgs j)
		{
			AssemblyName assemblyName = new AssemblyName(j.Name);
			if (resolvingAssembly)
			{
				return null;
			}
			resolvingAssembly = true;
			try
			{
				return Assembly.Load(assemblyName);
			}
			catch
			{
			}
			finally
			{
				resolvingAssembly = false;
			}
			string directoryName = Path.GetDirectoryName(typeof(AppHost).Assembly.Location);
			string text = Path.Combine(directoryName, assemblyName.Name + ".dll");
			if (File.Exists(text))
			{
				try
				{
					return Assembly.LoadFrom(text);
				}
				catch
				{
				}
				try
				{
					return Assembly.UnsafeLoadFrom(text);
				}
				catch
				{
				}
			}
			return null;
		}

		private static FileTarget CreateFileTarget()
		{
			string text = Path.Combine(LogDirectory, "App.log");
			if (!Foundation.NSFileManager.DefaultManager.FileExists(text))
			{
				// Pre-creates an empty log file with mode 511 (octal 0777) so it exists with these
				// permissions before NLog opens it.
				Foundation.NSFileManager.DefaultManager.CreateFile(text, Foundation.NSData.FromArray(new byte[0]), new Foundation.NSFileAttributes
				{
					PosixPermissions = new short?(511)
				});
			}
			FileTarget fileTarget = new FileTarget();
			fileTarget.Name = "file";
			fileTarget.FileName = text;
			// Rolls at 1,000,000 bytes and keeps at most 3 archived files.
			fileTarget.ArchiveAboveSize = 1000000L;
			fileTarget.MaxArchiveFiles = 3;
			fileTarget.ArchiveNumbering = "Rolling";
			fileTarget.Layout = "${date}  ${message} ${exception:format=ToString,StackTrace}";
			return fileTarget;
		}

		private static LogFactory CreateLogFactory()
		{
			LoggingConfiguration loggingConfiguration = new LoggingConfiguration();
			// Trace is used only when both DebugLogging checks return true; otherwise Info and
			// above.
			LogLevel minLevel = (global::c.DebugLogging.A() && global::c.DebugLogging.a("AggresiveLogging")) ? LogLevel.Trace : LogLevel.Info;
			loggingConfiguration.AddTarget(LogFileTarget);
			loggingConfiguration.LoggingRules.Add(new LoggingRule("*", minLevel, LogFileTarget));
			LogFactory logFactory = new LogFactory(loggingConfiguration);
			// With ThrowExceptions off, failures inside NLog are not raised into calling code.
			logFactory.ThrowExceptions = false;
			logFactory.ReconfigExistingLoggers();
			return logFactory;
		}

		/// <summary>
		/// Returns true only when a move to InstallTarget succeeded; every error path shows an
		/// alert and returns false. With a service plist present, the move needs admin
		/// authorization, the service is restarted, and the current bundle is removed before
		/// relaunching at the target.
		/// </summary>
		private static bool HandleInstallTarget()
		{
			if (!string.IsNullOrWhiteSpace(CommandLineOptions.Instance.InstallTarget))
			{
				if (ServiceInstaller.IsServicePlistPresent())
				{
					AuthorizationResult t = PrivilegeHelper.RequestAuthorization();
					if (t.Status != Security.AuthorizationStatus.Success)
					{
						AlertDialog.ShowMessage("There was an error authorizing the elevated move operation.");
						return false;
					}
					LetsMove.MoveResult moveResult = LetsMove.ForceMove(CommandLineOptions.Instance.InstallTarget, t.Authorization, false, false, false);
					if (moveResult != LetsMove.MoveResult.Success)
					{
						AlertDialog.ShowMessage("An error occurred while moving the installer. Please try running it from a different location.");
						return false;
					}
					try
					{
						// Blocks synchronously on the async restart; a false result or an
						// exception both count as failure.
						bool flag = ServiceInstaller.RestartServiceAsync(t.Authorization).GetAwaiter().GetResult();
						if (!flag)
						{
							AlertDialog.ShowMessage("An error occurred while waiting for the installer.");
							return false;
						}
					}
					catch (Exception ex)
					{
						ExceptionReporter.Current.RecordException(ex);
						AlertDialog.ShowMessage("An error occurred while installing: " + ex.Message);
						return false;
					}
					LetsMove.DeleteOrTrash(Foundation.NSBundle.MainBundle.BundlePath);
					LetsMove.Relaunch(CommandLineOptions.Instance.InstallTarget);
				}
				else
				{
					LetsMove.MoveResult moveResult2 = LetsMove.ForceMove(CommandLineOptions.Instance.InstallTarget, null, true, true, false);
					if (moveResult2 != LetsMove.MoveResult.Success)
					{
						AlertDialog.ShowMessage("An error occurred while moving the installer. Please try running it from a different location.");
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public static void VerifySqliteVersion()
		{
			string text = global::A.C.A(AppHost.Sqlite3LibVersion(), -1);
			// Exact string match, so any other version of the native library, newer or older,
			// throws.
			if (text != "3.53.3")
			{
				throw new Exception("The version of SQLite in use does not match the expected version. Expected 3.53.3, but got: " + text + ".");
			}
		}

		/// <summary>
		/// i picks the system-wide Local domain over the User domain. An AppDataPath option
		/// starting with the separator is returned as is, while a relative one replaces the
		/// "PingPlotter" folder name, e.g. "Test" gives ".../Application Support/Test".
		/// </summary>
		public static string GetAppDataPath(bool i)
		{
			Foundation.NSSearchPathDomain nsspathDomain = i ? Foundation.NSSearchPathDomain.Local : Foundation.NSSearchPathDomain.User;
			Foundation.NSSearchPathDirectory nsspathDirectory = Foundation.NSSearchPathDirectory.ApplicationSupportDirectory;
			string text = "PingPlotter";
			if (!string.IsNullOrEmpty(CommandLineOptions.Instance.AppDataPath))
			{
				if (CommandLineOptions.Instance.AppDataPath.StartsWith(Path.DirectorySeparatorChar))
				{
					return CommandLineOptions.Instance.AppDataPath;
				}
				text = CommandLineOptions.Instance.AppDataPath;
			}
			// Takes the first path the search returns; expandTilde true yields an absolute path.
			string text2 = Foundation.NSSearchPath.GetDirectories(nsspathDirectory, nsspathDomain, true)[0];
			string text3 = Path.Combine(text2, text);
			return text3;
		}

		public static string EnsureAppDataDirectory(bool i)
		{
			string text = AppHost.GetAppDataPath(i);
			if (!Foundation.NSFileManager.DefaultManager.FileExists(text))
			{
				Foundation.NSFileManager.DefaultManager.CreateDirectory(text, true, new Foundation.NSFileAttributes
				{
					PosixPermissions = new short?(511)
				});
			}
			return text;
		}

		public static string AppDataDirectory
		{
			get { return AppHost.appDataDirectory.Value; }
		}

		/// <summary>
		/// Yields Library/Containers/PingPlotter under the Local or User domain chosen by i, with
		/// no command-line override.
		/// </summary>
		public static string GetLogDirectory(bool i)
		{
			Foundation.NSSearchPathDomain nsspathDomain = i ? Foundation.NSSearchPathDomain.Local : Foundation.NSSearchPathDomain.User;
			Foundation.NSSearchPathDirectory nsspathDirectory = Foundation.NSSearchPathDirectory.LibraryDirectory;
			string text = "Containers";
			string text2 = "PingPlotter";
			string text3 = Foundation.NSSearchPath.GetDirectories(nsspathDirectory, nsspathDomain, true)[0];
			string text4 = Path.Combine(text3, text, text2);
			return text4;
		}

		public static string LogDirectory
		{
			get { return AppHost.LogDirectoryLoader.Value; }
		}

		private static Lazy<string> LogDirectoryLoader
		{
			// A new Lazy is built on every read, so each LogDirectory access repeats the existence
			// check, creating the directory or resetting it to mode 511.
			get
			{
				return new Lazy<string>(() =>
					{
						string text = AppHost.GetLogDirectory(CommandLineOptions.Instance.ServiceMode);
						if (!Foundation.NSFileManager.DefaultManager.FileExists(text))
						{
							Foundation.NSFileManager.DefaultManager.CreateDirectory(text, true, new Foundation.NSFileAttributes
							{
								PosixPermissions = new short?(511)
							});
						}
						else
						{
							Foundation.NSFileManager.DefaultManager.SetAttributes(new Foundation.NSFileAttributes
							{
								PosixPermissions = new short?(511)
							}, text);
						}
						return text;
					});
			}
		}
	}

	public static class ProcessRunner
	{
		/// <summary>
		/// The caller owns the returned stream of the output temp file. inputStream must be
		/// seekable, because it is rewound to the start before copying.
		/// </summary>
		public static async Task<FileStream> RunProcessAsync(string executablePath, Stream inputStream, int level = 7)
		{
			// GetTempFileName creates the file, so FileMode.Open below succeeds.
			string inputPath = Path.GetTempFileName();
			try
			{
				using (FileStream inputFile = new FileStream(inputPath, FileMode.Open))
				{
					inputStream.Seek(0L, SeekOrigin.Begin);
					await inputStream.CopyToAsync(inputFile);
					await inputFile.FlushAsync();
				}
				string outputPath = Path.GetTempFileName();
				// With the default level, the arguments read: -c 7 "<input>" "<output>".
				string text = string.Format("-c {0} \"{1}\" \"{2}\"", level, inputPath, outputPath);
				ProcessStartInfo startInfo = new ProcessStartInfo(executablePath, text)
				{
					CreateNoWindow = true,
					UseShellExecute = false,
					WindowStyle = ProcessWindowStyle.Hidden,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				};
				using (Process process = new Process())
				{
					process.StartInfo = startInfo;
					if (!process.Start())
					{
						throw new Exception("TransformStream.UnxzFile process didn't start!");
					}
					// Waits until either redirected stream reaches its end, reading both so the
					// process does not stall on a full pipe buffer.
					await Task.WhenAny(new Task<string>[]
					{
						process.StandardError.ReadToEndAsync(),
						process.StandardOutput.ReadToEndAsync()
					});
					return new FileStream(outputPath, FileMode.Open);
				}
			}
			finally
			{
				// Only the input temp file is deleted here, whether or not the run succeeded;
				// delete errors are ignored.
				try
				{
					File.Delete(inputPath);
				}
				catch
				{
				}
			}
		}
	}
}
