namespace aka
{
    // The text 002 reads from its string table; each member returns its literal, chosen from how its callers use it.
    public static class Messages2
    {
        // Shared separators and formats
        public static string F() => "";
        public static string Empty() => "";
        public static string i() => ",";
        public static string cV() => "|";
        public static string cv() => "; ";
        public static string BE() => ":";
        public static string JV() => ", ";
        public static string G() => "\r\n";
        public static string g() => "\r";
        public static string m() => "\n";
        public static string l() => "\n\n";
        public static string ah() => " - ";
        public static string af() => " ";
        public static string aj() => "0";
        public static string aJ() => "-";
        public static string iF() => "X2";
        public static string Gn() => "X2";
        public static string FK() => "&";

        // Licence record attributes (DeviceDiscovery/LicenseRecord.cs); the server's payload lines are Key=Value
        public static string DR() => "License";
        public static string Dr() => "Signature";
        public static string DS() => "Plan";
        public static string Ds() => "Issued";
        public static string DT() => "Version";
        public static string Dt() => "Edition";
        public static string DU() => "Features";
        public static string Du() => "LastCheck";
        public static string DV() => "NextCheck";
        public static string Dv() => "Message";
        public static string DW() => "Usage";
        public static string Dw() => "Mode";
        public static string DX() => "Seats";
        public static string Dx() => "GraceDays";
        public static string DY() => "1";
        public static string Dy() => "Customer";
        public static string DZ() => "Modules";
        public static string Dz() => "Email";
        public static string dA() => "Tags";
        public static string da() => "DeviceId";
        public static string dB() => "\\n";
        public static string db() => "\\r";
        public static string dC() => "Key";
        public static string dc() => "ActivationUrl";
        public static string dD() => "Expires";
        public static string dd() => "AutoRenew";
        public static string dE() => "PlanName";
        public static string de() => "RevokedOrder";
        public static string dF() => "Perpetual";
        public static string df() => "PeriodEnd";
        public static string dG() => "GraceEnd";
        public static string dg() => "Subscription";
        public static string dH() => "active";
        public static string dh() => "cancelled";
        public static string dI() => "failed";
        public static string di() => "locked";
        public static string dJ() => "activated";
        public static string dj() => "Sandbox";
        public static string dK() => "ClockSkew";
        public static string dk() => "yyyy-MM-dd'T'HH:mm:ss'Z'";

        // Licence token (DeviceDiscovery/LicenseToken.cs): what Encode/ToText write, LoadEncoded/Parse read
        public static string dL() => "{0}:{1}";
        public static string dl() => "HEAD";
        public static string dM() => "BODY";
        public static string dm() => "HEAD\n{0}\nBODY\n{1}";
        public static string dq() => "\\n";
        public static string dO() => "Version=";
        public static string @do() => "Email=";
        public static string dP() => "Status=";
        public static string dn() => "Status";
        public static string dp() => "Product=";
        public static string dN() => "Product";
        public static string dQ() => "Payload=";
        public static string dS() => "Payload";
        public static string dR() => "ProductId=";
        public static string ds() => "ProductId";
        public static string dr() => "Name=";
        public static string dT() => "Name";

        // Licence service (IcmpSockets/LicenseService.cs)
        public static string ik() => "ILicenseService";
        public static string fr() => "register";
        public static string FC() => "key";
        public static string Jg() => "name";
        public static string JH() => "The registration link is not valid.";
        public static string Jh() => "No licence is registered under the key ";
        public static string JI() => "Settings: ";
        public static string mZ() => "LicenseKey";
        public static string mz() => "MachineId";
        public static string KH() => "AppVersion";
        public static string NA() => "OS";
        public static string Na() => "macOS ";
        public static string NB() => "Machine";
        // The licence server the request transport posts to: its stand-in (stubs/LicenseServer) listens on loopback
        public static string LicenseServerUrl() => "http://127.0.0.1:48082/license";

