namespace App.Platform
{
    // The text 009 reads from its string table; each member returns its literal, chosen from how its callers use it.
    public static class StringTable
    {
        // Used by several callers
        public static string GetString379() => "ServiceHelper.sh";
        public static string GetString405() => "editor";
        public static string GetString406() => "meta";
        public static string GetString407() => "client";
        public static string GetString433() => "/bin/sh";
        public static string GetString434() => "-c";
        public static string GetString435() => "sleep 2; /usr/bin/open \"";
        public static string GetString468() => "Update";
        public static string GetString469() => "Update: ";
        public static string GetString490() => "/usr/bin/unzip";
        public static string GetString491() => "-d";
        public static string GetString561() => ".ppw";
        public static string GetString562() => "png";
        public static string GetString565() => "Helvetica";
        public static string GetString573() => "Export...";
        public static string GetString712() => "OK";
        public static string GetString717() => "state";
        public static string CachedString760() => "Unknown sort column.";
        public static string CachedString838() => "remoting";
        public static string CachedString865() => "isLaunchEnabled";
        public static string BG() => "zip";
        public static string BV() => "/index.html";
        public static string Bw() => "?";
        public static string CB() => "{0}: {1}";
        public static string Ca() => "console";
        public static string DC() => "Delete";
        public static string DQ() => "PingPlotter Service";
        public static string DS() => "server_settings.json";
        public static string DX() => "/bin/mv";
        public static string Dq() => "OK";
        public static string Du() => "CloudConnect";
        public static string Dw() => "-f";
        public static string EmptyText() => "";
        public static string GetDarkAppearanceName() => "Dark";
        public static string K() => "Cancel";
        public static string M() => "";
        public static string N() => "ProcessId";
        public static string R() => "Tracing network targets";
        public static string aO() => "Yes";
        public static string aQ() => "This Computer";
        public static string aU() => " ms";
        public static string aX() => "insertNewline:";
        public static string aj() => " ";
        public static string av() => "gear";
        public static string az() => "Name";
        public static string bI() => "zip://";
        public static string bJ() => "override";
        public static string bP() => "license2.dat";
        public static string bQ() => "Contents/Resources";
        public static string bR() => ".";
        public static string bk() => "License";
        public static string bo() => "license.dat";
        public static string bp() => "license.bak";
        public static string br() => "true";
        public static string cY() => "\"";
        public static string cf() => ".pp2";
        public static string dC() => "-p";
        public static string db() => "/bin/mkdir";
        public static string dc() => "/bin/chmod";
        public static string m() => "file:";
        public static string s() => "Continue";

        // AlertLog/Views/AgentConfigLoader
        public static string GetString523() => "Could not read the agent configuration.";
        public static string GetString524() => "agent.config";
        public static string GetString525() => "-";

        // AlertLog/Views/AppDelegate.Main
        public static string GetString444() => "layout.json";
        public static string GetString445() => "Windows";
        public static string GetString446() => "TraceWindows";
        public static string GetString447() => "Data";
        public static string GetString448() => "$type";
        public static string GetString449() => "SummaryWindow";
        public static string GetString450() => "TraceWindow";
        public static string GetString451() => "Unknown window type in the saved layout: ";
        public static string CachedString886 => "There is no running summary to export.";
        public static string CachedString887 => "PingPlotter Workspace";
        public static string CachedString888 => "Export Workspace";
        public static string CachedString889 => "ppw";
        public static string CachedString890 => "Exporting ";
        public static string CachedString891 => "http://help.example/kb/workspaces";
        public static string CachedString892 => "zip";
        public static string CachedString893 => "Open Workspace";
        public static string CachedString894 => "Open Workspace";
        public static string CachedString895 => "Start tracing the targets in this workspace now?";
        public static string CachedString896 => "Opening ";
        public static string CachedString897 => "The workspace was not opened.";
        public static string CachedString898 => "Opening the workspace was cancelled before all targets were loaded.";
        public static string GetCancelLabel() => "Cancel";
        public static string GetLearnMoreLabel() => "Learn More";
        public static string GetOptionNoLabel() => "No";
        public static string GetOptionYesLabel() => "Yes";

        // AlertLog/Views/ColumnGridView
        public static string GetString584() => "IP";
        public static string GetString585() => "Hop";
        public static string GetString586() => "Count";

        // AlertLog/Views/CommentMarkerView
        public static string CachedString938() => "Comment";

        // AlertLog/Views/LatencyGraphView
        public static string GetString580() => "Ag";
        public static string GetString581() => "9999 ms";
        public static string GetString582() => "0";
        public static string GetString583() => "close";

        // AlertLog/Views/PPMacAlertsController
        public static string GetString455() => "Alert Log";
        public static string GetString456() => "Time";
        public static string CachedString899() => "Target";
        public static string CachedString900() => "State";
        public static string GetDescriptionColumnTitle() => "Description";
        public static string GetRefreshMenuLabel() => "Refresh";
        public static string GetSpace() => " ";

        // AlertLog/Views/PPToolbarView
        public static string GetString457() => "Enter a target name or IP address";
        public static string GetButtonImageName() => "close-button";
        public static string GetButtonImageNameDark() => "close-button-dark";

        // AlertLog/Views/RenewBannerView
        public static string GetString470() => "http://help.example/account/renew";

        // AlertLog/Views/SelectOptionTableView
        public static string GetString452() => "Option";
        public static string GetString453() => "Value";

        // AlertLog/Views/SentinelComboBox
        public static string GetString454() => " (offline)";

        // AlertLog/Views/TimeGraphContextMenu
        public static string GetString569() => "g";
        public static string GetString570() => "Zoom In";
        public static string GetString571() => "Pan";
        public static string GetString572() => "Reset Zoom";

