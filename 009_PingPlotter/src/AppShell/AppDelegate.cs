using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using App.Platform;
using Seldevel.Licensing;
using MagHubShared;


namespace AppShell
{
	public partial class AppDelegate : NSApplicationDelegate
	{
		private const int FirstButtonReturn = 1000;
		private static AppDelegate instance;
		private static Seldevel.Controller.IPingServer pingServer;
		private static string bundleVersion = Foundation.NSBundle.MainBundle.InfoDictionary[new NSString(StringTable.T())].ToString();
		/// <summary>
		/// Placeholder entries with IDs -1 and -2, which RefreshSentinelsAsync places around the
		/// server's sentinels. FindSentinelById(-1) returns the local-machine entry.
		/// </summary>
		public static Seldevel.Controller.ClientSentinelInfo localMachineSentinel = new Seldevel.Controller.ClientSentinelInfo() { Name = LocalizationResources.Strings.SentinelComboBoxLocalMachineOption, ID = -1, IsOnline = true, UniqueID = string.Empty };
		public static Seldevel.Controller.ClientSentinelInfo createNewSentinel = new Seldevel.Controller.ClientSentinelInfo() { Name = LocalizationResources.Strings.SentinelComboBoxCreateANewOption, ID = -2, IsOnline = true, UniqueID = string.Empty };

		private static Seldevel.Licensing.ILicenseService licenseService;
		private static Seldevel.Alerts.IAlertSystem alertSystem;
		private static ScreenService.IScreenService screenService;
		private static ErrorReporting.StatDefinitionList hostStatCollection;
		private static ErrorReporting.ColumnDefList summaryGrid;
		private static ErrorReporting.ColumnDefList traceGrid;
		private static List<Ui.TraceWindowController2> openWindows = new List<Ui.TraceWindowController2>();
		public static readonly List<AppUi.PromptLabels> configurationItems = new List<AppUi.PromptLabels>();
		public static readonly List<Seldevel.Controller.IClientSentinelInfo> sentinelList = new List<Seldevel.Controller.IClientSentinelInfo>();

		private static Seldevel.Settings.SettingStorage settingsStore;
		private static PingPlotter.Mac.PlatformSettings platformConfig;

		private static NSObject activityToken;
		private static Action resignActiveHandlers;
		private static Action becomeActiveHandlers;
		private static Action terminateHandlers;
		private static bool isStartupComplete;
		private static bool shouldCloseAdHocSessions;
		private static NLog.Logger log;
		private static bool isTerminating = false;
		private static PingPlotter.Mac.DeviceDiscoveryWindowController deviceDiscoveryWindow;
		private static Seldevel.Common.SettingsFile settingsFile;
		private Task<object> startupTask;
		private readonly TaskCompletionSource<object> startupCompletion = new TaskCompletionSource<object>();
		private Task licenseTask;
		private bool isMagnetoEnabled;
		private bool isSentinelEnabled;
		private MagHubClient.MagHubClientConnectionState magnetoConnectionState;
		private MagHubClient.MagHubClientConnectionState sentinelConnectionState;
		private Seldevel.Controller.CloudConnectAgentConfig agentConfig;
		private NSAlert offlineAlert;
		private bool isOfflineAlertShown;
		private bool isSessionRefusedPromptShown;
		private FileStream instanceLockFile;
		private Action connectionStateChanged;
		private const float DefaultWindowWidth = 900f;
		private const float DefaultWindowHeight = 700f;
		private static Seldevel.Licensing.LicenseStatusMode lastLicenseMode = Seldevel.Licensing.LicenseStatusMode.Unknown;

		public static AppDelegate Instance() => instance;
		private static void SetInstance(AppDelegate value) { instance = value; }

		public static string BundleVersion() => bundleVersion;
		private static void SetBundleVersion(string value) { bundleVersion = value; }

		public static Seldevel.Controller.IPingServer PingServer() => pingServer;
		private static void SetPingServer(Seldevel.Controller.IPingServer value) { pingServer = value; }

		public static Seldevel.Licensing.ILicenseService LicenseService() => licenseService;
		private static void SetLicenseService(Seldevel.Licensing.ILicenseService value) { licenseService = value; }

		public static Seldevel.Alerts.IAlertSystem AlertSystem() => alertSystem;
		private static void SetAlertSystem(Seldevel.Alerts.IAlertSystem value) { alertSystem = value; }

		public static ScreenService.IScreenService ScreenService() => screenService;
		private static void SetScreenService(ScreenService.IScreenService value) { screenService = value; }

		/// <summary>
		/// Requires a license service, set by StartLocalServerAsync or the ConnectAsync setup.
		/// </summary>
		public static Seldevel.Licensing.ILicense CurrentLicense() => LicenseService().GetCurrent();

		public static ErrorReporting.StatDefinitionList HostStatCollection() => hostStatCollection;
		private static void SetHostStatCollection(ErrorReporting.StatDefinitionList value) { hostStatCollection = value; }

		public static ErrorReporting.ColumnDefList SummaryGrid() => summaryGrid;
		private static void SetSummaryGrid(ErrorReporting.ColumnDefList value) { summaryGrid = value; }

		public static ErrorReporting.ColumnDefList TraceGrid() => traceGrid;
		private static void SetTraceGrid(ErrorReporting.ColumnDefList value) { traceGrid = value; }

		public static List<Ui.TraceWindowController2> OpenWindows() => openWindows;
		private static void SetOpenWindows(List<Ui.TraceWindowController2> value) { openWindows = value; }

		/// <summary>
		/// Both return filtered copies, so callers can change OpenWindows while iterating them.
		/// </summary>
		public static System.Collections.ObjectModel.ReadOnlyCollection<Menus.TraceWindowController> OpenTraceWindows() => OpenWindows().OfType<Menus.TraceWindowController>().ToList().AsReadOnly();
		public static System.Collections.ObjectModel.ReadOnlyCollection<Menus.SummaryWindowController> OpenSummaryWindows() => OpenWindows().OfType<Menus.SummaryWindowController>().ToList().AsReadOnly();

		public static Seldevel.Settings.SettingStorage SettingsStore() => settingsStore;
		private static void SetSettingsStore(Seldevel.Settings.SettingStorage value) { settingsStore = value; }
		public static Seldevel.Settings.GeneralSettings GeneralSettings() => SettingsStore().GetClientSettings().General;

		public static PingPlotter.Mac.PlatformSettings PlatformConfig() => platformConfig;
		private static void SetPlatformConfig(PingPlotter.Mac.PlatformSettings value) { platformConfig = value; }

		public static NSObject ActivityToken() => activityToken;
		private static void SetActivityToken(NSObject value) { activityToken = value; }