        // Share upload (Annotations/ReportUploader.cs); the share service stand-in listens on loopback
        public static string mk() => "http://127.0.0.1:48081";
        public static string mL() => "ShareServiceUrl";
        public static string mR() => "/api/upload";
        public static string mr() => "path";
        public static string ml() => "PingPlotterShare";
        public static string mM() => "pingplotter-share-digest";
        public static string gN() => "sessionId";
        public static string mm() => "identifier";
        public static string mN() => "hash";
        public static string mn() => "licenseKey";
        public static string mo() => "fileName";
        public static string mO() => "PingPlotter Data";
        public static string mP() => "form-data";
        public static string mp() => "files";
        public static string mQ() => "data.pp2";
        public static string mq() => "image.png";

        // Simulated packet generator (DeviceDiscovery/Simulator.cs)
        public static string IZ() => "SimulatorUrl";
        public static string mv() => "target={0}&hop={1}";

        // Device discovery
        public static string cw() => "Ping {0}: timed out";
        public static string cX() => "Ping {0}: reply from {1} in {2} ms ({3})";
        public static string cW() => "IP: {0}, Protocols: {1}, MAC: {2}, Vendor: {3}, Host: {4}, Latency: {5}, Descriptions: {6}";
        public static string ct() => "0.0.0.0";
        public static string cU() => "255.255.255.255";
        public static string ie() => "Browsing the mDNS domains gave no result.";
        public static string cu() => "No discovery protocol is enabled.";
        public static string CI() => "00:00:00:00:00:00";

        // Cloud engine (AlertClient)
        public static string eH() => "Label";
        public static string CloudConnectEnabledErrorText() => "PingPlotter Cloud is not enabled for this licence.";
        public static string ClusterHasNotBeenSelectedPleaseSelectOneErrorText() => "No cloud cluster has been selected. Please select one.";
        public static string SubSecTraceIntervalsNotSupportedErrorText() => "Trace intervals under one second are not supported for cloud sessions.";
        public static string SessionRequestcreateFailedErrorText() => "The request to create the cloud session timed out.";
        public static string ConfigToSetWasNotFoundErrorText() => "The agent configuration to set was not found.";
        public static string CollectorRemovedByManagementUi() => "Collector of session {0} ({1}) was removed by the management interface. {2}";
        public static string SentinelSupportSource() => "Agent";
        public static string SentinelSupportProblemStatement() => "Support ticket requested through PingPlotter Cloud.";
        public static string SentinelSupportNamePrefix() => "Agent ";
        public static string SentinelSupportEmail() => "agent@localhost";
        public static string ReportQueueThreadName() => "Collection loop";
        public static string ActivationKeyParameter() => "key";
        public static string ActivationKeyMissing() => "The activation link has no key.";
        public static string UserParameter() => "user";
        public static string CollectorNotFoundPrefix() => "Collector ";
        public static string CollectorNotFoundSuffix() => " was not found.";
        public static string SquadChannelPrefix() => "PingPlotterSquad-";
        public static string SessionInUseMessageStart() => "The session \"";
        public static string SessionInUseMessageEnd() => "\" is already open in another PingPlotter.";
        public static string LocalNetworkName() => "LocalNetwork";
        public static string AllDevicesName() => "AllDevices";
        public static string DefaultTraceLabel() => "";

        // Sidekick targets (App/Metrics/SidekickTargetService.cs)
        public static string Cg() => "SidekickDns1";
        public static string CH() => "SidekickDns2";
        public static string Ch() => "SidekickNearest";
        public static string Ht() => "SidekickExcluded";
        public static string HT() => "LocalNetwork";
        public static string HS() => "Sidekick Targets";
        public static string Hs() => "SidekickTargetID";
        public static string Gh() => "-";
        public static string mK() => "No nearby device answered.";
        public static string aO() => "Avg";
        public static string eN() => "Hop";