        // AlertLog/Views/UpdateClient
        public static string GetString461() => "Building the diagnostic report.";
        public static string GetString462() => "The database check found problems.";
        public static string GetString463() => "Database folder: \"";
        public static string GetString464() => "Please send this report to support.";
        public static string GetString465() => "PingPlotter diagnostic report";
        public static string GetString466() => "End of database report.";
        public static string GetString467() => "Building the diagnostic report failed: ";
        public static string CachedString916() => "update";
        public static string CachedString917() => "updateUser";
        public static string CachedString918() => "updatePassword";
        public static string CachedString919() => "{0}:{1}";
        public static string CachedString920() => "Basic";
        public static string CachedString921() => "updateEndpoint";
        public static string CachedString922() => "version";
        public static string CachedString923() => "diagnostics";

        // AlertLog/Views/VersionChecker
        public static string GetString458() => "CFBundleIdentifier";
        public static string GetString460() => "com.zennonex.pingplotter.mas";
        public static string CachedString821() => "{\"updateAvailable\":\"No\"}";
        public static string CachedString901() => "updateAvailable";
        public static string CachedString902() => "yes";
        public static string CachedString903() => "headline";
        public static string CachedString904() => "description";
        public static string CachedString905() => "buttonHeadline";
        public static string CachedString907() => "url";
        public static string CachedString910() => "published";
        public static string CachedString911() => "This test build expired on ";
        public static string CachedString912() => ". Please download the current version.";
        public static string CachedString913() => "This test build expires on ";
        public static string CachedString914() => ".";
        public static string CachedString915() => "You are running the current version of PingPlotter.";

        // AlertLog/Views/bootstrap
        public static string GetString507() => "storage";
        public static string GetString508() => "name";
        public static string GetString509() => ".js";
        public static string GetString510() => "script";
        public static string GetString511() => "id";
        public static string GetString512() => "free";
        public static string GetString513() => "packages/";
        public static string GetString514() => "folder";
        public static string GetString515() => "engine";
        public static string GetString516() => "Packages";
        public static string GetString517() => "PingPlotter";
        public static string GetString518() => "launch_executable_alert_enabled";
        public static string GetString519() => "true";
        public static string GetString520() => "644";
        public static string GetString521() => "Authorization failed with status ";
        public static string GetString522() => "Error";
        public static string CachedString927() => "settings";
        public static string CachedString928() => "traits";
        public static string CachedString929() => "parser";
        public static string CachedString930() => "customcolumn";
        public static string CachedString931() => "alertaction";
        public static string CachedString932() => "Alert action: ";
        public static string CachedString933() => "LaunchExecutable";

        // AlertLog/Views/h
        public static string GetString15() => ")";
        public static string GetString57() => " (";
        public static string GetString87() => "Dark";
        public static string GetString472() => "AppleInterfaceStyle";
        public static string GetString473() => "AppleInterfaceThemeChangedNotification";
        public static string GetString474() => "{0}-{1}";
        public static string GetString475() => "PingPlotter-";
        public static string GetString476() => "unknown";
        public static string GetString477() => ".zip";
        public static string GetString478() => "Downloaded version ";
        public static string GetString479() => " to \"";
        public static string GetString480() => "\".";
        public static string GetString481() => "Extracting the update failed.";
        public static string GetString482() => "Extracted version ";
        public static string GetString483() => " to \"";
        public static string GetString484() => "Replacing the application bundle.";
        public static string GetString485() => "Replacing the application bundle failed: ";
        public static string GetString486() => "The update was not installed.";
        public static string GetString487() => "The application bundle was replaced.";
        public static string GetString488() => "Restarting to finish the update.";
        public static string GetString489() => "Installing the update failed: ";
        public static string GetString492() => "PingPlotter.app";
        public static string GetString493() => "/usr/sbin/networksetup";
        public static string GetString494() => "-listallnetworkservices";
        public static string GetString495() => "/usr/sbin/scutil";
        public static string GetString496() => "--nc";
        public static string GetString497() => "show";
        public static string GetString498() => "InterfaceName";
        public static string GetString499() => "-listallhardwareports";
        public static string GetString500() => "Device";
        public static string GetString501() => "/usr/sbin/system_profiler";
        public static string GetString502() => "SPAirPortDataType";
        public static string GetString503() => "-json";
        public static string GetString504() => "spairport_airport_interfaces";
        public static string GetString505() => "_name";
        public static string GetString506() => "spairport_wireless_card_type";

        // AppShell/AppDelegate
        public static string GetString528() => "Could not create the application logger.";
        public static string GetString529() => "The PingPlotter service stopped. PingPlotter will now quit.";
        public static string GetString533() => "Install Service";
        public static string GetString550() => "Connect to PingPlotter Cloud?";
        public static string GetString551() => "This computer has an agent configuration. Connecting will replace the current Cloud settings.";
        public static string GetString552() => "Remoting: ";
        public static string GetString553() => "Quit";
        public static string GetString554() => "Open Anyway";
        public static string GetString555() => "PingPlotter is already running";
        public static string GetString556() => "Another copy of PingPlotter is using the same data folder.";
        public static string GetString557() => "The license is not valid ({0}).{1}{2}";
        public static string GetString558() => "This license is active on too many devices. Manage your devices at {0} or buy more seats at {1}.";
        public static string GetString559() => "This license mode is not supported.";
        public static string GetString560() => ".ppshare";
        public static string GetString563() => "Delete Agent";
        public static string GetString564() => "Delete the agent \"";
        public static string CachedString934() => "IPingServer";
        public static string CachedString935() => "ILicenseService";
        public static string CachedString936() => "IAlertSystem";
        public static string CachedString937() => "IScreenService";
        public static string Da() => "\n";
        public static string J() => "Help";
        public static string L() => "Replace Cloud Settings?";
        public static string O() => "PingPlotter.lock";
        public static string P() => "The window did not close: ";
        public static string Q() => "Images";
        public static string S() => "The session could not be loaded.";
        public static string T() => "CFBundleName";
        public static string j() => "Open Summary";
        public static string k() => "trace";
        public static string l() => "This computer will be connected to PingPlotter Cloud with the agent configuration. The current Cloud settings will be replaced.";
        public static string n() => "FrozenException";
        public static string o() => "http://help.example/30/mac";
        public static string p() => "png";
        public static string q() => "com.zennonex.pingplotter.pp2";
        public static string r() => "PingPlotter Free traces one target at a time.";