		/// <summary>
		/// Lock-free update that reads the delegate, builds the combined one and swaps it in only
		/// if no other thread changed the field meanwhile, retrying otherwise. Delegate.Combine
		/// with a null side returns the other side, so the first handler needs no special case.
		/// </summary>
		public static void AddResignActiveHandler(Action handler)
		{
			Action current = resignActiveHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref resignActiveHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		/// <summary>
		/// Same retry pattern as adding. Delegate.Remove drops the last matching occurrence and
		/// returns the list unchanged when the handler is absent. Removing the only handler leaves
		/// null.
		/// </summary>
		public static void RemoveResignActiveHandler(Action handler)
		{
			Action current = resignActiveHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref resignActiveHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		public static void AddBecomeActiveHandler(Action handler)
		{
			Action current = becomeActiveHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref becomeActiveHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		public static void RemoveBecomeActiveHandler(Action handler)
		{
			Action current = becomeActiveHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref becomeActiveHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		public static void AddTerminateHandler(Action handler)
		{
			Action current = terminateHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref terminateHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		public static void RemoveTerminateHandler(Action handler)
		{
			Action current = terminateHandlers;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref terminateHandlers, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}

		public static bool IsStartupComplete() => isStartupComplete;
		private static void SetStartupComplete(bool value) => isStartupComplete = value;
		public static bool ShouldCloseAdHocSessions() => shouldCloseAdHocSessions;
		private static void SetShouldCloseAdHocSessions(bool value) => shouldCloseAdHocSessions = value;

		public static NLog.Logger Log() => log;
		private static void SetLog(NLog.Logger value) => log = value;

		public static PingPlotter.Mac.DeviceDiscoveryWindowController DeviceDiscoveryWindow() => deviceDiscoveryWindow;
		public static void DeviceDiscoveryWindow(PingPlotter.Mac.DeviceDiscoveryWindowController value) { deviceDiscoveryWindow = value; }

		public bool HandleDefaultConfig() => MagnetoEnabled();
		public bool IsMagnetoConnected() => HandleDefaultConfig() && MagnetoConnectionState().IsConnected();

		public bool IsSentinelEnabled2() => SentinelEnabled();
		public bool IsSentinelConnected() => IsSentinelEnabled2() && SentinelConnectionState().IsConnected();

		public Seldevel.Controller.CloudConnectAgentConfig CloudConfig() => AgentConfig();

		private bool MagnetoEnabled() { return isMagnetoEnabled; }
		private void SetMagnetoEnabled(bool value) { isMagnetoEnabled = value; }
		private bool SentinelEnabled() { return isSentinelEnabled; }
		private void SetSentinelEnabled(bool value) { isSentinelEnabled = value; }
		private MagHubClient.MagHubClientConnectionState MagnetoConnectionState() => magnetoConnectionState;
		private void SetMagnetoConnectionState(MagHubClient.MagHubClientConnectionState value) => magnetoConnectionState = value;
		private MagHubClient.MagHubClientConnectionState SentinelConnectionState() => sentinelConnectionState;
		private void SetSentinelConnectionState(MagHubClient.MagHubClientConnectionState value) => sentinelConnectionState = value;

		private Seldevel.Controller.CloudConnectAgentConfig AgentConfig() => agentConfig;
		private void SetAgentConfig(Seldevel.Controller.CloudConnectAgentConfig value) => agentConfig = value;

		public AppDelegate()
		{
			SetInstance(this);
			Ui.UrlEventHandler.EnsureInstance();
			Ui.ExceptionReporter.Current.StartWorker();
		}

		public override void DidFinishLaunching(NSNotification notification)
		{
			// startupCompletion is handed over here together with the startup task. OpenFile
			// defers its work until that completion succeeds.
			startupTask = StartupAsync();
			global::A.ScanCommandRunner.A(startupTask, startupCompletion);
			try
			{
				AppHost.VerifySqliteVersion();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		private async Task<object> StartupAsync()
		{
			// The flag stays false on every early return below: the move, migration,
			// frozen-exception and second-instance exits. The outer catch falls through and sets
			// it after Terminate.
			SetStartupComplete(false);
			try
			{
				SetLog(AppHost.LogFactory.GetLogger(StringTable.GetString468()));
			}
			catch (Exception ex)
			{
				// The failure is reported and startup continues with Log() still unset.
				Ui.ExceptionReporter.Current.ShowExceptionDialog(new Exception(StringTable.GetString528(), ex.InnerException));
			}
			try
			{
				Seldevel.Common.RemoteHelper.Init(Remoting.ConstructType.ClientContext);
				Security.Authorization authorization = null;
				// True means the bundle was moved. This copy restarts any installed service with
				// the granted authorization, removes itself and relaunches the moved copy, so
				// startup ends here.
				if (MoveToApplicationsFolder(ref authorization))
				{
					if (AppUi.ServiceInstaller.IsServicePlistPresent())
					{
						await ConnectWithLoadingSheetAsync();
						await AppUi.ServiceInstaller.RestartServiceAsync(authorization);
					}
					LetsMove.DeleteOrTrash(Foundation.NSBundle.MainBundle.BundlePath);
					LetsMove.Relaunch(AppUi.ServiceInstaller.GetVersionProvider().Invoke());
					Terminate();
					return null;
				}
				RegisterAsDefaultHandler();
				BeginActivity();

				// True from the migration prompt ends this run.
				if (await AppUi.DatabaseMigration.PromptLegacyMigrationAsync())
				{
					Terminate();
					return null;
				}

				if (HandleFrozenExceptionArgument())
				{
					return null;
				}

				await ConnectWithLoadingSheetAsync();
				RefreshConfigurationItems();
				C.Cm.A(new Action<Action>(BeginInvokeOnMainThread), Ui.FrozenExceptionReporter.ReportFrozen);
				LicenseService().LicenseApplied += OnLicenseChanged;
				await ApplyLicenseAsync(CurrentLicense());
				LoadPlatformSettings();
				PingServer().SummaryListUpdated += OnSummariesChanged;
				PingServer().SentinelOfflineNotification += OnServerEvent;
				PingServer().MagHubProtocolConfigured += RefreshAgentFlags;
				PingServer().MagnetoClientConnectionChanged += OnServerEvent;
				PingServer().SessionRefusedEvent += OnServerEvent;
				PingServer().CloudConnectConfigChangedEvent += OnServerEvent;
				PingServer().SquadStartedRunning += OnServerEvent;
				PingServer().CloudConnectEnabled += OnServerEvent;
				PingServer().AgentEnablementChanged += OnServerEvent;
				Seldevel.Model.IHostStatDef[] hostStatDefs = PingServer().GetAllHostStatDefs();
				SetMagnetoEnabled(PingServer().IsMagnetoEnabled());
				if (MagnetoEnabled())
				{
					Seldevel.Model.IMagnetoConnectionInfo magnetoConnectionInfo = await PingServer().GetMagnetoConnectionInfo();
					SetMagnetoConnectionState(magnetoConnectionInfo.ConnectionState);
				}
				SetSentinelEnabled(PingServer().IsSentinelEnabled());
				if (IsSentinelEnabled2())
				{
					Seldevel.Model.ISentinelConnectionInfo sentinelConnectionInfo = await PingServer().GetSentinelConnectionInfo();
					SetSentinelConnectionState(sentinelConnectionInfo.ConnectionState);
				}
				// Runs after ConnectWithLoadingSheetAsync, so it replaces the stat collection and
				// both grids built by the remote setup.
				SetHostStatCollection(new ErrorReporting.StatDefinitionList(hostStatDefs));
				SetSummaryGrid(Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.Summary, CurrentLicense().EffectiveMode, MagnetoEnabled(), HostStatCollection()));
				SetTraceGrid(Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.SingleTarget, CurrentLicense().EffectiveMode, MagnetoEnabled(), HostStatCollection()));
				if (Ui.UrlEventHandler.GetPendingUrl() != null)
				{
					Instance()?.OnUrlReceived(Ui.UrlEventHandler.GetPendingUrl());
				}
				PingServer().SettingsChangedEvent += OnServerEvent;
				Controls.StatusBarController.Initialize();
				Menus.Ia.Create();
				// A license change raised during startup sets licenseTask through
				// OnLicenseChanged. It must finish before the instance check and collector
				// trimming read the license.
				await (licenseTask ?? Task.FromResult(0));

				if (await CheckForOtherInstancesAsync())
				{
					Terminate();
					return null;
				}

				await TrimCollectorsAsync();

				// Caught on its own so a failed update check is reported without reaching the
				// outer handler, which terminates.
				try
				{
					await AlertLog.Views.VersionChecker.CheckForUpdatesAsync(PlatformConfig(), false);
				}
				catch (Exception ex)
				{
					Ui.ExceptionReporter.Current.ShowException(ex, true, null, null, null);
				}
			}
			catch (Exception ex)
			{
				// Waits until the user closes the error report before terminating.
				var taskCompletionSource = new TaskCompletionSource<bool>();
				Ui.ExceptionReporter.Current.ShowException(ex, false, null, taskCompletionSource, null);
				await taskCompletionSource.Task;
				Terminate();
			}
			SetStartupComplete(true);
			return null;
		}

		private void OnServerEvent(Seldevel.Controller.ISentinelOfflineNotificationArgs args)
		{
			// InvokeOnMainThread keeps the alert and its flag on the main thread.
			InvokeOnMainThread(() =>
			{
				// Only one offline alert is shown at a time. Messages arriving while it is up are
				// appended to its text, joined by StringTable.Da(). The sheet's completion clears
				// the flag so the next message opens a new alert.
				if (!isOfflineAlertShown)
				{
					offlineAlert = new NSAlert();
					offlineAlert.MessageText = args.Message;
					offlineAlert.AlertStyle = NSAlertStyle.Warning;
					isOfflineAlertShown = true;
					offlineAlert.BeginSheet((NSWindow)null, () =>
					{
						isOfflineAlertShown = false;
					});
					return;
				}
				offlineAlert.MessageText = offlineAlert.MessageText + StringTable.Da() + args.Message;
			});
		}

		bool IsSessionRefusedPromptShown() { return isSessionRefusedPromptShown; }

		void SetSessionRefusedPromptShown(bool value) { isSessionRefusedPromptShown = value; }

		private void OnServerEvent(Seldevel.Controller.ISessionRefusedArgs args)
		{
			// Skips while a prompt from an earlier event is open.
			if (IsSessionRefusedPromptShown())
			{
				return;
			}
			var actionsList = new List<Controls.NamedValue<int>>();
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.J(), 0));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.j(), 1));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.K(), -1));
			BeginInvokeOnMainThread(async () =>
			{
				try
				{
					SetSessionRefusedPromptShown(true);
					// Button values are 0 to open help, 1 to open the all-targets summary, and -1
					// to do nothing.
					switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.M(), args.Message + Environment.NewLine, NSAlertStyle.Warning, actionsList.ToArray()))
					{
					case 0:
						OpenHelpPage();
						break;
					case 1:
						await CreateSummaryWindowFromLibrary();
						break;
					default:
						break;
					}
					SetSessionRefusedPromptShown(false);
				}
				catch (Exception e)
				{
					Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
				}
			});
		}

		/// <summary>
		/// This is async void, so the catch keeps any failure from escaping to the synchronization
		/// context.
		/// </summary>
		private async void OnServerEvent(Seldevel.Controller.ICloudConnectConfigChangedArgs args)
		{
			try
			{
				SetMagnetoEnabled(await PingServer().IsMagnetoEnabledAsync());
				SetSentinelEnabled(await PingServer().IsSentinelEnabledAsync());
				BeginInvokeOnMainThread(OnCloudConfigChanged);
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		private void RefreshAllWindows()
		{
			global::A.h.A<Menus.SummaryWindowController>(OpenSummaryWindows(), window => window.RefreshAgentState());
			global::A.h.A<Menus.TraceWindowController>(OpenTraceWindows(), window => window.RefreshAgentState());
			Menus.Ia.Instance()?.Refresh();
		}

		private void ShowCountdownIfNeeded()
		{
			if (CurrentLicense().Source != Seldevel.Licensing.EntitlementSource.KeyCode)
			{
				new Menus.CountdownDialog(false).Show();
			}
		}

		/// <summary>
		/// Only the link kind matching StringTable.k() is handled. Each target opens in a reusable
		/// or new trace window, and targets for which no window can be made are skipped.
		/// </summary>
		public void OnUrlReceived(c.PowerUpLink link)
		{
			if (link.B() == StringTable.k())
			{
				BeginInvokeOnMainThread(async () =>
				{
					try
					{
						foreach (var target in link.b())
						{
							var traceWindow = GetOrCreateTraceWindow();
							if (traceWindow == null)
							{
								continue;
							}
							await traceWindow.OpenTraceTargetAsync(target, true);
						}
					}
					catch (Exception e)
					{
						Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
					}
				});
			}
		}

		private void ApplyAgentConfig()
		{
			try
			{
				Seldevel.Controller.CloudConnectAgentConfig config = LoadAgentConfig();
				// Nothing happens without a loaded config, or when the server already holds one
				// with the same ConfigLinkID. The same config is therefore not offered again on
				// every start.
				if (config == null)
				{
					return;
				}
				Seldevel.Controller.CloudConnectAgentConfig cloudConnectAgentConfigSettings = PingServer().GetAgentConfigSettings();
				if (cloudConnectAgentConfigSettings.ConfigLinkID == config.ConfigLinkID)
				{
					return;
				}
				// Replacing an active agent needs the user's consent, and declining keeps the
				// current cloud config.
				if (HandleDefaultConfig() || IsSentinelEnabled2())
				{
					if (!Controls.AlertDialog.ConfirmOkCancel(StringTable.L(), StringTable.l()))
					{
						return;
					}
					PingServer().ClearCloudConnectConfig();
				}
				config.AgentName = StringTable.M();
				// The config is applied only where a service can run it. Otherwise the user is
				// offered a service install and this config is not applied.
				if (AppUi.ServiceInstaller.IsServicePlistPresent() || PingPlotter.Mac.CommandLineOptions.Instance.LocalServiceMode)
				{
					PingServer().UpdateAgentFromConfig(config);
				}
				else
				{
					PromptInstallService();
				}
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		private async Task StartLocalServerAsync()
		{
			var serverHost = new AppUi.ServerHost();
			await serverHost.StartAsync(null);
			SetPingServer(serverHost.GetPingServer());
			SetAlertSystem(serverHost.GetAlertSystem());
			SetScreenService(serverHost.GetScreenServer());
			SetLicenseService(serverHost.GetLicenseService());
			SetSettingsStore(serverHost.GetSettingStorage());
			SyncConfigurations();

			// False marks an engine running in this process, so quitting does not close ad-hoc
			// sessions and RestartAsync only relaunches.
			SetShouldCloseAdHocSessions(false);
			PingPlotter.Mac.CommandLineOptions options = PingPlotter.Mac.CommandLineOptions.Instance;
			// BG is set from the service-mode options here, while the remote setup in ConnectAsync
			// always sets it true.
			global::A.HtmlDocument.BG = options.ServiceMode || options.LocalServiceMode;
		}

		private Seldevel.Controller.CloudConnectAgentConfig LoadAgentConfig()
		{
			using (var loader = new AlertLog.Views.AgentConfigLoader())
			{
				return loader.GetAgentConfig();
			}
		}

		private async void PromptInstallService()
		{
			try
			{
				var alert = new NSAlert() { MessageText = StringTable.GetString550(), InformativeText = StringTable.GetString551() };
				alert.AddButton(StringTable.Dq());
				alert.AddButton(StringTable.K());
				// Only the first button continues; the second button or closing the alert returns.
				if (alert.RunModal() != FirstButtonReturn)
				{
					return;
				}

				var installed = await AppUi.ServiceInstaller.InstallAsync(false, true);
				if (!installed) { return; }

				// From the install location a plain relaunch is enough. Otherwise the current
				// bundle is removed and the installed copy is launched.
				if (AppUi.ServiceInstaller.IsRunningFromInstallLocation())
				{
					Relaunch();
				}
				else
				{
					LetsMove.DeleteOrTrash(Foundation.NSBundle.MainBundle.BundlePath);
					LetsMove.Relaunch(AppUi.ServiceInstaller.GetVersionProvider().Invoke());
					Terminate();
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		// Connects to the engine service (the installed one, or this process's own with --localservicemode); when none
		// answers and none is installed, starts the engine in this process. An installed service that does not answer yet
		// is waited for behind a loading sheet until it does or the user cancels.
		private async Task ConnectWithLoadingSheetAsync()
		{
			ConnectionHolder holder = null;
			try
			{
				holder = await ConnectAsync(true);
			}
			catch (System.Net.Sockets.SocketException)
			{
				// With no installed service to wait for, the engine is started in this process
				// instead.
				if (!AppUi.ServiceInstaller.IsServicePlistPresent())
				{
					await StartLocalServerAsync();
					return;
				}
			}
			if (holder == null)
			{
				var loadingSheet = PingPlotter.Mac.LoadingSheet.Show(true, StringTable.CachedString803(), null);
				try
				{
					while (holder == null)
					{
						try
						{
							holder = await ConnectAsync(true);
						}
						catch (System.Net.Sockets.SocketException)
						{
							// Retries every 300 ms. Cancelling the sheet makes this delay throw
							// TaskCanceledException, which ends the loop and reaches the caller
							// without a connection.
							await Task.Delay(TimeSpan.FromMilliseconds(300), loadingSheet.CancelToken.Token);
						}
					}
				}
				finally
				{
					// Runs on success too, so the token is cancelled on every exit.
					loadingSheet.CancelToken.Cancel();
				}
			}
			// The deferred setup from ConnectAsync runs only here, after a client has connected.
			await holder.GetConnectFunc().Invoke();
			Log()?.Info("Connected to the engine service.");
		}

		private async Task<ConnectionHolder> ConnectAsync(bool deferSetup)
		{
			Remoting.BasicTcpClient client = await AppUi.ServiceHost.ConnectAsync(false);
			// Everything that needs the connected client is wrapped here. The retry loop in
			// ConnectWithLoadingSheetAsync can then call ConnectAsync repeatedly and run this
			// wiring once, for the client that finally answered.
			Func<Task> setup = async () =>
			{
				client.ContextExceptionEvent += (sender, exception) => Ui.ExceptionReporter.Current.ShowExceptionDialog(exception);
				if (c.DebugLogging.A() && c.DebugLogging.a(StringTable.CachedString838()))
				{
					client.TraceMessage += message => Log().Trace(new NLog.LogMessageGenerator(() => StringTable.GetString552() + message.GetTraceDescription()));
				}
				// Each run of this setup adds another PreStopHandler that disposes the client
				// before the service installer stops the service.
				AppUi.ServiceInstaller.PreStopHandler += () => client?.Dispose();
				client.ConnectionChangedEvent += (transport, state) =>
				{
					// Losing the engine connection is fatal: the user is warned and the app quits.
					if (state == Remoting.ConnectionState.Disconnected)
					{
						BeginInvokeOnMainThread(() =>
						{
							Controls.AlertDialog.ShowStyledMessage(StringTable.GetString529(), NSAlertStyle.Warning);
							Terminate();
						});
					}
				};
				SetPingServer(new e.eI(client.GetSingletonServiceIDByName(StringTable.CachedString934()), client));
				PingServer().MagnetoClientConnectionChanged += OnServerEvent;
				PingServer().SessionRefusedEvent += OnServerEvent;
				PingServer().CloudConnectConfigChangedEvent += OnServerEvent;
				PingServer().AgentEnablementChanged += OnServerEvent;
				PingServer().SendSupportTicketEvent += OnServerEvent;
				var licensing = new E.Ei(client.GetSingletonServiceIDByName(StringTable.CachedString935()), client);
				// The license service is set and initialized before anything below reads
				// CurrentLicense, including SyncConfigurations and the grid builds.
				SetLicenseService(licensing);
				await licensing.A();
				SetAlertSystem(new AlertClient.AlertSystemProxy(client.GetSingletonServiceIDByName(StringTable.CachedString936()), client));
				SetScreenService(new ScreenService.RemoteScreenService(client.GetSingletonServiceIDByName(StringTable.CachedString937()), client));
				SetSettingsStore(new Seldevel.Settings.SettingStorage(c.UserProfile.A().b(), new Seldevel.Settings.ReadResourceFileDelegate(Menus.ScreenResourceLoader.Instance.GetString)));
				SyncConfigurations();
				Seldevel.Model.IHostStatDef[] hostStatDefs = PingServer().GetAllHostStatDefs();
				SetMagnetoEnabled(await PingServer().IsMagnetoEnabledAsync());
				if (HandleDefaultConfig())
				{
					Seldevel.Model.IMagnetoConnectionInfo magnetoConnectionInfo = await PingServer().GetMagnetoConnectionInfo();
					SetMagnetoConnectionState(magnetoConnectionInfo.ConnectionState);
				}
				AlertLog.Views.PackageLoader.RegisterPackageFiles(CurrentLicense().EffectiveMode);
				AlertLog.Views.PackageLoader.RegisterCustomColumns(SettingsStore());
				SetHostStatCollection(new ErrorReporting.StatDefinitionList(hostStatDefs));
				foreach (Seldevel.Model.ColumnDef columnDef in Seldevel.Model.GridVMFromGridType.All)
				{
					if (columnDef is E.Ep customColumn)
					{
						HostStatCollection().A(new E.Es(customColumn.Name));
					}
					else
					{
						HostStatCollection().A(new E.Et(columnDef.Name, StringTable.M()), false);
					}
				}
				// The grids get null stat definitions here and receive HostStatCollection
				// afterwards, once every column from GridVMFromGridType.All has been added to it.
				SetSummaryGrid(Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.Summary, CurrentLicense().EffectiveMode, MagnetoEnabled(), null));
				SummaryGrid().StatDefs = HostStatCollection();
				SetTraceGrid(Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.SingleTarget, CurrentLicense().EffectiveMode, MagnetoEnabled(), null));
				TraceGrid().StatDefs = HostStatCollection();
				// True only for a remote engine. ApplicationShouldTerminate then closes its ad-hoc
				// sessions, and RestartAsync restarts the service instead of only relaunching.
				SetShouldCloseAdHocSessions(true);
				global::A.HtmlDocument.BG = true;
			};
			var holder = new ConnectionHolder();
			holder.SetConnection(client);
			if (deferSetup)
			{
				holder.SetConnectFunc(setup);
			}
			else
			{
				await setup();
			}
			return holder;
		}

		private async void OnServerEvent(Seldevel.Controller.ISendSupportTicketArgs source)
		{
			try
			{
				await Ui.SupportTicketSender.SendDataAsync(source);
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		public async Task StartMagnetoAsync()
		{
			SetMagnetoEnabled(await PingServer().IsMagnetoEnabledAsync());
			SetSentinelEnabled(await PingServer().IsSentinelEnabledAsync());
			foreach (var window in OpenWindows())
			{
				window.RefreshAgentState();
			}
		}

		/// <summary>
		/// SettingsStore, PingServer and LicenseService must already be set, which is why both
		/// connection paths call this after assigning them.
		/// </summary>
		private void SyncConfigurations()
		{
			var clientSettings = SettingsStore().GetClientSettings();
			var allConfigurations = PingServer().GetConfigurations();
			// Without Pro only one configuration survives: the server's default, or the first one
			// when the default ID is not in the list. Example: IDs 1, 2 and 3 with default 2 under
			// Free keep only 2, and the client entries for 1 and 3 are removed below.
			if (allConfigurations.Length > 1 && !CurrentLicense().IsProMode())
			{
				var defaultConfigID = PingServer().GetDefaultConfigID();
				var firstConfiguration = allConfigurations.FirstOrDefault(config => config.ID == defaultConfigID) ?? allConfigurations[0];
				allConfigurations = new[] { firstConfiguration };
			}
			// Walks backwards so RemoveAt does not shift entries not yet visited. An empty server
			// list removes every client configuration.
			for (int i = clientSettings.Configurations.Count - 1; i >= 0; i--)
			{
				if (allConfigurations.FirstOrDefault(config => config.ID == clientSettings.Configurations[i].ID) == null)
				{
					clientSettings.Configurations.RemoveAt(i);
				}
			}
			for (int i = 0; i < allConfigurations.Length; i++)
			{
				var configuration = allConfigurations[i];
				var scalarConfiguration = clientSettings.Configurations.FirstOrDefault(config => config.ID == configuration.ID);
				// New entries are seeded from the server's shared settings. Existing ones keep
				// their client data but take the server's shared and base configuration, and the
				// name always follows the server.
				if (scalarConfiguration == null)
				{
					scalarConfiguration = new Seldevel.Settings.ClientConfiguration((Seldevel.Settings.SharedConfiguration)configuration.Shared);
					scalarConfiguration.ID = configuration.ID;
					clientSettings.Configurations.Add(scalarConfiguration);
				}
				else
				{
					scalarConfiguration.Shared = configuration.Shared;
					scalarConfiguration.DisplaySettings.BaseConfiguration = (Seldevel.Settings.BaseConfiguration)configuration;
				}
				scalarConfiguration.Name = configuration.Name;
			}
			SettingsStore().SaveClientSettings(clientSettings);
		}
		private bool HandleFrozenExceptionArgument()
		{
			// When the frozen-exception argument is set, this launch only shows that report. True
			// is returned even when reading it fails, and StartupAsync stops here.
			// ApplicationShouldTerminate and ApplicationShouldTerminateAfterLastWindowClosed then
			// let the process quit without the usual cleanup.
			if (string.IsNullOrEmpty(PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException))
			{
				return false;
			}
			try
			{
				string text = null;
				// The argument is either a prefixed file path or the JSON itself as Base64-encoded
				// UTF-8. A file is read and then deleted, and delete failures are ignored.
				if (PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException.StartsWith(StringTable.m(), StringComparison.Ordinal))
				{
					string path = PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException.Substring(StringTable.m().Length);
					text = File.ReadAllText(path);
					try
					{
						File.Delete(path);
					}
					catch
					{ }
				}
				else
				{
					text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException));
				}
				Seldevel.ExceptionManagement.ExceptionBundle exceptionBundle = Newtonsoft.Json.JsonConvert.DeserializeObject<Seldevel.ExceptionManagement.ExceptionBundle>(text);
				int? value = null;
				// Only the first dictionary holding the key supplies the value. A non-numeric
				// value makes int.Parse throw, which lands in the catch below.
				foreach (var dictionary in exceptionBundle.ExceptionData)
				{
					if (dictionary.ContainsKey(StringTable.N()))
					{
						value = new int?(int.Parse(dictionary[StringTable.N()]));
						break;
					}
				}
				Ui.ExceptionReporter.Current.ShowBundleDialog(exceptionBundle, false, (NSWindow)null, (TaskCompletionSource<bool>)null, value);
			}
			catch (Exception ex)
			{
				// Any failure reading or parsing the bundle is reported as a UIFrozenException
				// carrying the original error.
				var frozenException = new Seldevel.ExceptionManagement.UIFrozenException();
				frozenException.Data.Add(StringTable.n(), ex);
				Ui.ExceptionReporter.Current.ShowExceptionDialog(frozenException);
			}
			ShowAllWindows();
			return true;
		}

		private Task<bool> CheckForOtherInstancesAsync()
		{
			// Returns true when the caller should terminate. With a custom AppDataPath the check
			// is an exclusive lock file in the data directory. FileShare.None makes a second
			// process's open fail, and that failure falls through to the running-application
			// check. The stream stays in instanceLockFile, so the lock lasts for the life of the
			// process.
			if (!string.IsNullOrEmpty(PingPlotter.Mac.CommandLineOptions.Instance.AppDataPath))
			{
				try
				{
					instanceLockFile = new FileStream(Path.Combine(AppHost.AppDataDirectory, StringTable.O()), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
					return Task.FromResult(false);
				}
				catch (Exception)
				{
				}
			}
			// Service mode never checks for other instances.
			if (PingPlotter.Mac.CommandLineOptions.Instance.ServiceMode)
			{
				return Task.FromResult(false);
			}
			var tcs = new TaskCompletionSource<bool>();
			var runningApplications = NSWorkspace.SharedWorkspace.RunningApplications;
			// Other processes with this bundle identifier, excluding this process by its pid.
			var other = runningApplications.Where(app => app.BundleIdentifier == Foundation.NSBundle.MainBundle.BundleIdentifier && !(app.ProcessIdentifier == Foundation.NSProcessInfo.ProcessInfo.ProcessIdentifier)).ToList();
			if (other.Count == 0)
			{
				return Task.FromResult(false);
			}
			// The dialog runs on the main thread, and the returned task completes only when a
			// button is chosen.
			BeginInvokeOnMainThread(() =>
			{
				NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);

				var actionsList = new List<Controls.NamedValue<int>>()
				{
					Controls.NamedValue<int>.Create(StringTable.GetString553(), 0),
					Controls.NamedValue<int>.Create(StringTable.GetString554(), 1),
				};
				if (c.DebugLogging.A())
				{
					actionsList.Add(new Controls.NamedValue<int>(StringTable.GetString533(), 2));
				}

				// 0 quits this instance and 1 force-terminates the others and continues. Anything
				// else, including the debug-only option 2, continues alongside them.
				switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.GetString555(), StringTable.GetString556(), NSAlertStyle.Critical, actionsList.ToArray()))
				{
					case 0:
						tcs.SetResult(true);
						Terminate();
						break;
					case 1:
						other.ForEach(app => app.ForceTerminate());
						tcs.SetResult(false);
						break;
					default:
						tcs.SetResult(false);
						break;
				}
			});
			return tcs.Task;
		}

		private void OnLicenseChanged(Seldevel.Licensing.ILicense license) => InvokeOnMainThread(async () =>
		{
			try
			{
				// Stored so StartupAsync can await a license change that began during startup. The
				// async lambda returns at its first await, so InvokeOnMainThread does not wait for
				// the dialogs.
				licenseTask = ApplyLicenseAsync(license);
				await licenseTask;
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		});

		private void OnServerEvent(Seldevel.Controller.IMagnetoClientConnectionChangedArgs args)
		{
			UpdateMagnetoConnectionState((MagHubClient.MagHubClientConnectionState)args.State);
		}

		private void OnServerEvent(Seldevel.Controller.ICloudConnectStatusChangedArgs args)
		{
			global::A.ScanCommandRunner.A(Task.Run(new Func<Task>(RefreshSentinelsAsync)), exception => Ui.ExceptionReporter.Current.ShowExceptionDialog(exception));
		}

		private void OnServerEvent(Seldevel.Controller.IAgentEnablementChangedArgs args)
		{
			// The menu is refreshed only when the agent is enabled.
			SetSentinelEnabled(args.Enabled);
			if (args.Enabled)
				RefreshAgentMenu();
		}

		private void RefreshAgentMenu() => Menus.Ia.Instance().Refresh();

		/// <summary>
		/// Same compare-and-swap pattern as AddResignActiveHandler, on the instance field.
		/// </summary>
		public void AddConnectionStateChangedHandler(Action handler)
		{
			Action current = connectionStateChanged;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref connectionStateChanged, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}
		public void RemoveConnectionStateChangedHandler(Action handler)
		{
			Action current = connectionStateChanged;
			Action expected, combined;
			do
			{
				expected = current;
				combined = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref connectionStateChanged, combined, expected);
			}
			while (!ReferenceEquals(current, expected));
		}

		private void UpdateMagnetoConnectionState(MagHubClient.MagHubClientConnectionState state)
		{
			// Raised only on an actual change, on whichever thread delivered the event.
			if (MagnetoConnectionState() != state)
			{
				SetMagnetoConnectionState(state);
				connectionStateChanged?.Invoke();
			}
		}

		public void OpenHelpPage()
		{
			Process.Start(StringTable.o());
		}

		public static async Task ApplyLicenseAsync(Seldevel.Licensing.ILicense license)
		{
			if (!license.IsApplied)
			{
				license.Apply(license.EffectiveMode);
			}
			PingPlotter.Mac.BetterModalController.CloseAll();
			await Task.Delay(300);
			// Free mode is routed here even when invalid, so an invalid Free license terminates
			// instead of showing the license dialogs.
			if (license.IsValid() || license.EffectiveMode == LicenseStatusMode.Free)
			{
				if (!license.IsValid())
				{
					Terminate();
					return;
				}
				// A mode change after the first recorded one relaunches the app, and so does a
				// license applied after startup while no windows are open. lastLicenseMode starts
				// Unknown, so the first call only records the mode. During startup
				// IsStartupComplete is still false, so the second condition cannot fire then.
				if ((lastLicenseMode != LicenseStatusMode.Unknown && license.EffectiveMode != lastLicenseMode) || (OpenWindows().Count == 0 && IsStartupComplete()))
				{
					AppUi.AppRelauncher.Relaunch();
					return;
				}
				lastLicenseMode = license.EffectiveMode;
				// This undoes the invalid-license path below, which calls PreventSleep on every
				// window and writes c.UserProfile.B(). When that value is set, sleep is allowed
				// again and the value is cleared.
				if (c.UserProfile.B().A())
				{
					OpenWindows().ForEach(window => window.AllowSleep());
					c.UserProfile.B().A(false);
				}
				if (license.EffectiveMode != LicenseStatusMode.Free)
				{
					OpenWindows().ForEach(window => window.Window.ContentViewController.SetAlertPanelState(Ui.TraceWindowController.AlertPanelState.Hidden, 0, 0));
				}
				if (license.InvalidReason == InvalidReason.None && !string.IsNullOrEmpty(license.GetMessage()))
				{
					await Menus.MessageDialog.ShowAsync(BundleVersion(), license.GetMessage(), new[] { LocalizationResources.Strings.DialogOkayButton });
				}
				return;
			}
			// ComponentMode licenses return before any dialog or sleep change.
			if (license.ComponentMode())
			{
				return;
			}
			OpenWindows().ForEach(window => window.PreventSleep());
			c.UserProfile.B().A(PingServer()?.HasAnyCollectors() ?? false);
			Ui.LicenseResult result;
			switch (license.InvalidReason)
			{
				case InvalidReason.TrialExpired:
					result = await new Menus.LicenseKeyDialog().ShowAsync(false);
					break;
				case InvalidReason.VersionMismatch:
					result = await new Menus.InfoDialog().ShowAsync(false);
					break;
				case InvalidReason.KeyNotOK:
					result = await new Menus.NoticeDialog().ShowAsync(false);
					break;
				case InvalidReason.StopTimeExpired:
					result = await ((Menus.LicenseDialogBase)new Menus.AutoCloseDialog(true, false)).ShowAsync(false);
					break;
				case InvalidReason.SubscriptionExpired:
				case InvalidReason.ServerCheckRequired:
					await Menus.MessageDialog.ShowAsync(BundleVersion(), LocalizationResources.Strings.LicenseServerCheckRequired, new[] { LocalizationResources.Strings.DialogOkayButton });
					result = await new Menus.LicenseEntryDialog(true).ShowAsync(false);
					break;
				default:
					if (!string.IsNullOrEmpty(license.GetMessage()))
					{
						await Menus.MessageDialog.ShowAsync(BundleVersion(), license.GetMessage(), new[] { LocalizationResources.Strings.DialogOkayButton });
					}
					else if (license.ExceptionBundle != null && license.ExceptionBundle.FullTypeName == typeof(IcmpSockets.ServerRejectedException).FullName)
					{
						await Menus.MessageDialog.ShowAsync(BundleVersion(), license.ExceptionBundle.ShortDisplayMessage, new[] { LocalizationResources.Strings.DialogOkayButton });
					}
					else
					{
						var msg = string.Format(StringTable.GetString557(), license.InvalidReason, Environment.NewLine, license.GetMessage());
						if (license.InvalidReason == InvalidReason.Overuse)
						{
							msg = string.Format(StringTable.GetString558(), b.AccountLinks.E(license), b.AccountLinks.D(license));
						}
						await Menus.MessageDialog.ShowAsync(BundleVersion(), msg, new[] { LocalizationResources.Strings.DialogOkayButton });
					}
					result = await new Menus.LicenseEntryDialog(true).ShowAsync(false);
					break;
			}
			// Default kind does nothing. Succeeded applies the returned license and Cancelled only
			// changes the effective mode. Failed terminates, after a forced revalidation on
			// version mismatch. Any other kind applies the license by checksum and rebuilds all
			// windows.
			if (result.GetAction() == default(Ui.ResultKind))
			{
				return;
			}
			if (result.GetAction() == Ui.ResultKind.Succeeded)
			{
				result.GetLicense().Apply(result.GetStatus());
				return;
			}
			if (result.GetAction() == Ui.ResultKind.Cancelled)
			{
				LicenseService().ChangeEffectiveMode(result.GetStatus());
				return;
			}
			if (result.GetAction() == Ui.ResultKind.Failed)
			{
				if (license.InvalidReason == InvalidReason.VersionMismatch)
				{
					await ValidateLicenseAsync(Ui.DialogConfig.OverrideMode.Forced);
				}
				Terminate();
				return;
			}
			LicenseService().ApplyLicense(result.GetLicense().GetLicenseChecksum(), result.GetStatus());
			// The layout is saved before closing so ReopenWindowsAsync can restore the same
			// windows under the new license.
			SaveWindowLayout();
			CloseAllWindows();
			await ReopenWindowsAsync(true);
		}

		private void OnServerEvent(Seldevel.Persistence.ISquad squad)
		{
			BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await ReopenWindowsAsync(true);
				}
				catch (Exception e)
				{
					Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
				}
			});
		}

		private void OnSummariesChanged()
		{
			BeginInvokeOnMainThread(() =>
			{
				var summaryDetails = PingServer().GetAllSummaryDetails();
				// OpenSummaryWindows returns a copy, so removing from OpenWindows inside this loop
				// does not disturb the enumeration. Windows whose summary no longer exists on the
				// server are closed.
				foreach (var summaryWindow in OpenSummaryWindows())
				{
					if (!summaryDetails.Any(details => details.UniqueID == summaryWindow.ViewModel.GetUniqueID()))
					{
						OpenWindows().Remove(summaryWindow);
						summaryWindow.Close();
					}
				}
			});
		}

		private void RefreshConfigurationItems()
		{
			var items = PingServer().GetConfigurations().Select(configuration =>
			{
				var item = new AppUi.PromptLabels();
				item.SetSecondaryText(configuration.ID);
				item.SetPrimaryText(configuration.Name ?? string.Empty);
				return item;
			}).ToList();
			// configurationItems is readonly, so it is refilled in place. Null names become empty
			// strings.
			configurationItems.Clear();
			configurationItems.AddRange(items);
		}

		private void RefreshAgentFlags(Seldevel.Controller.ICloudConnectConfigChangedArgs args)
		{
			SetMagnetoEnabled(PingServer().IsMagnetoEnabled());
			SetSentinelEnabled(PingServer().IsSentinelEnabled());
		}

		private void OnServerEvent(Seldevel.Model.ISettingsChangedEventArgs args)
		{
			SetSentinelEnabled(PingServer().IsSentinelEnabled());
			SetMagnetoEnabled(PingServer().IsMagnetoEnabled());
			BeginInvokeOnMainThread(ReloadAfterSettingsChanged);
		}

		private static void OnWindowClosed()
		{
			try
			{
				SaveWindowLayout();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}

		public static void CloseAllWindows()
		{
			PingPlotter.Mac.BetterModalController.CloseAll();
			// Each Close is expected to drop the window from OpenWindows through the
			// Released(RemoveWindow) callback set when it was created. A window that stays listed
			// would make this loop spin forever, so it throws with the window's type instead.
			while (OpenWindows().Any())
			{
				var window = OpenWindows().FirstOrDefault();
				if (window != null)
				{
					window.Close();
					if (OpenWindows().Contains(window))
					{
						throw new Exception(StringTable.P() + window.GetType()?.ToString());
					}
				}
			}
		}

		private static async Task TrimCollectorsAsync()
		{
			Menus.Ia.Instance()?.Refresh();
			if (!CurrentLicense().IsProMode())
			{
				// Non-Pro caps are Standard 2 and Free 1. Any other non-Pro mode throws, which
				// StartupAsync's outer handler reports before terminating.
				int allowed = 0;
				var mode = CurrentLicense().EffectiveMode;
				if (mode == LicenseStatusMode.Standard)
				{
					allowed = 2;
				}
				else if (mode == LicenseStatusMode.Free)
				{
					allowed = 1;
				}
				else
				{
					throw new NotImplementedException(StringTable.GetString559());
				}
				if (PingServer().CollectorCount() > allowed)
				{
					var collectorSessionData = PingServer().GetCollectorSessionData();
					// Keeps the last allowed entries and closes the rest from the front. Example:
					// Free (allowed 1) with four sessions closes indexes 0, 1 and 2 and keeps
					// index 3.
					for (int i = 0; i < collectorSessionData.Length - allowed; i++)
					{
						PingServer().CloseCollector(collectorSessionData[i].CollectorID);
					}
				}
			}
			await ReopenWindowsAsync(true);
			Ui.LicenseManager.ShowLicenseWindow(false);
			Instance().ApplyAgentConfig();
		}

		public static void ShowAllWindows()
		{
			SetBackgroundOnly(false);
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			List<Ui.TraceWindowController2> windows = OpenWindows();
			foreach (Ui.TraceWindowController2 window in windows)
			{
				window.Window.MakeKeyAndOrderFront(Instance());
			}
		}
		public static void HideApplication()
		{
			NSApplication.SharedApplication.Hide(Instance());
		}
		public static void HideOtherApplications()
		{
			NSApplication.SharedApplication.HideOtherApplications(Instance());
		}
		public static void ToggleBackgroundOnly()
		{
			SetBackgroundOnly(!IsBackgroundOnly());
		}
		public static bool IsBackgroundOnly() => NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Prohibited;

		/// <summary>
		/// The Prohibited activation policy keeps the app out of the Dock and activation. The
		/// current state differs from the requested one, so flipping it yields the requested
		/// policy. Returning to Regular shows every window, and the SetBackgroundOnly(false) inside
		/// ShowAllWindows then finds nothing to change, so there is no recursion.
		/// </summary>
		public static void SetBackgroundOnly(bool backgroundOnly)
		{
			if (IsBackgroundOnly() != backgroundOnly)
			{
				NSApplication.SharedApplication.ActivationPolicy = (IsBackgroundOnly() ? NSApplicationActivationPolicy.Regular : NSApplicationActivationPolicy.Prohibited);
				if (!IsBackgroundOnly())
				{
					ShowAllWindows();
				}
			}
		}

		public static NSImage LoadImage(string name)
		{
			return new NSImage(NSBundle.MainBundle.PathForResource(name, StringTable.p(), StringTable.Q()));
		}
		public static void QuitApplication()
		{
			try
			{
				SaveWindowLayout();
				// The layout is saved first and the final-close handlers are removed afterwards.
				// Otherwise each window closing during shutdown would save the layout again with
				// fewer windows.
				foreach (var window in OpenWindows())
				{
					window.Window.Delegate.RemoveFinalCloseHandler(OnWindowClosed);
				}
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowException(e, true, null, null, null);
			}
			try
			{
				((IDisposable)PingServer()).Dispose();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowException(e, true, null, null, null);
			}
			Terminate();
		}
		public static void Relaunch()
		{
			// A failed layout save is only recorded, so the relaunch still happens.
			try
			{
				SaveWindowLayout();
			}
			catch (OperationCanceledException) { }
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.RecordException(e);
			}
			CloseAllWindows();
			LetsMove.Relaunch(AppUi.ServiceInstaller.GetVersionProvider().Invoke());
			Terminate();
		}
		public static async Task RestartAsync()
		{
			// An in-process engine has no service to restart, so only the app is relaunched. A
			// remote one is restarted first, and the app quits if that fails.
			if (!ShouldCloseAdHocSessions())
			{
				Relaunch();
				return;
			}
			var restarted = await AppUi.ServiceInstaller.RestartServiceAsync(null);
			if (restarted)
			{
				Relaunch();
			}
			else
			{
				Terminate();
			}
		}
		public static void ApplyConfigUrl()
		{
			// Each step is guarded separately, so a failure in one does not skip the rest.
			try
			{
				SaveWindowLayout();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
			try
			{
				CloseAllWindows();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
			try
			{
				PingServer().CloseCollectors();
				PingServer().DeleteAllSummaries();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}
		public static void Terminate()
		{
			// Set before asking AppKit to quit so ApplicationShouldTerminate answers Now at once.
			// That skips its ad-hoc session cleanup and layout save.
			isTerminating = true;
			NSApplication.SharedApplication.Terminate(Instance());
		}
		public static async Task<(Seldevel.Licensing.ILicense, bool)> ValidateLicenseAsync(Ui.DialogConfig.OverrideMode mode)
		{
			Seldevel.Licensing.ILicense license = LicenseService().GetCurrent();
			Seldevel.Licensing.ILicense validated = null;
			// On version mismatch, Licensed mode passes the server value stored in the license,
			// and Forced passes StringTable.bJ() directly. The default mode validates without
			// either.
			if (license.InvalidReason == InvalidReason.VersionMismatch)
			{
				if (mode == Ui.DialogConfig.OverrideMode.Licensed)
				{
					validated = await LicenseService().ValidateLicenseKey(license.LicenseKeyCode, license.Username, null, license.ServerValue(StringTable.bJ())).ConfigureAwait(false);
				}
				else if (mode == Ui.DialogConfig.OverrideMode.Forced)
				{
					validated = await LicenseService().ValidateLicenseKey(license.LicenseKeyCode, license.Username, null, StringTable.bJ());
				}
			}
			if (mode == default(Ui.DialogConfig.OverrideMode))
			{
				validated = await LicenseService().ValidateLicenseKey(license.LicenseKeyCode, license.Username, null, null).ConfigureAwait(false);
			}
			// The flag is true when the validated mode matches the current effective mode.
			return (validated, license.EffectiveMode == validated.Mode);
		}
		public static bool MoveToApplicationsFolder(ref Security.Authorization authorization)
		{
			LetsMove.OnlyUseLocalAppsIfPreviouslyInstalled = true;
			LetsMove.UseBundleNameForDestination = true;
			var moveResult = LetsMove.MoveToApplicationsFolderIfNecessary(ref authorization, false, false, false);
			// Only ExecutingBundleAndMaybeMoved counts as moved. Every other result continues
			// startup from the current location.
			return moveResult == LetsMove.MoveResult.ExecutingBundleAndMaybeMoved;
		}

		private void RegisterAsDefaultHandler()
		{
			string defaultRoleHandlerForContentType = CoreServices.LaunchServices.GetDefaultRoleHandlerForContentType(StringTable.q(), CoreServices.LSRoles.All);
			// Writes to LaunchServices only when another bundle is the default.
			if (defaultRoleHandlerForContentType != Foundation.NSBundle.MainBundle.BundleIdentifier)
			{
				CoreServices.LaunchServices.SetDefaultRoleHandlerForContentType(StringTable.q(), Foundation.NSBundle.MainBundle.BundleIdentifier, CoreServices.LSRoles.All);
			}
		}
		private void BeginActivity()
		{
			// Begun once per process and ended in WillTerminate. UserInitiated with
			// LatencyCritical keeps App Nap from throttling the app while the token is held.
			if (ActivityToken() == null)
			{
				SetActivityToken(Foundation.NSProcessInfo.ProcessInfo.BeginActivity(Foundation.NSActivityOptions.UserInitiated | Foundation.NSActivityOptions.LatencyCritical, StringTable.R()));
			}
		}
		public static async Task ReopenWindowsAsync(bool runningOnly = true)
		{
			try
			{
				// Without an engine there is nothing to restore.
				if (PingServer() == null)
				{
					return;
				}
				var runningSquad = PingServer().GetRunningSquad();
				var workspace = AlertLog.Views.LayoutPersistence.FindWorkspaceForSquad(runningSquad);
				if (workspace != null)
				{
					var windowStates = AlertLog.Views.LayoutPersistence.ReadWindowStates(workspace);
					foreach (var traceDetails in windowStates.TraceWindows.Where(details => details != null))
					{
						// Standard allows at most two trace windows; Free is limited inside
						// CreateTraceWindow.
						if (CurrentLicense().EffectiveMode != LicenseStatusMode.Standard || OpenTraceWindows().Count < 2)
						{
							// runningOnly skips saved windows whose session has no running
							// collector.
							if (runningOnly && PingServer().GetCollectorIDBySessionID(traceDetails.SessionID) == null)
							{
								continue;
							}
							OpenTraceWindow(traceDetails.SessionID, traceDetails, false);
						}
					}
					foreach (var summaryDetails in windowStates.SummaryWindows.Where(details => details != null))
					{
						if (CurrentLicense().IsProMode())
						{
							await OpenSummaryWindowAsync(summaryDetails.SummaryUniqueID, summaryDetails);
						}
					}
				}
				// This is the fallback when there is no saved workspace or nothing was restored.
				// Several collectors under Pro get the all-targets summary, otherwise the first
				// session with an ID, otherwise an empty trace window. With no collectors, an
				// empty window opens only if none is open.
				if (workspace == null || OpenWindows().Count == 0)
				{
					if (PingServer().CollectorCount() > 0)
					{
						var sessionData = PingServer().GetCollectorSessionData();
						if (sessionData.Count() > 1 && CurrentLicense().IsProMode())
						{
							await OpenAllTargetsSummaryAsync();
						}
						else if (sessionData.Any())
						{
							var session = sessionData?.Where(data => data.SessionID != null).FirstOrDefault();
							if (session != null)
							{
								OpenTraceWindow(session.SessionID, null, true);
							}
							else
							{
								CreateTraceWindow();
							}
						}
					}
					else if (OpenWindows().Count == 0)
					{
						CreateTraceWindow();
					}
				}
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}
		public static void SaveWindowLayout()
		{
			// Skips when there is no engine, no window, no running squad or nothing to save, so an
			// empty layout is never written over a saved one.
			if (PingServer() == null || OpenWindows().Count == 0)
			{
				return;
			}
			var runningSquad = PingServer().GetRunningSquad();
			var windowStates = GetWindowStatesLayout();
			if (runningSquad != null)
			{
				if (windowStates.SummaryWindows.Any() || windowStates.TraceWindows.Any())
				{
					AlertLog.Views.LayoutPersistence.SaveWindowStates(runningSquad, windowStates);
				}
			}
		}
		public static PingPlotter.Mac.WindowStatesLayout GetWindowStatesLayout()
		{
			return new PingPlotter.Mac.WindowStatesLayout
			{
				TraceWindows = OpenTraceWindows().Select(window => window.ContentView()).
					Where(details => details != null).ToArray(),
				SummaryWindows = OpenSummaryWindows().Select(window => window.GetWindowDetails()).
					Where(details => details != null).ToArray()
			};
		}
		public static Seldevel.Common.SeldevelRect EnsureMinimumSize(Seldevel.Common.SeldevelRect rect)
		{
			// A side of 200 or less falls back to the default. Example: 150 x 500 becomes 900 x
			// 500.
			rect.Width = rect.Width > 200 ? rect.Width : DefaultWindowWidth;
			rect.Height = rect.Height > 200 ? rect.Height : DefaultWindowHeight;
			return rect;
		}

		public static CoreGraphics.CGRect GetDefaultWindowFrame()
		{
			CoreGraphics.CGRect visibleFrame = NSScreen.MainScreen.VisibleFrame;
			float innerWidth = DefaultWindowWidth;
			float innerHeight = DefaultWindowHeight;
			// The default size is clipped to the visible frame and centered in it. Example: a
			// visible frame of 1440 x 875 at (0, 25) gives 900 x 700 at (270, 112.5).
			var initialWindowSize = new CoreGraphics.CGSize(NMath.Min(innerWidth, visibleFrame.Width), NMath.Min(innerHeight, visibleFrame.Height));
			var windowLocation = new CoreGraphics.CGPoint(visibleFrame.X + (visibleFrame.Width - initialWindowSize.Width) / 2, visibleFrame.Y + (visibleFrame.Height - initialWindowSize.Height) / 2);
			return new CoreGraphics.CGRect(windowLocation, initialWindowSize);
		}

		public static string GetSelectedConfiguration()
		{
			string text = string.Empty;
			var traceWindow = GetKeyTraceWindow(false);
			if (traceWindow != null)
			{
				text = ((Ui.TraceWindowController2)traceWindow).ControlPanel().SelectionPicker.GetItemName((int)((Ui.TraceWindowController2)traceWindow).ControlPanel().SelectionPicker.SelectedIndex);
			}
			// Falls back to the key summary window, and to the main window only when no summary
			// window is key. The result is empty when none has a selection.
			if (string.IsNullOrEmpty(text))
			{
				var summaryWindow = GetKeySummaryWindow();
				if (summaryWindow != null)
				{
					text = summaryWindow.ControlPanel().SelectionPicker.GetItemName((int)summaryWindow.ControlPanel().SelectionPicker.SelectedIndex);
				}
				else
				{
					var mainWindow = GetMainWindowController();
					if (mainWindow != null)
					{
						text = mainWindow.ControlPanel().SelectionPicker.GetItemName((int)mainWindow.ControlPanel().SelectionPicker.SelectedIndex);
					}
				}
			}
			return text;
		}

		public static Menus.SummaryWindowController GetKeySummaryWindow() => OpenSummaryWindows().FirstOrDefault(window => window.Window.IsKeyWindow);
		public static Menus.TraceWindowController GetKeyTraceWindow(bool requireActive = false)
		{
			var traceWindow = OpenTraceWindows().FirstOrDefault(window => window.Window.IsKeyWindow);
			// With requireActive, the key trace window counts only when it has a collector.
			if (traceWindow != null && (!requireActive || traceWindow.ViewModel.HasCollector))
			{
				return traceWindow;
			}
			return null;
		}
		public static Ui.TraceWindowController2 GetMainWindowController() => OpenWindows().FirstOrDefault(window => window.Window == NSApplication.SharedApplication.MainWindow);

		public static async Task<Seldevel.Controller.ICollector> CreateCollectorAsync(string collectorId, List<Ui.TraceWindowController2> windows)
		{
			Seldevel.Controller.ICollector collector = null;
			foreach (var traceWindow in OpenTraceWindows())
			{
				if (((Events.SessionBase)traceWindow.ViewModel).TryGetCollector(collectorId, out var found))
				{
					collector = found;
					windows.Add(traceWindow);
				}
			}
			foreach (var summaryWindow in OpenSummaryWindows())
			{
				if (collector != null)
				{
					var matching = OpenSummaryWindows().Where(window => window.ViewModel.ContainsCollector(collector.CollectorID));
					windows.AddRange(matching);
				}
				else
				{
					foreach (var otherWindow in OpenSummaryWindows())
					{
						if (((Events.SessionBase)otherWindow.ViewModel).TryGetCollector(collectorId, out var foundInSummary))
						{
							collector = foundInSummary;
							windows.Add(otherWindow);
						}
					}
				}
			}
			// When no window shows the collector, the all-targets summary is opened and waited on
			// before looking again. Every window found showing the collector is added to the list
			// passed in.
			if (collector == null)
			{
				var summaryWindowController = await OpenAllTargetsSummaryAsync();
				if (summaryWindowController != null)
				{
					await summaryWindowController.WaitForEntriesAsync(10, 3000);
					if (((Events.SessionBase)summaryWindowController.ViewModel).TryGetCollector(collectorId, out collector))
					{
						windows.Add(summaryWindowController);
					}
				}
			}
			return collector;
		}

		public static void ShowPanelLauncher(object sender) => AppUi.PanelLauncher.Show(null);

		public static void ShowAlertLog(object sender) => AlertLog.Views.AlertLogPresenter.Show(null);
		public static Menus.TraceWindowController GetOrCreateTraceWindow()
		{
			// Reuses the first trace window without a collector before creating one. The result is
			// null when CreateTraceWindow refuses.
			var traceWindow = OpenTraceWindows().FirstOrDefault(window => !window.ViewModel.HasCollector);
			if (traceWindow != null)
			{
				traceWindow.Window.MakeKeyAndOrderFront(Instance());
				return traceWindow;
			}
			return CreateTraceWindow();
		}

		public static Menus.TraceWindowController CreateTraceWindow()
		{
			// Returns null when the license is invalid, a Free user declines replacing the open
			// trace window, Standard already has two, or creation fails.
			try
			{
				if (!CurrentLicense().IsValid())
				{
					return null;
				}
				// Free allows one trace window. With the user's consent, the existing one detaches
				// its collector and closes before the new one is made.
				if (CurrentLicense().EffectiveMode == LicenseStatusMode.Free && OpenTraceWindows().Count >= 1)
				{
					var traceroute = OpenTraceWindows().First();
					((Ui.TraceWindowController2)traceroute).ShowFreeWareBanner(StringTable.r());
					if (Controls.AlertDialog.ConfirmOkCancel(BundleVersion(), LocalizationResources.Strings.FreeLimitationSimultaneousTargets))
					{
						try
						{
							traceroute.ViewModel.DetachCollector(true);
						}
						catch (Exception e)
						{
							Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
						}
						traceroute.Close();
						OpenWindows().Remove(traceroute);
					}
					else
					{
						return null;
					}
				}
				if (CurrentLicense().EffectiveMode == LicenseStatusMode.Standard && OpenTraceWindows().Count >= 2)
				{
					Controls.AlertDialog.ShowMessageWithButton(BundleVersion(), LocalizationResources.Strings.StandardLimitationSimultaneousTargets, LocalizationResources.Strings.DialogOkayButton, NSAlertStyle.Critical);
					return null;
				}
				// Read before the new window is made key. Afterwards GetSelectedConfiguration
				// would find the new window's own picker, not the one the user was working in.
				var configuration = GetSelectedConfiguration();
				var tracerouteViewController = new Menus.TraceWindowController();
				tracerouteViewController.Window.Delegate.AddFinalCloseHandler(OnWindowClosed);
				((Ui.TraceWindowController2)tracerouteViewController).ControlPanel().SelectionPicker.SelectItemByName(configuration);
				PositionNewWindow(tracerouteViewController.Window);
				tracerouteViewController.Window.MakeKeyAndOrderFront(Instance());
				// Released(RemoveWindow) takes the window out of OpenWindows when it goes away,
				// and CloseAllWindows depends on this.
				tracerouteViewController.Released(RemoveWindow);
				OpenWindows().Add(tracerouteViewController);
				return tracerouteViewController;
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
				return null;
			}
		}
		private static void PositionNewWindow(NSWindow window)
		{
			if (OpenWindows().Count == 0)
			{
				window.SetFrame(GetDefaultWindowFrame(), true);
				return;
			}
			// The frame comes from the last window after sorting main-window-first. The sort is
			// stable, so with several windows this is the last-listed non-main window, and with
			// one window it is that window. The new window is then centered.
			CoreGraphics.CGRect frame = OpenWindows().Select(controller => controller.Window).OrderByDescending(existing => existing.IsMainWindow).Last().Frame;
			window.SetFrame(frame, true);
			AlertLog.Views.WindowPlacement.CenterWindow(window);
		}
		public static Menus.TraceWindowController OpenTraceWindow(string sessionId, Seldevel.ViewModel.TraceWindowDetails details = null, bool restoreDefaults = true)
		{
			var traceroute = OpenTraceWindows().FirstOrDefault(window => window.ViewModel.GetSessionId() == sessionId);
			if (traceroute != null)
			{
				traceroute.Window.MakeKeyAndOrderFront(Instance());
				return traceroute;
			}
			traceroute = CreateTraceWindow();
			if (traceroute == null)
			{
				return traceroute;
			}
			// Uses the running collector for the session, or loads the saved session. When neither
			// yields an ID, it throws.
			var collectorId = PingServer().GetCollectorIDBySessionID(sessionId) ?? PingServer().LoadSession(sessionId);
			if (string.IsNullOrEmpty(collectorId))
			{
				throw new Exception(StringTable.S());
			}
			// The fetch runs on the thread pool and this call blocks until it returns.
			var collector = Task.Run(() => PingServer().GetCollectorByID(collectorId)).GetAwaiter().GetResult();
			traceroute.OnCollectorStarted(collector);
			// A negative HubSentinelID is skipped.
			if (collector.HubSentinelID >= 0)
			{
				((Events.SessionBase)traceroute.ViewModel).Advance(collector.HubSentinelID);
			}
			// Without explicit details, the saved layout for the running squad supplies them.
			// restoreDefaults matters only when none are found.
			if (details == null)
			{
				var squad = PingServer().GetRunningSquad();
				var stateRoot = AlertLog.Views.LayoutPersistence.FindWorkspaceForSquad(squad);
				if (stateRoot != null)
				{
					details = AlertLog.Views.LayoutPersistence.ReadWindowStates(stateRoot).TraceWindows.FirstOrDefault(existing => existing?.SessionID == sessionId);
				}
			}
			if (details != null)
			{
				try
				{
					traceroute.RestoreWindowDetails(details);
				}
				catch (Exception e)
				{
					Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
				}
			}
			if (details == null & restoreDefaults)
			{
				traceroute.ViewModel.RefreshHostRecord();
			}
			return traceroute;
		}

		public static async Task<Menus.SummaryWindowController> OpenSummaryWindowAsync(string uniqueId, Seldevel.ViewModel.SummaryWindowDetails details = null)
		{
			var summaryWindow = OpenSummaryWindows().FirstOrDefault(window => window.ViewModel.GetUniqueID() == uniqueId);
			if (summaryWindow != null)
			{
				summaryWindow.Window.MakeKeyAndOrderFront(Instance());
				return summaryWindow;
			}
			// Null when the server has no summary with this ID, or under non-Pro, where
			// CreateSummaryAsync returns null.
			var summary = PingServer().FindSummaryByUniqueID(uniqueId);
			if (summary != null)
			{
				summaryWindow = await CreateSummaryAsync(summary, null);
				if (details == null)
				{
					var squad = PingServer().GetRunningSquad();
					var stateRoot = AlertLog.Views.LayoutPersistence.FindWorkspaceForSquad(squad);
					if (stateRoot != null)
					{
						details = AlertLog.Views.LayoutPersistence.ReadWindowStates(stateRoot).SummaryWindows.FirstOrDefault(existing => existing?.SummaryUniqueID == summary.UniqueID);
					}
				}
				if (details != null)
				{
					try
					{
						summaryWindow.RestoreWindowDetails(details);
					}
					catch (Exception e)
					{
						Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
					}
				}
			}
			return summaryWindow;
		}

		public static async Task<Menus.SummaryWindowController> OpenAllTargetsSummaryAsync()
		{
			var summaryWindowController = OpenSummaryWindows().FirstOrDefault(window => window.ViewModel.IsAllTargets());
			if (summaryWindowController != null)
			{
				summaryWindowController.Window.MakeKeyAndOrderFront(Instance());
				return summaryWindowController;
			}
			var uniqueID = PingServer().GetAllTargetsSummary()?.UniqueID;
			if (uniqueID == null)
			{
				return null;
			}
			return await OpenSummaryWindowAsync(uniqueID, null);
		}

		public async Task<Menus.SummaryWindowController> CreateSummaryWindowFromLibrary()
		{
			return await OpenAllTargetsSummaryAsync();
		}

		public static async Task<Menus.SummaryWindowController> CreateSummaryAsync(Seldevel.Model.ISummary summary = null, string name = null)
		{
			if (!CurrentLicense().IsProMode())
			{
				return null;
			}
			Seldevel.Model.ISummary target;
			// An existing summary is reused. Otherwise one is created on the server on a
			// thread-pool thread, named or auto-named.
			if (summary != null)
			{
				target = summary;
			}
			else if (name != null)
			{
				target = await Task.Run(() => PingServer().CreateNewSummary(name));
			}
			else
			{
				target = await Task.Run(() => PingServer().CreateNewSummaryAutoNamed());
			}

			// Read before the new window becomes key, for the same reason as in CreateTraceWindow.
			string configuration = GetSelectedConfiguration();
			var summaryWindow = new Menus.SummaryWindowController(target);
			summaryWindow.Window.Delegate.AddFinalCloseHandler(OnWindowClosed);
			PositionNewWindow(summaryWindow.Window);
			summaryWindow.ControlPanel().SelectionPicker.SelectItemByName(configuration);
			summaryWindow.Window.MakeKeyAndOrderFront(Instance());
			summaryWindow.Released(RemoveWindow);
			OpenWindows().Add(summaryWindow);
			return summaryWindow;
		}

		private static void RemoveWindow(Ui.TraceWindowController2 window)
		{
			OpenWindows().Remove(window);
		}

		private void LoadPlatformSettings()
		{
			SetPlatformConfig(new PingPlotter.Mac.PlatformSettings());
			settingsFile = new Seldevel.Common.SettingsFile(AppHost.AppDataDirectory, Seldevel.Common.SettingsFile.DefaultFileName, new Seldevel.Common.SerializableSettings[]
			{
				PlatformConfig()
			});
			// Attached before Load so parse errors from this first load are reported, each one
			// separately.
			settingsFile.ParsingExceptionsOccured += errors =>
			{
				foreach (var error in errors)
				{
					Ui.ExceptionReporter.Current.ShowException(error, true, null, null, null);
				}
			};
			settingsFile.Load();
		}
		public static void SaveSettingsFile()
		{
			try
			{
				settingsFile.Save();
			}
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
			}
		}
		public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
			var result = true;
			// IsStartupComplete ignores reopen events while startup is running or after it ended
			// early. A Dock click with no visible windows then opens the all-targets summary
			// (Pro), or one trace window per session, or an empty one.
			if (IsStartupComplete() && !hasVisibleWindows)
			{
				if (CurrentLicense().IsProMode())
				{
					var openSummaryUid = PingServer().GetAllSummaryDetails().FirstOrDefault(details => details.IsAllTargets)?.UniqueID;
					if (openSummaryUid != null)
					{
						BeginInvokeOnMainThread(async () =>
						{
							try
							{
								await OpenSummaryWindowAsync(openSummaryUid, null);
							}
							catch (Exception e)
							{
								result = false;
								Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
							}
						});
						return result;
					}
				}
				var sessionData = PingServer().GetCollectorSessionData();
				if (sessionData.Any())
				{
					foreach (var session in sessionData)
					{
						OpenTraceWindow(session.SessionID, null, true);
					}
				}
				else
				{
					CreateTraceWindow();
				}
			}
			return result;
		}

		public override void WillResignActive(NSNotification notification)
		{
			// Handlers run on the thread AppKit delivers the notification on, in the order they
			// were added.
			if (resignActiveHandlers != null)
			{
				resignActiveHandlers();
			}
		}

		public override void WillBecomeActive(NSNotification notification)
		{
			if (becomeActiveHandlers != null)
			{
				becomeActiveHandlers();
			}
		}

		public override bool OpenFile(NSApplication sender, string filename)
		{
			// Opening files waits for startupCompletion. With OnlyOnRanToCompletion, a faulted or
			// cancelled startup drops the request, and true is returned at once either way.
			startupCompletion.Task.ContinueWith(task =>
			{
				BeginInvokeOnMainThread(() =>
				{
					// The handler is picked by substring of the file name, tested in this order. A
					// name matching none is ignored.
					if (filename.Contains(StringTable.cf()))
					{
						var traceWindow = GetOrCreateTraceWindow();
						if (traceWindow != null)
						{
							traceWindow.ShowFreeWareBanner(filename);
						}
					}
					else if (filename.Contains(StringTable.GetString560()))
					{
						var traceWindow = GetOrCreateTraceWindow();
						if (traceWindow != null)
						{
							traceWindow.ImportRemoteTrace(filename);
						}
					}
					else if (filename.Contains(StringTable.GetString561()))
					{
						AlertLog.Views.LayoutPersistence.RunWorkspaceAsync(filename);
					}
				});
			}, TaskContinuationOptions.OnlyOnRanToCompletion);
			return true;
		}

		public override void WillTerminate(NSNotification notification)
		{
			try
			{
				if (ActivityToken() != null)
				{
					// Failures ending the activity are ignored so the terminate handlers still
					// run.
					NSProcessInfo.ProcessInfo.EndActivity(ActivityToken());
				}
			}
			catch { }

			C.Cm.a();

			if (terminateHandlers != null)
			{
				terminateHandlers();
			}
		}

		public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
		{
			if (isTerminating)
			{
				return NSApplicationTerminateReply.Now;
			}
			if (!string.IsNullOrEmpty(PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException))
			{
				return NSApplicationTerminateReply.Now;
			}
			try
			{
				if (ShouldCloseAdHocSessions())
				{
					PingServer().CloseAdHocsSessions();
				}
			}
			catch (Exception ex)
			{
				Ui.ExceptionReporter.Current.RecordException(ex);
			}
			// With windows open, the layout is saved and the engine proxy disposed here. Terminate
			// then issues a new request that the isTerminating check answers Now, while this
			// request itself is answered Later.
			if (OpenWindows().Any())
			{
				SaveWindowLayout();
				((IDisposable)PingServer()).Dispose();
				Terminate();
				return NSApplicationTerminateReply.Later;
			}
			return NSApplicationTerminateReply.Now;
		}
		public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
		{
			// The app quits on last window close only when showing a frozen-exception report.
			return !string.IsNullOrEmpty(PingPlotter.Mac.CommandLineOptions.Instance.HandleFrozenException);
		}

		public async Task HandleUrlAsync(string name)
		{
			await PingServer().CreateSentinel(name);
			await RefreshSentinelsAsync();
		}

		public async void CloseWindowAsync(Ui.TraceWindowController2 controller, bool saveToFile = true)
		{
			// A null controller does nothing. With saveToFile false, the PNG is rendered into
			// memory and put on the general pasteboard instead of a file.
			// OperationCanceledException is ignored without a dialog.
			if (controller == null) { return; }
			try
			{
				Stream outputStream;
				if (saveToFile)
				{
					var savePanel = new Controls.SaveFileDialog(LocalizationResources.Strings.ImageExportDialogTitle, controller.GetWindowTitle(), new[] { StringTable.GetString562() });
					string path = await savePanel.PickPathAsync();
					outputStream = File.Open(path, FileMode.Create);
				}
				else
				{
					outputStream = new MemoryStream();
				}
				using (outputStream)
				{
					TraceImageExporter.ExportPng(controller, outputStream);
					outputStream.Flush();

					if (!saveToFile)
					{
						var image = new NSImage(NSData.FromArray((outputStream as MemoryStream).ToArray()));
						NSPasteboard.GeneralPasteboard.ClearContents();
						NSPasteboard.GeneralPasteboard.WriteObjects(
							 new INSPasteboardWriting[] { image }
						);
					}
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception e)
			{
				Ui.ExceptionReporter.Current.ShowException(e, false, controller.Window, null, null);
			}
		}

		public async Task DeleteSentinelByName(string name)
		{
			// The list is fetched before the confirmation, and the first sentinel with exactly
			// this name is deleted.
			var sentinels = await PingServer().GetSentinels();
			if (!Controls.AlertDialog.ConfirmOkCancel(StringTable.GetString563(), StringTable.GetString564() + name + StringTable.Bw()))
			{
				return;
			}
			var sentinel = sentinels.FirstOrDefault(existing => existing.Name.Equals(name));
			await PingServer().DeleteSentinel(sentinel.UniqueID, false);
			await RefreshSentinelsAsync();
		}

		public static Seldevel.Model.ISummary CreateSummaryForSentinel(Seldevel.Controller.IClientSentinelInfo sentinel)
		{
			var summary = PingServer().CreateNewSummary(sentinel.Name);
			string[] collectorIds = PingServer().GetRunningCollectorsIDs();
			foreach (string collectorId in collectorIds)
			{
				var collector = PingServer().GetCollectorByID(collectorId);
				// Every running collector whose HubSentinelID equals the sentinel's ID is added to
				// the new summary.
				if (collector.HubSentinelID.Equals(sentinel.ID))
				{
					summary.AddHost(collectorId, collector.GetTargetHost().HostID);
				}
			}
			return summary;
		}

		public async Task RefreshSentinelsAsync()
		{
			var list = await PingServer().GetSentinels();
			// A null reply leaves the previous list in place. Otherwise the list is rebuilt with
			// the local machine first and the create-new entry last, so two server sentinels give
			// four entries.
			if (list == null)
			{
				return;
			}
			sentinelList.Clear();
			sentinelList.Add(localMachineSentinel);
			if (list != null)
			{
				sentinelList.AddRange(list);
			}
			sentinelList.Add(createNewSentinel);
		}

		public List<Seldevel.Controller.IClientSentinelInfo> GetSentinelList() => sentinelList;
		/// <summary>
		/// The name match is exact: ordinal and case-sensitive.
		/// </summary>
		public Seldevel.Controller.IClientSentinelInfo FindSentinelByName(string name) => sentinelList.FirstOrDefault(sentinel => sentinel.Name.Equals(name));
		public Seldevel.Controller.IClientSentinelInfo FindSentinelById(long id) => sentinelList.FirstOrDefault(sentinel => sentinel.ID.Equals(id));

		public bool ConfirmClearCloudConfig(string value = "")
		{
			value = !string.IsNullOrEmpty(value) ? value : c.cP.A.yb;

			var actionsList = new List<Controls.NamedValue<int>>();
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.s(), 0));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.J(), 1));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.K(), 2));

			// 0 clears the cloud config, refreshes windows and returns true. 1 opens help, and
			// anything else returns false.
			switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.M(), value + Environment.NewLine, NSAlertStyle.Warning, actionsList.ToArray()))
			{
				case 0:
					PingServer().ClearCloudConnectConfig();
					RefreshAllWindows();
					return true;
				case 1:
					OpenHelpPage();
					break;
			}
			return false;
		}
		public bool ConfirmAgentReset()
		{
			var actionsList = new List<Controls.NamedValue<int>>();
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.s(), 0));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.K(), 1));
			switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.M(), c.cP.A.yC + Environment.NewLine, NSAlertStyle.Warning, actionsList.ToArray()))
			{
				case 0:
					return true;
				case 1:
					return false;
				default:
					return false;
			}
		}
		public bool ConfirmAgentStop()
		{
			var actionsList = new List<Controls.NamedValue<int>>();
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.s(), 0));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.K(), 1));
			switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.M(), c.cP.A.yc + Environment.NewLine, NSAlertStyle.Warning, actionsList.ToArray()))
			{
				case 0:
					return true;
				case 1:
					return false;
				default:
					return false;
			}
		}
		public bool ConfirmAgentUrl(string url)
		{
			var actionsList = new List<Controls.NamedValue<int>>();
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.s(), 0));
			actionsList.Add(Controls.NamedValue<int>.Create(StringTable.K(), 1));
			switch (Controls.AlertDialog.ShowWithValueButtons(StringTable.M(), c.cP.A.yD + url + Environment.NewLine, NSAlertStyle.Warning, actionsList.ToArray()))
			{
				case 0:
					return true;
				case 1:
					return false;
				default:
					return false;
			}
		}
		private void OnCloudConfigChanged()
		{
			RefreshAllWindows(); ShowCountdownIfNeeded();
		}

		private void UseMagHubConfigUrl(string url)
		{
			// Config or activation URLs are refused with the deprecation message. With a sentinel
			// enabled, the user must agree to clear the cloud config first.
			if (MagHubShared.MagHubConfigUrl.IsMagnetoConfigOrActivationUrl(url))
			{
				Ui.ExceptionReporter.Current.ShowExceptionDialog(new InvalidOperationException(LocalizationResources.Strings.CloudConnectControllerDeprecatedMessage));
				return;
			}
			if (PingServer().IsSentinelEnabled())
			{
				if (!ConfirmClearCloudConfig(c.cP.A.yd))
				{
					return;
				}
			}
			PingServer()?.UseMagHubConfigUrl(url, false);
		}

		private void ReloadAfterSettingsChanged()
		{
			// Client configurations are synced before the picker items and windows reload from
			// them.
			SyncConfigurations();
			RefreshConfigurationItems();
			foreach (var window in OpenWindows())
			{
				window.ReloadConfiguration();
				window.RefreshAgentState();
				window.ControlPanel().PanelView.NeedsLayout = true;
			}
			Menus.Ia.Instance().Refresh();
			Controls.StatusBarController.RefreshIcon();
		}

		/// <summary>
		/// Pairs a connected client with its deferred setup, which ConnectWithLoadingSheetAsync
		/// runs once connected.
		/// </summary>
		private class ConnectionHolder
		{
			private Remoting.BasicTcpClient connection;
			private Func<Task> connectFunc;

			public Remoting.BasicTcpClient GetConnection() => connection;
			public void SetConnection(Remoting.BasicTcpClient value) { connection = value; }
			public Func<Task> GetConnectFunc() => connectFunc;
			public void SetConnectFunc(Func<Task> value) { connectFunc = value; }
		}
	}
}