        // Events: time windows, host lookup, latency tracker, route report
        public static string RelativeTimeLabel => "Relative";
        public static string AbsoluteTimeLabel => "Absolute";
        public static string TimeRangeFormatString => "{0} - {1}";
        public static string HostNotFoundGenericNoIPMessage => "No IP address was found for the host.";
        public static string HostNotFoundFilterNoIPMessageFormatString => "No ";
        public static string HostNotFoundFilterNoIPMessageSuffix => " address was found for the host.";
        public static string BQ() => "-";
        public static string BH() => "*";
        public static string Bh() => "-";
        public static string HJ() => "{0:F0}";
        public static string BK() => "{0:F";
        public static string Bk() => "}";
        public static string BI() => " (";
        public static string Bi() => ")";
        public static string BJ() => "_";
        public static string Bj() => "Latency tracker worker started";
        public static string BL() => "Time: ";
        public static string q() => " (local)";
        public static string Bl() => "Latency: ";
        public static string BM() => " ms";
        public static string Bm() => "Samples: ";
        public static string BN() => "Min: ";
        public static string Bn() => "Avg: ";
        public static string BO() => "Last: ";
        public static string Bo() => "No response";
        public static string BP() => "Packet loss: ";
        public static string Bp() => "%";
        public static string Bq() => "Target Name:";
        public static string BR() => "IP:";
        public static string Br() => "Date/Time:";
        public static string aH() => "G";
        public static string BS() => "Hop";
        public static string Bs() => "Sent";
        public static string BT() => "PL%";
        public static string Bt() => "Avg";
        public static string BU() => "Peak";
        public static string Bu() => "Max";
        public static string BV() => "Host Name / [IP]";
        public static string Hj() => "  ";
        public static string HK() => "0";
        public static string Hk() => "{0} [{1}]";
        public static string Bv() => "Session ledger monitor started";

        // Archive
        public static string GO() => "No zip entry named ";
        public static string Go() => "!";
        public static string bG() => "*";
        public static string bF() => "\\";
        public static string bD() => "/";
        public static string GU() => "Collector watcher started";
        public static string Gu() => "Collector watcher";
        public static string GV() => "Trim samples (Free)";

        // Caching
        public static string GK() => "1F77B4";
        public static string Gk() => "FF7F0E";
        public static string GL() => "2CA02C";
        public static string Gl() => "D62728";
        public static string GM() => "9467BD";
        public static string Gm() => "8C564B";
        public static string GN() => "E377C2";
        public static string eS() => "The entry cache has no current ID.";
        public static string eT() => "A timed entry needs a cached entry.";
        public static string et() => "A timed entry's timestamp must be UTC, not {0}.";
        public static string eU() => "A timed entry needs a cached entry.";
        public static string eu() => "The first reading's timestamp is already in the index.";
        public static string eV() => "The last reading's timestamp is already in the index.";
        public static string ev() => "The readings must fit between two existing entries.";
        public static string eW() => "The timestamps are out of order after the insert.";
        public static string ew() => "InsertIndex";
        public static string eX() => "ExistingCount";
        public static string ex() => "InsertedCount";
        public static string eY() => "Conflict";
        public static string ey() => "[{0}] {1:o} <= [{2}] {3:o}";

        // Metrics
        public static string ce() => "Invalid sample count fell below zero in ";
        public static string cF() => "Valid sample count fell below zero in ";
        public static string cf() => "Deviation count fell below zero in ";
        public static string cg() => "Paused";
        public static string cH() => "Paused (target not resolved)";
        public static string ch() => "Collecting";