        // AppShell/BitArrayJsonConverter
        public static string u() => ",";

        // AppShell/PasteboardHelper
        public static string U() => "public.utf8-plain-text";

        // AppShell/TimestampedLogger
        public static string t() => "HH:mm:ss.fff ";

        // AppUi/AlertSound
        public static string GetString423() => "Could not play the sound file ";
        public static string GetString424() => "Alert sound";

        // AppUi/AlertViewController
        public static string GetString422() => "alerts";

        // AppUi/AuthorizationResult
        public static string GetString427() => "/bin/echo";
        public static string GetString428() => "authorized";

        // AppUi/CheckboxView
        public static string GetString425() => "Remember my choice";

        // AppUi/CommandFieldDelegate
        public static string GetString426() => "insertNewlineIgnoringFieldEditor:";

        // AppUi/DatabaseMigration
        public static string CachedString772() => "This version of PingPlotter uses a new database format. Your existing database will be renamed and kept as a backup. Continue?";

        // AppUi/FA.HH
        public static string Bo() => "WWWWWWWWWWWWWWWWWWWWWWWWWWWWWW";

        // AppUi/FI
        public static string DF() => "discard-dark";
        public static string DG() => "This session is discarded when it is closed.";
        public static string DH() => "keep";
        public static string Df() => "discard";
        public static string Dg() => "keep-dark";
        public static string Dh() => "This session is kept when it is closed.";
        public static string ar() => "Dark";

        // AppUi/FontHelpers
        public static string GetString429() => "NSCTFontWeightTrait";

        // AppUi/HostMenuBase
        public static string GetString727() => "Rename Target";
        public static string CancelButtonTitle() => "Cancel";
        public static string CopyAddressMenuTitle() => "Copy IP Address";
        public static string CopyNameMenuTitle() => "Copy Name";
        public static string CustomValueMenuPrefix() => "Set ";
        public static string EllipsisSuffix() => "...";
        public static string FinalHopKeyword() => "final hop";
        public static string ProModeMenuTitle() => "Trace Mode";
        public static string ResolveDnsMenuTitle() => "Resolve DNS";
        public static string StartTracingHostsTitle() => "Start Tracing Targets";
        public static string StartTracingOneHostTitle() => "Start Tracing Target";
        public static string StopTracingHostsTitle() => "Stop Tracing Targets";
        public static string StopTracingOneHostTitle() => "Stop Tracing Target";
        public static string ToggleTraceMenuTitle() => "Start/Stop Tracing";

        // AppUi/PanelLauncher
        public static string DeleteActionLabel() => "Delete";
        public static string OpenActionLabel() => "Open";
        public static string OpenTracesActionLabel() => "View Traces";
        public static string RefreshActionLabel() => "Refresh";
        public static string SessionManagerTitle() => "Sessions";

        // AppUi/SelectorCommandDelegate
        public static string GetString430() => "insertNewlineIgnoringFieldEditor:";

        // AppUi/ServerHost
        public static string GetString386() => "ReadOnlyPacketGen";
        public static string GetString388() => "LogToFile";
        public static string GetString389() => "PlaySound";
        public static string GetString390() => "WebRestCall";
        public static string GetString391() => "ModifySummary";
        public static string GetString392() => "SendEmail";
        public static string GetString393() => "SaveImage";
        public static string GetString394() => "RouteAdjustment";
        public static string GetString395() => "AddComment";
        public static string GetString396() => "SavePP2";
        public static string GetString397() => "LatencyOverTime";
        public static string GetString398() => "LatencySampleCount";
        public static string GetString399() => "RouteHasIP";
        public static string GetString400() => "RouteChanged";
        public static string GetString401() => "Timer";
        public static string GetString402() => "MOS";
        public static string GetString403() => "Alerts/";
        public static string GetString404() => "/manifest.json";
        public static string GetString408() => "Could not register the alert package ";
        public static string GetString409() => ": ";
        public static string GetString410() => "/";
        public static string GetString411() => "/Applications/PingPlotter.app/Contents/MacOS/ErrorReporter";
        public static string CachedString822() => "alert-";
        public static string CachedString823() => ".log";
        public static string GetDefaultTraits() => "{}";

        // AppUi/ServiceHost
        public static string GetString415() => "The service host is already running.";
        public static string GetString416() => "License {0} is in mode {1}";
        public static string GetString417() => "The license mode changed; restarting the service.";
        public static string GetString418() => "Could not create the service logger.";
        public static string GetString419() => ": ";
        public static string GetString420() => "Remoting exception";
        public static string GetString421() => "Exception in a remoting call.";
        public static string CachedString835() => "PingPlotterService";
        public static string CachedString836() => "Log folder: ";
        public static string CachedString837() => "Data folder: ";
        public static string CachedString839() => "Starting the ping server.";
        public static string CachedString840() => "Services: ";
        public static string CachedString841() => "Listening on port {0}.";
        public static string CachedString842() => "The service is running.";
        public static string CachedString843() => "Settings folder: ";
        public static string CachedString844() => "Message: ";
        public static string CachedString845() => "Disconnected while calling {0} ({1}).";
        public static string CachedString846() => "Client {0} connected from {1}.";
        public static string CachedString847() => "Client {0} at {1} disconnected.";
        public static string ab() => ", ";

        // AppUi/ServiceInstaller
        public static string GetString375() => "unload";
        public static string GetString376() => "load";
        public static string GetString377() => "-w";
        public static string GetString378() => "Could not load the PingPlotter service.";
        public static string CachedString777() => "/Applications/{0}.app";
        public static string CachedString778() => "CFBundleName";
        public static string CachedString779() => "The PingPlotter service was not changed because the request was cancelled.";
        public static string CachedString780() => "Could not get permission to install the PingPlotter service.";
        public static string CachedString781() => "Authorization failed with status ";
        public static string CachedString782() => "The running PingPlotter service could not be stopped, so the service was not installed.";
        public static string CachedString783() => "Could not stop the running PingPlotter service.";
        public static string CachedString784() => "Stopping the PingPlotter service failed.";
        public static string CachedString785() => "To run as a service, PingPlotter must be moved from ";
        public static string CachedString786() => " to ";
        public static string CachedString787() => ". Move it now?";
        public static string CachedString788() => "Move to Applications";
        public static string CachedString789() => "PingPlotter was not moved to ";
        public static string CachedString790() => ", so the service was not installed.";
        public static string CachedString791() => "Moving PingPlotter to the Applications folder returned an unexpected result.";
        public static string CachedString792() => "Could not move PingPlotter to the Applications folder.";
        public static string CachedString793() => "Moving the application bundle failed.";
        public static string CachedString794() => "Could not prepare the PingPlotter data folder.";
        public static string CachedString795() => "Preparing the shared data folder failed.";
        public static string CachedString796() => "Could not copy the license files to the shared data folder.";
        public static string CachedString797() => "Copying the license files failed.";
        public static string CachedString798() => "Could not install the PingPlotter service.";
        public static string CachedString799() => "Installing the service definition failed.";
        public static string CachedString800() => "The PingPlotter service could not be started.";
        public static string CachedString801() => "Could not start the PingPlotter service.";
        public static string CachedString802() => "Starting the service failed.";
        public static string CachedString803() => "Waiting for the PingPlotter service to start...";
        public static string CachedString804() => "The PingPlotter service did not start in time.";
        public static string CachedString805() => "Timed out waiting for the PingPlotter service.";
        public static string CachedString806() => "Waiting for the PingPlotter service was cancelled.";
        public static string CachedString807() => "Could not connect to the PingPlotter service.";
        public static string CachedString808() => "Connecting to the PingPlotter service failed.";
        public static string CachedString809() => "The PingPlotter service was not uninstalled because the request was cancelled.";
        public static string CachedString810() => "Could not get permission to uninstall the PingPlotter service.";
        public static string CachedString811() => "Authorization failed: ";
        public static string CachedString812() => "The PingPlotter service was not fully removed because the request was cancelled.";
        public static string CachedString813() => "Could not remove the PingPlotter service definition.";
        public static string CachedString814() => "remove";
        public static string CachedString815() => "Could not remove the PingPlotter service.";
        public static string CachedString816() => "The PingPlotter service was not restarted because the request was cancelled.";
        public static string CachedString817() => "Could not get permission to restart the PingPlotter service.";
        public static string CachedString818() => "Authorization failed: ";
        public static string CachedString819() => "The PingPlotter service could not be restarted.";
        public static string CachedString820() => "Restarting the service failed.";
        public static string DP() => "/Contents/Resources/com.zennonex.pingplotter.mac_service.plist";
        public static string DR() => "Send Support Ticket";
        public static string DT() => "ping-plotter.db-shm";
        public static string DU() => "layout.json";
        public static string DV() => "agent.config";
        public static string DW() => "/bin/cp";
        public static string DY() => "Could not move ";
        public static string DZ() => "-R";
        public static string Dp() => "/Library/LaunchDaemons/com.zennonex.pingplotter.mac_service.plist";
        public static string Dr() => "ping-plotter.db";
        public static string Ds() => "client_settings.json";
        public static string Dt() => "ping-plotter.db-wal";
        public static string Dv() => "alerts.json";
        public static string Dx() => "The PingPlotter data was not moved because the request was cancelled.";
        public static string Dy() => " to ";
        public static string Dz() => "Sessions";
        public static string dA() => "/bin/launchctl";
        public static string dB() => "com.zennonex.pingplotter.mac_service";
        public static string dD() => "777";
        public static string dE() => "/usr/sbin/chown";
        public static string dF() => "644";
        public static string da() => "list";
        public static string dd() => "/bin/rm";
        public static string de() => "root:wheel";

        // AppUi/SessionManagerController
        public static string CachedString752() => "Target IP";
        public static string CachedString753() => "Target Name";
        public static string CachedString754() => "Session Start";
        public static string CachedString755() => "Session End";
        public static string CachedString756() => "Pings";
        public static string CachedString757() => "Tag";
        public static string CachedString758() => "Samples";
        public static string CachedString759() => "Client";
        public static string CachedString761() => "~";
        public static string CachedString762() => "Counting...";
        public static string CachedString763() => "Unknown agent";
        public static string CachedString764() => "Unknown";
        public static string CachedString765() => "Dynamic DNS";
        public static string CachedString766() => "Loading sessions...";
        public static string DD() => "Mark";
        public static string DE() => "The session \"{0}\" is still open.";
        public static string Db() => "Open";
        public static string Dc() => "View Traces";
        public static string Dd() => "Unmark";
        public static string De() => "Close the session's window before deleting it.";
        public static string cS() => "n/a";

        // AppUi/ThreadScheduler
        public static string GetString436() => "Setting the thread policy failed with error {0}: {1}";

        // AppUi/UniversalMenuMaster
        public static string GetString305() => "All Targets";

        // Controls/AlertDialog
        public static string NoButton() => "No";
        public static string YesButton() => "Yes";

        // Controls/GridRowView
        public static string BA() => "Count";
        public static string BB() => "Avg";
        public static string BC() => "Max";
        public static string BD() => "PL%";
        public static string BE() => "MOS";
        public static string Ba() => "IP";
        public static string Bb() => "Min";
        public static string Bc() => "Cur";
        public static string Bd() => "Jitter";
        public static string aZ() => "Hop";
        public static string ap() => "Agent";

        // Controls/LabeledFieldController
        public static string DefaultRepeatedString() => "*";