        // Error reporting
        public static string eB() => "Get data point buckets";
        public static string eb() => "Fill data point buckets";
        public static string eC() => "Timed out waiting for the sample set lock.";
        public static string ec() => "Timed out waiting for the sample set lock: ";
        public static string eD() => "(no session)";
        public static string ed() => " waited long for the sample set lock";
        public static string eE() => " held the sample set lock long";
        public static string EI() => "(no stack frames)";
        public static string Ei() => "Could not describe the stack frame: ";
        public static string EJ() => "captured_traces";
        public static string Ej() => "CachedStackTrace";
        public static string Jk() => "-";
        public static string JL() => "Database integrity: ";
        public static string Jl() => "Database integrity check timed out.";
        public static string JM() => "Database integrity check failed: ";
        public static string Jm() => "Licence debug information timed out.";
        public static string JN() => "Licence debug information failed: ";
        public static string Jn() => "Collectors: {0} ({1} running)";
        public static string JO() => "Collector status timed out.";
        public static string Jo() => "Collector status failed: ";
        public static string JP() => "Diagnostics failed: ";
        public static string Jp() => "Cloud sessions:";
        public static string JQ() => "  {0}: {1}, session {2}, hub session {3}, last collected {4}, last saved {5}, last sample set {6}";
        public static string Jq() => "Cloud session report failed: ";
        public static string JR() => "Agent: {0}";
        public static string Jr() => "Agent name: ";
        public static string JS() => "Agent link ID: ";
        public static string Js() => "Open agent sessions: {0}";
        public static string JT() => "Connection state: ";
        public static string Jt() => "Last connection error: ";
        public static string JU() => "Agent report failed: ";
        public static string Jv() => "-wal";
        public static string JW() => "-shm";
        public static string Ju() => ": ";
        public static string Jw() => "Timed out checking the files of ";
        public static string JX() => ".";
        public static string Jx() => "Could not check the files of ";
        public static string JY() => ": ";

        // Packet engines (IcmpSockets)
        public static string IJ() => "No network interface with the ID ";
        public static string Ij() => "The packet size must be at least ";
        public static string IK() => "The address family ";
        public static string Ik() => " is not supported.";
        public static string IL() => "Packet engine timeout watcher started";
        public static string Il() => "Cannot send to the address family ";
        public static string IM() => "IPv4 receiver stopped";
        public static string Im() => "IPv6 receiver stopped";
        public static string IN() => "Could not open the IPv4 ICMP socket";
        public static string In() => "Could not open the IPv6 ICMP socket";
        public static string IO() => "Default";
        public static string Io() => "No IPv4 socket is available.";
        public static string IP() => "The ICMP sequence number is already pending.";
        public static string Ip() => "No IPv6 socket is available.";
        public static string IPv4NotAvailable() => "IPv4 is not available.";
        public static string IPv6NotAvailable() => "IPv6 is not available.";
        public static string MinimumPacketSizeIPv4() => "The smallest IPv4 packet size is ";
        public static string MinimumPacketSizeIPv6() => "The smallest IPv6 packet size is ";
        public static string UnsupportedAddressFamilyPrefix() => "The address family ";
        public static string UnsupportedAddressFamilySuffix() => " is not supported.";
        public static string TimeoutMonitorStarted() => "ICMP timeout monitor started";
        public static string SenderStarted() => "ICMP sender started";
        public static string DuplicatePacketId() => "The packet ID is already pending.";
        public static string SendFailedFormat() => "{0} failed on {1} (header size {2}).";
        public static string SendStepName() => "Sending";
        public static string TtlStepName() => "Setting the TTL";
        public static string IPv4Label() => "IPv4";
        public static string IPv6Label() => "IPv6";
        public static string IPv4ReceiverStarted() => "ICMP IPv4 receiver started";
        public static string IPv6ReceiverStarted() => "ICMP IPv6 receiver started";
        public static string ResponseMatcherStarted() => "ICMP response matcher started";

        // Sessions and pages (Annotations)
        public static string CollectorAlreadyAttached() => "A collector is already attached.";
        public static string NoCollector() => "There is no collector.";
        public static string NoCollectorId() => "The collector has no ID.";
        public static string NoCollectorForRange() => "There is no collector to load the range from.";
        public static string CollectorIsNull() => "The collector is null.";
        public static string EmailQueueStarted() => "Email retry queue started";
        public static string Status() => "Sending email failed: ";
        public static string SendEmailID() => " Trying again in {0} seconds.";
        public static string ProtocolPrefix => "script:";
        public static string ArgVarPrefix => "link:";
        public static string EmptyFormState => "{}";
        public static string ArgVarChanged => ":changed";
        public static string ArgVarClicked => ":clicked";
        public static string QualitySamplesLockReason => "Quality samples";