        // Controls/LatencyLegendController
        public static string LegendCriticalSuffix() => "+ ms";
        public static string LegendGoodPrefix() => "0 - ";
        public static string LegendRangeSeparator() => " - ";
        public static string LegendUnitSuffix() => " ms";

        // Controls/ScriptWebWindow
        public static string CloseCommandHost() => "close";
        public static string CommandUrlScheme() => "pingplotter";
        public static string DebugInfoCommandHost() => "debuginfo";
        public static string DebugInfoHeader() => "Hardware ID: ";
        public static string DebugInfoTitle() => "Debug Information";
        public static string ExternalUrlScheme1() => "http";
        public static string ExternalUrlScheme2() => "https";
        public static string ExternalUrlScheme3() => "mailto";
        public static string InvokeForResultSelectorName() => "invokeForResult:";
        public static string InvokeForResultWithArgsSelectorName() => "invokeForResult:withArgs:";
        public static string InvokeSelectorName() => "invoke:";
        public static string InvokeWithArgsSelectorName() => "invoke:withArgs:";
        public static string LocalUrlScheme() => "file";
        public static string PlaceholderPrefix() => "{{";
        public static string PlaceholderSuffix() => "}}";
        public static string ScriptObjectName() => "app";
        public static string UndefinedValueDescription() => "undefined";

        // Controls/ScrollableTable
        public static string CursorImageName() => "column-resize";

        // Controls/SegmentedMenuController
        public static string EllipsisButtonDarkImageName() => "ellipsis-dark";
        public static string EllipsisButtonImageName() => "ellipsis";
        public static string PlayButtonDarkImageName() => "play-dark";
        public static string PlayButtonImageName() => "play";
        public static string PlayButtonSelector() => "segmentAction:";

        // Controls/SystemInfoReport
        public static string GetString566() => " | ";
        public static string GetString567() => "x";
        public static string GetString568() => "{0} ({1} total, {2} free)";
        public static string ArchitectureKey() => "hw.machine";
        public static string BoardIdKey() => "hw.target";
        public static string BootTimeKey() => "kern.boottime";
        public static string CpuBrandKey() => "machdep.cpu.vendor";
        public static string CpuBrandLabel() => "CPU Vendor";
        public static string CpuInfoFirstNumberKey() => "hw.physicalcpu";
        public static string CpuInfoFormat() => "{0} ({1} cores, {2} threads)";
        public static string CpuInfoSecondNumberKey() => "hw.logicalcpu";
        public static string CpuInfoTextKey() => "machdep.cpu.brand_string";
        public static string CpuModelKey() => "hw.model";
        public static string ErrorPrefix() => "Error: ";
        public static string FreeMemoryKey() => "hw.usermem";
        public static string HardwareModelKey() => "hw.model";
        public static string HardwareModelLabel() => "Hardware Model";
        public static string HardwareUuidLabel() => "Hardware UUID";
        public static string ItemSeparator() => "; ";
        public static string KernelReleaseKey() => "kern.osrelease";
        public static string ListSeparator() => ", ";
        public static string NotAvailable() => "n/a";
        public static string PageCountKey() => "vm.page_free_count";
        public static string PageSizeKey() => "hw.pagesize";
        public static string PercentSuffix() => "%";
        public static string PhysicalMemoryKey() => "hw.memsize";
        public static string PlatformExpertServiceName() => "IOPlatformExpertDevice";
        public static string PlatformUuidKey() => "IOPlatformUUID";
        public static string SerialNumberKey() => "IOPlatformSerialNumber";
        public static string SerialNumberLabel() => "Serial Number";
        public static string StopwatchFormat() => "High resolution: {0}, frequency: {1}";
        public static string TimeZoneFormat() => "UTC offset {0} minutes ({1})";
        public static string UserNameClose() => ")";
        public static string UserNameOpen() => " (";
        public static string ValueSeparator() => " ";

        // Controls/TabBar
        public static string ButtonColumnId() => "button";
        public static string LabelColumnId() => "label";
        public static string NewRowLabel() => "New";

        // Menus/AppMenu
        public static string GetString587() => "About PingPlotter";

        // Menus/BundleFileProvider
        public static string GetString707() => "Bundle file not found: ";
        public static string GetString708() => "Bundle file not found: ";

        // Menus/GridCellView
        public static string LockImageName() => "lock";

        // Menus/Interface.generated
        public static string CachedString981() => "modal";

        // Menus/JitterGraphView
        public static string CachedString878() => "Jitter";

        // Menus/RyHhuBj1dD
        public static string GetString675() => "revalidate";
        public static string GetString679() => "about";
        public static string GetString680() => "copyright";
        public static string GetString681() => "\n";
        public static string GetString682() => "simple";
        public static string CachedString953() => "trial";
        public static string CachedString954() => "trial-agent";
        public static string CachedString955() => "license-server";
        public static string CachedString956() => "license-key";
        public static string CachedString957() => "info";
        public static string CachedString958() => "license-entry";
        public static string CachedString959() => "ok";
        public static string CachedString962() => "notice";
        public static string CachedString998() => "license-button";
        public static string GetDebugInfoTitle() => "Debug Information";
        public static string GetDefaultButtonText() => "OK";
        public static string GetDialogStyles() => "/index.html";
        public static string GetHardwareIdLabel() => "Hardware ID: ";

        // Menus/ScreenResourceLoader
        public static string GetString706() => "Resource not found: ";

        // Menus/ScreenView
        public static string CachedString831() => "isServiceMode";
        public static string CachedString848() => "alertTargets";
        public static string CachedString849() => "alertTarget";
        public static string CachedString850() => "Page not found: ";
        public static string CachedString851() => "workingData";
        public static string CachedString852() => "openPage";
        public static string CachedString853() => "navigateTo";
        public static string CachedString854() => "runAction";
        public static string CachedString855() => "screen";
        public static string CachedString856() => "showAlert";
        public static string CachedString857() => "sendQuickEmail";
        public static string CachedString858() => "cleanup";
        public static string CachedString859() => "reload";
        public static string CachedString860() => "promptSavePath";
        public static string CachedString861() => "chooseFiles";
        public static string CachedString862() => "resolveFileName";
        public static string CachedString863() => "revealInFinder";
        public static string CachedString864() => "showInFolder";
        public static string CachedString866() => "setLaunchEnabled";
        public static string CachedString867() => "ensureDirectory";
        public static string CachedString868() => "var ";
        public static string CachedString869() => " = {};";
        public static string CachedString870() => "PingPlotter";
        public static string CachedString871() => "action_";
        public static string CachedString872() => "command";
        public static string CachedString873() => "getEmailSettings";
        public static string CachedString874() => "actionName";
        public static string CachedString875() => "alertActionCommand";
        public static string CachedString876() => "result";
        public static string CachedString877() => "css/screen.css";
        public static string CachedString982() => "The screen action failed: ";
        public static string CachedString983() => "wav";
        public static string CachedString984() => "aiff";
        public static string CachedString985() => "mp3";
        public static string CachedString986() => "m4a";
        public static string CachedString987() => "Choose a Sound";
        public static string CachedString988() => "Save As";
        public static string CachedString989() => "Choose a File";
        public static string CachedString990() => "sendTestEmail";
        public static string CachedString991() => "body";
        public static string CachedString992() => "hostId";
        public static string CachedString993() => "sessionId";
        public static string CachedString994() => "validate";
        public static string AlertSuffix() => "_alert";
        public static string ColonSeparator() => ": ";
        public static string EditableSettingsKey() => "settings";
        public static string PickDirectoryKey() => "pickDirectory";
        public static string SelectFolderTitle() => "Select Folder";
        public static string TeardownKey() => "teardown";
        public static string TraitTreeKey() => "traits";

        // Menus/TraceMenuController
        public static string GetString298() => "Start Tracing";
        public static string GetString635() => "Stop Tracing";
        public static string GetString728() => "Target";
        public static string GetString729() => "Copy Address";
        public static string GetString730() => "Copy Name";
        public static string GetString731() => "Rename...";
        public static string GetString732() => "Resolve DNS";
        public static string GetString733() => "Target: ";
        public static string GetString734() => "Trace ";
        public static string GetString735() => " Now";
        public static string GetString736() => "Trace Final Hop Only";
        public static string GetString737() => "Trace Full Route";
        public static string GetString738() => "{0} Targets";
        public static string GetString739() => "{0} Targets Selected";
        public static string GetString740() => "Start/Stop Tracing";
        public static string GetString741() => "Trace {0} Targets Now";
        public static string GetString742() => "Rename...";
        public static string GetString743() => "Rename ";
        public static string GetString744() => "Trace Final Hop Only ({0})";
        public static string GetString745() => "Trace Full Route ({0})";
        public static string GetString746() => "Rename {0} Targets...";
        public static string GetString747() => "Resume ";
        public static string GetString748() => "Resume {0} Targets";
        public static string CachedString749() => "Copy Name of ";
        public static string CachedString750() => "Copy Names of {0} Targets";

        // Menus/TraceWindowController
        public static string GetString722() => "Unknown target: ";
        public static string GetString724() => "PingPlotter";
        public static string GetString725() => "The trace window is no longer available.";
        public static string CachedString963() => "The agent ";
        public static string CachedString964() => " is offline.";

        // Menus/TracedTableWindow.SessionIO
        public static string CachedString948() => "pp2";
        public static string CachedString965() => "Save the changes to ";
        public static string CachedString966() => "Don't Save";
        public static string CachedString967() => "Save";
        public static string CachedString968() => "Could not open this ";
        public static string CachedString969() => " file. It may be damaged or from a newer version of PingPlotter.";
        public static string CachedString970() => "trace.pp2";
        public static string CachedString971() => "trace.png";
        public static string CachedString972() => "tell application \"Mail\"\n\tset newMessage to make new outgoing message with properties {{subject:\"{0}\", visible:true}}\n\ttell newMessage\n\t\tmake new attachment with properties {{file name:POSIX file \"{1}\"}} at after the last paragraph\n\t\tmake new attachment with properties {{file name:POSIX file \"{2}\"}} at after the last paragraph\n\tend tell\n\tactivate\nend tell";
        public static string CachedString973() => "Saving...";
        public static string CachedString974() => "txt";

        // PingPlotter/Mac/AuthExecute
        public static string GetString380() => "Running the command \"{1}\" with elevated privileges failed with status {0}.";
        public static string GetString381() => "The command \"{1}\" returned the error code {0}.";
        public static string Space() => " ";

        // PingPlotter/Mac/ControlPanelController
        public static string GetCaptionText() => "Select an agent";
        public static string GetClientDefaultText() => "This Computer";
        public static string GetClientLabel() => "Agent:";
        public static string GetClientPlaceholder() => "Select an agent";
        public static string GetStartImageName() => "play";
        public static string GetStartImageNameDark() => "play-dark";
        public static string GetStopImageName() => "stop";
        public static string GetStopImageNameDark() => "stop-dark";

        // PingPlotter/Mac/DeleteHoverButton
        public static string CachedString768() => "x";

        // PingPlotter/Mac/DescEditDeleteMenuView
        public static string CachedString767() => "Description";

        // PingPlotter/Mac/DeviceDiscoveryView
        public static string CachedString879() => "There are no devices to export.";
        public static string CachedString880() => "Export Local Devices";
        public static string CachedString881() => "Local Devices";
        public static string CachedString882() => "csv";
        public static string CachedString883() => "IP,MAC Address,MAC Vendor,Hostname,Ping,Protocols,Description";
        public static string CachedString884() => "Export complete";
        public static string CachedString885() => "The device list was saved.";
        public static string GetDeviceFieldSeparator() => ",";

        // PingPlotter/Mac/DeviceDiscoveryWindow
        public static string GetString437() => "Local Devices";

        // PingPlotter/Mac/EditHoverButton
        public static string CachedString769() => "...";
        public static string CachedString770() => "Edit";