        // Alerts
        public static string ScriptedAlertAction() => "ScriptedAlertAction";
        public static string ScriptedAlertActionName() => "Run a Script";
        public static string Name() => "name";
        public static string Collector() => "collector";
        public static string Host() => "host";
        public static string Alert() => "alert";
        public static string PingServer() => "pingServer";
        public static string AlertSystem() => "alertSystem";
        public static string RenderTemplate() => "renderTemplate";
        public static string Action() => "action";
        public static string OnPerformAction() => "onPerformAction";
        public static string OnTestAction() => "onTestAction";
        public static string OnStart() => "onStart";
        public static string OnStop() => "onStop";
        public static string HistoryTemplateDataPastSecLabel() => "PastSeconds";
        public static string LastRouteLabel() => "LastRoute";
        public static string AlertTemplateTypeEmailBySpark() => "PingPlotter";
        public static string AlertConditionTypeRouteChanged() => "RouteChanged";
        public static string NoConfiguration() => "(no configuration)";

        // Settings, controller, import
        public static string DefaultDateFormat() => @"d\:hh\:mm\:ss\.FFFFFFF";
        public static string HU() => "Default Settings";
        public static string CollSettPingType() => "Ping type: {0}";
        public static string CollSettTraceInterval() => "Trace interval: {0} ms";
        public static string CollSettMaxHops() => "Maximum hops: {0}";
        public static string CollSettMaxTraceCount() => "Maximum trace count: {0}";
        public static string CollSettTimeToRun() => "Time to run: {0}";
        public static string CollSettTimeout() => "Timeout: {0} ms";
        public static string CollSettInterHopDelay() => "Delay between hops: {0} ms";
        public static string CollSettDataFolder() => "Data folder: {0}";
        public static string FOStringNullorEmtpyConstatnt() => "F0";
        public static string lk() => " (offline)";
        public static string lL() => "Agent ";
        public static string lM() => "online";
        public static string ll() => "offline";
        public static string GetWrongCrcMessage() => "The file's checksum does not match its contents; the file may be damaged.";
        public static string GetNoCrcMessage() => "The file has no checksum, so it cannot be checked.";

        // The collector (AlertClient/CallSession*.cs)
        public static string TargetWithAlias() => "{0} ({1})";
        public static string TargetNotResolved() => "The target {0} could not be resolved: {1}";
        public static string TraceNotSent() => "The trace of {0} could not be sent, so it is paused: {1}";
        public static string TargetAddressChanged() => "The address of {0} changed from {1} to {2}.";
        public static string AddSampleSet() => "Add sample set";
        public static string ReadSampleSets() => "Read sample sets";
        public static string CsvDateTime() => "Date/Time";
        public static string CsvNarrowHeader() => "Date/Time,Hop,IP,Host Name,Latency";
        public static string LostProbe() => "*";
        public static string PreviousRoute() => "Previous route:";

        // The engine (AlertClient/CloudConnectHost*.cs, PingEvent, SessionExporter)
        public static string AllTargetsSummaryName() => "All Targets";
        public static string NumberedSummaryName() => "Summary {0}";
        public static string SummaryNotFound() => "There is no summary {0}.";
        public static string SessionNotFound() => "There is no stored session {0}.";
        public static string NoSessionStorage() => "There is no session storage.";
        public static string IntegrityOk() => "ok";
        public static string TestExceptionText() => "This is a test exception from the server.";
        public static string SupportTicketBundle() => "Support ticket";
        public static string WebSupportSource() => "Web interface";
        public static string ExportSampleSets() => "Export sample sets";
        public static string LoadingSampleSets() => "Loading sample sets";
        public static string NotASessionFile() => "The file holds no PingPlotter session.";

        // Sidekick's default targets (Seldevel/Sidekick)
        public static string SidekickNearestLabel() => "Nearest device";
        public static string SidekickDns1Label() => "DNS server 1";
        public static string SidekickDns2Label() => "DNS server 2";
        public static string SidekickInternetLabel() => "Internet";
        public static string SidekickInternetTarget() => "www.google.com";
    }
}