        // PingPlotter/Mac/Models/AppCrashedException
        public static string GetString471() => "PingPlotter stopped unexpectedly.";

        // PingPlotter/Mac/NewVersionModalController
        public static string GetString692() => "Remind Me Next Time";
        public static string GetString693() => "Don't Remind Me About This Version";
        public static string GetString694() => "Remind Me in 1 Day";
        public static string GetString695() => "Remind Me in 3 Days";
        public static string GetString696() => "Remind Me in 1 Week";
        public static string GetString697() => "Remind Me in 2 Weeks";
        public static string GetString698() => "Remind Me in 30 Days";
        public static string GetString699() => "Never Remind Me";
        public static string GetString700() => "Download";
        public static string GetString701() => "download";
        public static string GetString702() => "The downloaded update could not be extracted.";
        public static string GetString703() => "*.app";
        public static string GetString704() => "--targetdir \"";
        public static string GetString705() => "\" --args ";
        public static string CachedString960() => "Downloading the update...";
        public static string CachedString961() => "The download failed with status {0}.";
        public static string AlwaysRemindText() => "Remind Me Later";
        public static string ArgumentSeparator() => " ";
        public static string BackgroundColorAttribute() => "newversion";
        public static string MessageKey() => "message";
        public static string PayloadScriptSuffix() => "\"";
        public static string TextColorAttribute() => "/index.html";

        // PingPlotter/Mac/PlatformSettings.Mac
        public static string V() => "PlatformSettings";
        public static string W() => "127.0.0.2";
        public static string X() => "127.0.0.4";
        public static string Y() => "127.0.0.6";
        public static string v() => "localhost";
        public static string w() => "127.0.0.3";
        public static string x() => "127.0.0.5";
        public static string y() => "::1";

        // PingPlotter/Mac/SettingsOutlineDataSource
        public static string cd() => "";

        // PingPlotter/Mac/SettingsOutlineView
        public static string cB() => "Default";
        public static string cC() => "Packet Type";
        public static string cD() => "name";
        public static string ca() => "Settings";
        public static string cb() => "Configurations";
        public static string cc() => "New Configuration";

        // PingPlotter/Mac/SettingsWindowController
        public static string GetString709() => "Feedback";
        public static string GetString710() => "ID";
        public static string ChooseName() => "Choose";
        public static string CloudConnectName() => "PingPlotter Cloud";
        public static string ConfigIDParameter() => "configID";
        public static string ConfigClone() => "Duplicate Configuration";
        public static string ConfigMoveDownName() => "Move Down";
        public static string ConfigRemove() => "Remove Configuration";
        public static string DefaultPingConfigName() => "Default Configuration";
        public static string EditPingConfigName() => "Edit Configuration";
        public static string GetProName() => "Get Pro";
        public static string LicenseKeyName() => "License Key";
        public static string LicensingName() => "License";
        public static string MasterCssName() => "css/master.css";
        public static string MenuAddConfigName() => "New Configuration";
        public static string MoveConfigNameUp() => "Move Up";
        public static string PacketTypeName() => "Packet Type";
        public static string PingConfigName() => "Name";
        public static string PingConfigsName() => "ServerSettings.Configurations";
        public static string PingTypesName() => "Ping Types";
        public static string PluginsName() => "ClientSettings.Configurations";
        public static string SettingsHtml() => "Settings";
        public static string TemplateCloudConnectName() => "cloud.html";
        public static string TemplateGetProName() => "getpro.html";
        public static string TemplateLicenseKeyName() => "licensekey.html";
        public static string TemplateLicenseName() => "license.html";
        public static string TemplateNamedPingConfigName() => "namedconfig.html";
        public static string TemplatePacketTypeName() => "packettype.html";
        public static string TemplatePingConfigName() => "config.html";
        public static string TemplatePingTypesName() => "pingtypes.html";

        // PingPlotter/Mac/TimeGraphController
        public static string GetString574() => "Time:";
        public static string GetString575() => "Comment:";
        public static string GetString576() => "Add Comment";
        public static string GetString577() => "Enter a valid time.";
        public static string GetString578() => "Enter a comment.";
        public static string GetCancelText() => "Cancel";
        public static string GetCommentHandlerMissingText() => "No comment handler is set.";
        public static string GetNagEventName() => "TimeGraphHistoryNag";
        public static string GetOkText() => "OK";

        // PingPlotter/Mac/TimeGraphFocusView
        public static string GetString579() => "#0000FF";

        // PingPlotter/Mac/TraceGridTableView
        public static string Agent() => "Agent";
        public static string HostNameNotFoundList() => "Host not found in the list: ";
        public static string ResetColumnLayout() => "Reset Columns";

        // Ui/AppDelegate
        public static string GetString678() => "Preferences";
        public static string bN() => "CFBundleVersion";
        public static string bO() => "PingPlotter";
        public static string bS() => "preferences.dat";
        public static string bm() => "CFBundleShortVersionString";
        public static string bn() => "BuildDate";
        public static string bq() => "/Users/Shared";
        public static string bs() => "Username";

        // Ui/ContextHelp
        public static string GetString683() => "NSHelpContentView";

        // Ui/DragAndDropAlert
        public static string GetString588() => "u";
        public static string GetString589() => "dd/MM/yyyy HH:mm:ss";
        public static string GetDefaultString() => "G";

        // Ui/ExceptionDialog
        public static string BT() => "Name";
        public static string BU() => "Email";
        public static string Bs() => "Support Request";
        public static string Bt() => "System Details";
        public static string Bu() => "Your name";

        // Ui/ExceptionReporter
        public static string GetString684() => "An exception was wrapped for reporting.";
        public static string GetString685() => "Managed exception marshaled to Objective-C.";
        public static string GetString686() => "Exception: ";
        public static string GetString687() => "Exception mode: ";
        public static string GetString688() => "Exception mode set to: ";
        public static string GetString689() => "Objective-C exception marshaled to managed code.";
        public static string GetString690() => "--handlefrozenmap";
        public static string GetString691() => "Could not save the crash report: ";
        public static string CC() => "Exception";
        public static string CD() => "Could not report the exception: ";
        public static string CE() => "Crashes";
        public static string Cb() => "Unhandled exception";
        public static string Cc() => "Exception stack traces: ";
        public static string Cd() => "The service reported an error.";
        public static string bY() => "The exception reporter is not initialized.";
        public static string by() => "The exception reporter worker is already running.";

        // Ui/HtmlPanelView
        public static string bL() => "notifications-free";
        public static string bM() => "zip://alert-";
        public static string bl() => "notifications";

        // Ui/HtmlScrollView
        public static string GetString711() => "Agent Link";
        public static string GetString713() => "A control that is not on the page was closed.";
        public static string GetString714() => "title";
        public static string GetString715() => "value";
        public static string GetString716() => "checked";
        public static string ExternalLinkPrefix() => "http";
        public static string PasswordInputType() => "password";
        public static string PromptCopyLabel() => "Copy";
        public static string ValueAttributeName() => "value";

        // Ui/HtmlWindowHost
        public static string BI() => "pingplotter";
        public static string BZ() => "PingPlotterMac";
        public static string Bz() => "license";
        public static string bA() => "links";
        public static string bB() => "subscription";
        public static string bC() => "magnetoSentinelPage";
        public static string bD() => "networkSentinelType";
        public static string bE() => "magneto";
        public static string bK() => "css/default.css";
        public static string ba() => "licenseType";
        public static string bb() => "licenseStatusPage";
        public static string bc() => "networkClientType";
        public static string bd() => "dark";
        public static string be() => "sentinel";
        public static string bi() => "close";
        public static string bj() => "settings";

        // Ui/NoticeSheet
        public static string bx() => "Notice";

        // Ui/ResourceByteLoader
        public static string cE() => "Sounds";

        // Ui/ResourceProvider
        public static string BW() => "PingPlotter was asked to load its pages from ";
        public static string BX() => "Load pages from ";
        public static string BY() => "Resource package not found: ";
        public static string Bv() => "pagesFolder";
        public static string Bx() => "Pages";
        public static string By() => ".zip";
        public static string ao() => "No";

        // Ui/RightAlignedHeaderCell
        public static string cO() => "Graph";

        // Ui/SupportTicketSender
        public static string GetString590() => "Feedback";
        public static string GetString591() => "Feedback: ";
        public static string GetString592() => "Copy Report";
        public static string GetString593() => "Mac: ";
        public static string GetString594() => "Local";
        public static string GetString595() => "Roaming";
        public static string GetString596() => "Custom";
        public static string GetString597() => "Custom data folder: ";
        public static string GetString598() => "Custom data folder error: ";
        public static string GetString599() => "Service installed: {0}, service data: {1}";
        public static string GetString600() => "Version: ";
        public static string GetString601() => " build ";
        public static string GetString602() => "screenshot";
        public static string GetString603() => ".png";
        public static string GetString604() => "exception.zip";
        public static string GetString605() => "Local crash reports: ";
        public static string GetString606() => "Local settings";
        public static string GetString607() => "client_settings.json";
        public static string GetString608() => "Local server settings";
        public static string GetString609() => "Local log";
        public static string GetString610() => "Service crash reports: ";
        public static string GetString611() => "Service settings";
        public static string GetString612() => "Service server settings";
        public static string GetString613() => "Service log";
        public static string GetString614() => "files.zip";
        public static string GetString615() => "master.zip";
        public static string GetString616() => "weblog.txt";
        public static string C() => "App.log";

        // Ui/TraceWindowController
        public static string GetString718() => "Import Trace";
        public static string GetString719() => "Importing replaces the agent's current data for this target. Continue?";
        public static string GetString720() => "Importing...";
        public static string m_AppFullName() => "PingPlotter";
        public static string m_ApplicationAtHosLimit_OneHost() => "PingPlotter is tracing its one allowed target.";
        public static string m_Cancel() => "Cancel";
        public static string m_CloudConnectStatusMessageHelp() => "Learn More";
        public static string m_DateMask() => "d";
        public static string m_DoubleFormat() => "0";
        public static string m_EOMTDateExpired() => "Your maintenance ended on ";
        public static string m_EmptyString() => "";
        public static string m_GracePeriodEndingStatusMessage() => "Your license grace period ends on ";
        public static string m_GracePeriodEndingStatusMessage_2() => ".";
        public static string m_MaintInvalidHelpMessage() => "Details";
        public static string m_MaintenanceStatusMessage() => "Your maintenance has ended; renew to keep receiving updates.";
        public static string m_MaintenanceStatusMessageHelp() => "Renew";
        public static string m_MaintenanceStatusMessageHelp_Expired() => "Renew";
        public static string m_MaintenanceStatusMessage_Expired() => "Your subscription has expired.";
        public static string m_ResetCRACNTAgent() => "Import";
        public static string m_StartupSetupInstructions() => "Set Up";
        public static string m_TrialStatusMessage() => "Your maintenance ends in ";
        public static string m_TrialStatusMessage1() => " days, on ";
        public static string m_TrialStatusMessageHelp() => "Renew";

        // Ui/TraceWindowController2
        public static string GetString726() => "...";
        public static string aY() => "Time graph history is limited in PingPlotter Free.";
        public static string cP() => "Upgrade to trace more than one target at a time.";
        public static string cQ() => "No grid view for ";
        public static string co() => "searchTextChanged:";
        public static string cp() => "No time graph view for ";

        // Ui/ff
        public static string bU() => "text";
        public static string bV() => "Close PingPlotter and stop tracing?";
        public static string bW() => "Close button clicked.";
        public static string bX() => "http://help.example/kb/maintenance";
        public static string bt() => "register";
        public static string bu() => "paste";
        public static string bv() => "Window closed.";
        public static string bw() => "Window close was refused.";
    }
}
