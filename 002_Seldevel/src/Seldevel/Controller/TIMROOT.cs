/*
 * Declares the controller contracts that client code programs against, with no logic of its own.
 * IPingServer is the top-level entry: it creates, loads, finds and closes collectors by string
 * collector ID, and it manages squads, summaries, stored sessions, sentinels and cloud-connect
 * settings. It also inherits configuration lookups from IPingServerSettings. ICollector stands for
 * one trace session: it addresses its hosts by int host ID and raises change events. The small
 * argument interfaces hold the values those changes report. Most declarations carry [Contract(1)],
 * and their properties are numbered with [Member(n)], counting from 1 within each interface.
 */
using System;
using        System.Collections.Generic;

using System.Linq.Expressions;
using        Seldevel.Settings;
using       Seldevel.Model;
using       Remoting;

namespace     Seldevel.Controller
{

	/// <summary>
	/// Explicit values fix the integer behind each name, so reordering or inserting names leaves
	/// Never = 0, IfAvailable = 1 and Always = 2 unchanged.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum         UseWinPcap
	{
		Never       = 0,
		IfAvailable = 1,
		Always      = 2,
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISentinelConnectionChangedArgs
	{
		[Member( 1 )] bool Connected { get; set; }
	}

	/// <summary>
	/// SentinelID and SessionID are long here, while ICollector carries SentinelID and SessionID as
	/// strings. Matching one of these notifications to a collector therefore needs a conversion, or
	/// the collector's Int64 HubSentinelID.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISentinelOfflineNotificationArgs
	{
		[Member( 1 )] long   SentinelID     { get; set; }
		[Member( 2 )] long   SessionID      { get; set; }
		[Member( 3 )] string Message        { get; set; }
		[Member( 4 )] bool   IsConfigured   { get; set; }
	}

	/// <summary>
	/// Describes one device reported for the sentinel in SentinelID. DiscoveryProtocols and
	/// Descriptions are arrays, so one device can list several of each.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISentinelLndDeviceDataArgs
	{
		[Member( 1 )] long   SentinelID           { get; set; }
		[Member( 2 )] string IP                   { get; set; }
		[Member( 3 )] string MacVendorInfo        { get; set; }
		[Member( 4 )] string MacAddress           { get; set; }
		[Member( 5 )] float  ResponseLatency      { get; set; }
		[Member( 6 )] string[] DiscoveryProtocols { get; set; }
		[Member( 7)] string[] Descriptions        { get; set; }
		[Member( 8 )] string Hostname             { get; set; }
	}

	/// <summary>
	/// Adds two separate session counts to a ClientSentinelInfo. IPingServer.GetSentinelInfo, which
	/// takes a long hub sentinel ID, returns a type named SentinelInfoWithSessionCounts.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISentinelInfoWithSessionCounts
	{
		[Member( 1 )] int                AllSessions        { get; set; }
		[Member( 2 )] int                AssociatedSessions { get; set; }
		[Member( 3 )] ClientSentinelInfo Info               { get; set; }
	}

	/// <summary>
	/// Names the collector by its string ID and the new target by an int host ID plus its address.
	/// That int is the kind of ID that ICollector.GetHost accepts and FindHostByIP returns.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ITargetHostChangedArgs
	{
		[Member( 1 )] string        CollectorID { get; set; }
		[Member( 2 )] int           HostID      { get; set; }
		[Member( 3 )] System.Net.IPAddress IPAddress  { get; set; }
	}

	/// <summary>
	/// The TimeSpan has the same type that ICollector.SetTraceInterval takes and GetTraceInterval
	/// returns, tagged with the collector's ID.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ITraceIntervalChangedArgs
	{
		[Member( 1 )] TimeSpan      Interval    { get; set; }
		[Member( 2 )] string        CollectorID { get; set; }
	}

	/// <summary>
	/// Holds the two arguments of ICollector.UpdateComment, a comment and its CommentAction (None,
	/// Update, Create or Delete), plus the ID of the collector they belong to.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ICommentChangeArgs
	{
		[Member( 1 )] IComment Comment { get; set; }
		[Member( 2 )] CommentAction    Action  { get; set; }
		[Member( 3 )] string           CollectorID { get; set; }
	}

	/// <summary>
	/// Reports one collector's change as the action taken and the resulting CollectorStatus.
	/// FirstTimeStarted is kept as a separate flag next to them.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ICollectorStatusEventArgs
	{
		[Member( 1 )] string           CollectorID     { get; set; }
		[Member( 2 )] CollectorAction  Action          { get; set; }
		[Member( 3 )] CollectorStatus  NewStatus       { get; set; }
		[Member( 4 )] Boolean          FirstTimeStarted { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IHostHasAlertChangedArgs
	{
		/// <summary>
		/// The host is named by its int ID only, with no collector ID. A listener therefore has to
		/// know which ICollector raised HostHasAlertChanged to resolve the host.
		/// </summary>
		[Member( 1 )] int  HostID   { get; set; }
		[Member( 2 )] bool HasAlert { get; set; }
	}

	/// <summary>
	/// Carries both the old and the new mode, so a listener sees the transition without having read
	/// the earlier value. ICollector.SetPersistenceMode takes only the new one.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISessionPersistenceModeChangedEventArgs
	{
		[Member(1)] Persistence.SessionPersistenceMode OldMode     { get; set; }
		[Member(2)] Persistence.SessionPersistenceMode NewMode     { get; set; }
	}

	/// <summary>
	/// Same old/new shape as the persistence change, for the value that
	/// ICollector.SetDynamicDnsMode sets.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISessionDynamicDnsModeChangedEventArgs
	{
		[Member(1)] DynamicDnsMode OldMode     { get; set; }
		[Member(2)] DynamicDnsMode NewMode     { get; set; }
	}

	/// <summary>
	/// Pairs a collector's string ID with its string session ID.
	/// IPingServer.GetCollectorSessionData returns an array of these pairs, and
	/// GetCollectorIDBySessionID maps from session to collector.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ICollectorSessionData
	{
		[Member(1)] string CollectorID { get; set; }
		[Member(2)] string SessionID   { get; set; }
	}

	/// <summary>
	/// Hosts inside a collector are addressed by int IDs. Several values come both as a plain call
	/// and as a Task-returning call: status, sentinel name, configuration name and ID, trace
	/// interval, data time range and persistence mode.
	/// </summary>
	[ Contract( 1 ) ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface    ICollector

	{
	    /// <summary>
	    /// TargetHost has no [Member] number, unlike the properties below it; GetTargetHost returns
	    /// the same IHost type through a method.
	    /// </summary>
	    IHost TargetHost { get; }
		/// <summary>
		/// Member numbers 2 and 4 are not used in this interface, so a new numbered property needs
		/// a number not already taken here.
		/// </summary>
		[Member(1)] string            CollectorID              { get; set; }
		[Member(3)] string            SessionID                { get; set; }
		[Member(5)] string            OriginalTarget           { get; set; }
		[Member(6)] DateTime          FirstStartedAt           { get; set; }
		[Member(7)] string            SentinelID               { get; set; }
		/// <summary>
		/// SentinelID is a string while HubSentinelID is Int64. The long form matches the sentinel
		/// IDs in the argument interfaces above and the parameter of IPingServer.GetSentinelInfo.
		/// </summary>
		[Member(8)] Int64             HubSentinelID            { get; set; }

		[Member(9)] bool               IsTracingFullRoute       { get; set; }
		[Member(10)] bool              RequiresResetToStart     { get; set; }

		bool RequiresEntireDataAggregation();

		event Archive.HostAlertChangedHandler HostHasAlertChanged;

		event Archive.TraceEventHandler TraceHopEvent;

		event Archive.TraceEventNotifier TraceCompleteEvent;

		event Archive.CollectorStatusListener StatusChanged;

		event Archive.PersistenceModeChangedHandler PersistenceModeChanged;

		event Archive.DynamicDnsModeChangedHandler DynamicDnsModeChanged;

		event Archive.CommentChangedHandler CommentsChanged;

		event Archive.HostNameResolvedHandler HostNameChanged;

		event Archive.ConfigurationChangedHandler ConfigurationChanged;

		event Archive.TraceIntervalChangedHandler TraceIntervalChanged;

		event Archive.FinalHopChangedHandler FinalHopOnlyChanged;

		event Archive.TargetHostChangedHandler TargetHostChanged;

		event Archive.StartedHandler CustomColumnChanged;

		/// <summary>
		/// Persistence mode has a Task getter, a plain getter and a Task-returning setter. A caller
		/// of SetPersistenceMode has to await the returned Task to know when the call has finished.
		/// </summary>
		System.Threading.Tasks.Task<Persistence.SessionPersistenceMode> GetPersistenceModeAsync();
		Persistence.SessionPersistenceMode GetPersistenceMode();
		System.Threading.Tasks.Task SetPersistenceMode( Persistence.SessionPersistenceMode newMode );

		void SetDynamicDnsMode( DynamicDnsMode newMode );

		bool IsTracingToFullRoute();

		/// <summary>
		/// Alert state is read and written per int host ID. IHostHasAlertChangedArgs carries the
		/// same host ID and bool pair that SetHostHasAlert takes.
		/// </summary>
		bool HostHasAlert( int hostID );
		void SetHostHasAlert( int hostID, bool hasAlert );

		CollectorStatus GetStatus();

		System.Threading.Tasks.Task<CollectorStatus> GetStatusAsync();

		string GetSentinelName();

		System.Threading.Tasks.Task<string> GetSentinelNameAsync();

		/// <summary>
		/// Each of these four lifecycle calls returns a CollectorStatus. Close also takes
		/// allCollectorsClosing, which IPingServer.CloseCollectors or CloseCollector callers would
		/// pass through.
		/// </summary>
		CollectorStatus Close( bool allCollectorsClosing );
		CollectorStatus Start();
		CollectorStatus Pause();
		CollectorStatus AdminAppropriation( Boolean disable );

		IList<IComment> GetComments();
		/// <summary>
		/// UpdateComment takes the comment with its CommentAction and returns an IComment.
		/// </summary>
		IComment UpdateComment( IComment comment, CommentAction action );

		/// <summary>
		/// FindHostByIP turns an address into an int host ID. GetHost and GetHosts turn IDs back
		/// into IHost objects, and GetHostIDs lists the IDs.
		/// </summary>
		IHost          GetTargetHost();
		IHost          GetHost( int hostID );
		int            FindHostByIP( System.Net.IPAddress ip );
		string         GetOriginalTargetWithAlias();
		IHost[]        GetHosts( int[] hostIDs );
		int[]          GetHostIDs();

		/// <summary>
		/// Unlike GetHosts, which takes explicit IDs, this asynchronous lookup selects the route's
		/// hosts by a point in time.
		/// </summary>
		System.Threading.Tasks.Task<IList<IHost>> GetRouteHostsAtTime( DateTime time );

		string GetConfigurationName();
		System.Threading.Tasks.Task<string> GetConfigurationNameAsync();

		/// <summary>
		/// SetConfiguration takes a configuration ID of the kind GetConfigurationID returns and
		/// IPingServer.GetConfiguration accepts. AdjustRoute's comment argument defaults to null.
		/// </summary>
		void SetConfiguration( string configID );
		void AdjustRoute( bool showFullRoute, IcmpSockets.Comment comment = null );

		string GetConfigurationID();

		System.Threading.Tasks.Task<string> GetConfigurationIDAsync();

		void SetTraceInterval( TimeSpan interval );
		System.Threading.Tasks.Task<TimeSpan> GetTraceIntervalAsync();
		TimeSpan GetTraceInterval();

		/// <summary>
		/// The covered time range comes back as a Common.IDateTimeRange, either directly or through
		/// a Task.
		/// </summary>
		Common.IDateTimeRange GetDataTemporals();

		System.Threading.Tasks.Task<Common.IDateTimeRange> GetDataTemporalsAsync();

		/// <summary>
		/// Takes two counts alongside the time range: extraSamplesBefore and maxSamplesToLoad.
		/// </summary>
		void EnsureSampleRangeLoaded( DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad );

		bool HasBeenPersisted();

		/// <summary>
		/// Both stats calls take the same start/end range and an array of StatDefIDs. The ByHostIDs
		/// form narrows the result to the given hosts.
		/// </summary>
		IRouteHostStats GetTraceStatsByHostIDs( int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs );
		IRouteHostStats GetTraceStats( DateTime startDatime, DateTime endDatime, int[] StatDefIDs );

		void PersistEntities( string progressLoaderID );

		/// <summary>
		/// Only this form takes allowLowResolution, which is false unless passed. Both bucket calls
		/// take one host, a time range, a ticksPerPoint width and an includeJitter flag.
		/// </summary>
		IDataPointBuckets GetDataPointBuckets( int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter, bool allowLowResolution=false );

		IDataPointBuckets GetDataPointBucketsAtSize( int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter );

		/// <summary>
		/// maxDiffMinutes is a Double, so a fractional tolerance such as 0.5 minutes can be passed.
		/// </summary>
		IComment GetComment( DateTime date, Double maxDiffMinutes );
		IHostEvents GetHostEvents( int hostID );

		/// <summary>
		/// Per-host edits are keyed by int host ID. Custom values are string pairs stored under a
		/// string key per host.
		/// </summary>
		void ReResolveDnsName( int hostID );
		void RenameHost( int hostID, string newName );
		void SetCustomValue( int hostID, string key, string val );
		string GetCustomValue( int hostID, string key );
		event Action<string> UINotice;

		/// <summary>
		/// Takes the focus range as two Int64 values, whereas IPingServer.SaveCsv takes a
		/// Caching.TimeRange and writes to a caller-supplied stream.
		/// </summary>
		string GetCsvString( bool wideFormat, string dateFormat, Int64  focusDateStart, Int64 focusDateEnd );

		/// <summary>
		/// progressInfo defaults to null, so calling this method without progress reporting is
		/// allowed by its signature.
		/// </summary>
		void ProcessSampleSetAggregation( ProgressInfo progressInfo = null );

		bool IsUsingCustomColumnValues();

		/// <summary>
		/// All quality searches take one host, a time range and an IQualityDefPS.
		/// FindBelowQualityEvents adds a float belowThreshold, and FindWorstQualityEvent adds a
		/// float bestQualityScore.
		/// </summary>
		IList<IQualityEventPS> FindBelowQualityEvents( int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float belowThreshold );
		IQualityEventPS FindBestQualityEvent( int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS );
		IQualityEventPS FindWorstQualityEvent( int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float bestQualityScore );

		IList<IQualityTransitionPS> FindQualityTransitions( int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS );

		/// <summary>
		/// The text and HTML history calls take the same arguments; previousRouteHosts is an array
		/// of int host IDs.
		/// </summary>
		string GetTextHistoryData( DateTime start, DateTime end, int[] previousRouteHosts );
		string GetHtmlHistoryData( DateTime start, DateTime end, int[] previousRouteHosts );

	}

	/// <summary>
	/// Event source for a single host, returned by ICollector.GetHostEvents. It carries the host's
	/// int ID and a string ContractID.
	/// </summary>
	[ Contract( 1 ) ]
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface    IHostEvents
	{
		[Member(1)] string     ContractID    { get; set; }
		[Member(2)] int        HostID        { get; set; }

		event Archive.TraceEventHandler TraceHop;

		event Archive.HostNameResolvedHandler HostNameChanged;
	}

	/// <summary>
	/// One stats request: a string ID with a Start and an End. GetTraceStatsByWebRequests takes an
	/// array of these and returns an array of TraceStatResult.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface IPingserverWebStatRequest
	{
		[Member(1)] string ID    { get; set; }
		[Member(2)] DateTime Start { get; set; }
		[Member(3)] DateTime End { get; set; }
	}

	/// <summary>
	/// Wraps one OpenSquadResultStatus; IPingServer.OpenSquad returns a Task of a type named
	/// OpenSquadResult.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface IOpenSquadResult
	{
		[Member( 1 )] OpenSquadResultStatus Status { get; set; }
	}

	/// <summary>
	/// The values are implicit, Success = 0, SquadNotFound = 1 and AlreadyOpen = 2, so inserting a
	/// name before the end shifts the later values.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum OpenSquadResultStatus
	{
		Success,
		SquadNotFound,
		AlreadyOpen
	}

	/// <summary>
	/// Reports the configuration ID and its name together, the same pair that ICollector returns
	/// separately through GetConfigurationID and GetConfigurationName.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IConfigurationChangedArgs
	{
		[Member(1)] string        CollectorID      { get; set; }
		[Member(2)] string        ConfigurationID  { get; set; }
		[Member(3)] string        ConfigurationName  { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IFinalHopOnlyChangedArgs
	{
		[Member(1)] string           CollectorID      { get; set; }
		[Member(2)] bool             FinalHopOnly     { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IMaghubBetaMessageReceivedArgs
	{
		[Member(1)] string           Message      {get;set;}
		[Member(2)] bool             Disable      {get;set;}
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ICloudConnectStatusChangedArgs
	{
		[Member(1)] bool             Enabled   {get;set;}
	}

	/// <summary>
	/// SessionLimit and RunningSessions are two independent ints; nothing here ties one to the
	/// other.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface ICloudConnectStatusBarArgs
	{
		[ Member(1) ] int SessionLimit { get; set; }
		[ Member(2) ] int RunningSessions  { get; set; }
	}

	/// <summary>
	/// A refusal carries long IDs, a Reason from MagHubShared, a text Message and the SessionLimit
	/// that applied.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISessionRefusedArgs
	{
		[Member(1)] long  SessionID    { get; set; }
		[Member(2)] long  SentinelID   { get; set; }
		[Member(3)] MagHubShared.Messaging.Messages.SentinelMessages.SessionRefusedReason Reason { get; set; }
		[Member(4)] string  Message    { get; set; }
		[Member(5)] int  SessionLimit    { get; set; }
	}

	/// <summary>
	/// Explicit values fix Local = 0, Service = 1 and TCP = 2 regardless of declaration order.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public enum         ServerConnectionType
	{
		Local   = 0,
		Service = 1,
		TCP     = 2,
	}

	/// <summary>
	/// The result comes back as a JSON string next to the command text.
	/// IPingServer.SendSidekickCommand is the call that takes such a command.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISidekickCommandCompletedArgs
	{
		[Member(1)] string  Command   { get; set; }
		[Member(2)] string  ResultJSON { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IMagnetoConnectionChangedArgs
	{
		[Member(1)] bool Connected  { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IMagnetoSentinelOnlineStatusChangedArgs
	{
		[Member(1)] string SentinelUniqueID  { get; set; }
		[Member(2)] bool IsOnline  { get; set; }
	}

	/// <summary>
	/// State is a plain int rather than an enum, so its meaning is fixed by whoever raises the
	/// event; the same holds for the sentinel client below.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    IMagnetoClientConnectionChangedArgs
	{
		[Member(1)] int State { get; set; }
	}

	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	[ Contract( 1 ) ]
	public interface    ISentinelClientConnectionChangedArgs
	{
		[Member(1)] int State { get; set; }
	}

	/// <summary>
	/// Inherits IPingServerSettings and IDisposable, so whoever holds an IPingServer is responsible
	/// for disposing it. Collectors are named by string collector ID; sessions, squads and
	/// summaries use their own string IDs.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface    IPingServer : IPingServerSettings, IDisposable
	{
	    event Archive.CollectorStatusListener                           CollectionStatusEvent;
		event Archive.SettingsChangedHandler                             SettingsChangedEvent;
		event Archive.PersistenceUpdateHandler                           SessionPersistenceUpdated;
		event Archive.StoppedHandler                                     SquadListUpdated;
		event Archive.SquadHandler                                       SquadStartedRunning;
		event Archive.ResetHandler                                       SummaryListUpdated;
		event Archive.QualityChangedHandler                              QualityChangedBatchEvent;
		event Archive.BatchTraceCompleteHandler                          BatchTraceComplete;

		event Archive.AggregationStateHandler                            AggregationProcessStateChanged;

		event Archive.CompletedHandler                                   MagnetoClientChanged;
		event Archive.MagnetoConnectionChangedHandler                    MagnetoConnectionChanged;
		event Archive.SentinelConnectionChangedHandler                   SentinelConnectionChanged;
		event Archive.MagnetoSentinelStatusHandler                       MagnetoSentinelOnlineStatusChanged;
		event Archive.SentinelOfflineHandler                             SentinelOfflineNotification;
		event Annotations.CloudConnectConfigChangeHandler                MagHubProtocolConfigured;
		event Archive.MagnetoClientConnectionHandler                     MagnetoClientConnectionChanged;
		event Annotations.SentinelClientChangedHandler                   SentinelClientConnectionChanged;
		event Annotations.SentinelDataHandler                            SentinelLndDeviceDataReceived;
		event Annotations.MaghubMessageHandler                           MagHubMessageNeedsDisplayed;
		event Annotations.CloudConnectStatusHandler                      CloudConnectEnabled;
		event Annotations.AgentEnablementHandler                         AgentEnablementChanged;
		event Annotations.SessionRefusedHandler                          SessionRefusedEvent;
		event Annotations.DataInfoHandler                                VersionUpdateEvent;
		event Annotations.CloudConnectConfigUpdateHandler                CloudConnectConfigChangedEvent;
		event Annotations.TraceDataHandler                               CloudConnectDeactivated;
		event Annotations.DataDetailHandler                              SendSupportTicketEvent;
		event Annotations.SidekickCommandHandler                         SidekickCommandCompletedEvent;
		event Annotations.CloudConnectAccountHandler                     CloudConnectAccountUpdated;
		event Annotations.ClientAlertActionHandler2                      ClientAlertActionFired;
		event Annotations.ClientAlertActionHandler                       ClientAlertActionTested;

		IProgressInfo  GetAggregationProcessInfo();
		void ThrowTextException();
		bool           IsPersistenceInitialized();
	    System.Threading.Tasks.Task<string>     GetNewAgentConfigLink();
		ICloudConnectSessionInfo[] GetCloudConnectSessionInfos();


		/// <summary>
		/// Sentinel and Magneto status each come as a plain and an async check.
		/// </summary>
		System.Threading.Tasks.Task<ISentinelConnectionInfo>  GetSentinelConnectionInfo();
		System.Threading.Tasks.Task<IMagnetoConnectionInfo>   GetMagnetoConnectionInfo();
		System.Threading.Tasks.Task<bool>     IsMagnetoEnabledAsync();
		bool   IsMagnetoEnabled();

		System.Threading.Tasks.Task<bool>     IsSentinelEnabledAsync();
		bool   IsSentinelEnabled();
	    /// <summary>
	    /// StartLndOnSentinel takes one flag per discovery method plus a requestGuid.
	    /// StopLndOnSentinel takes the sentinel ID and a requestGuid as well.
	    /// </summary>
	    System.Threading.Tasks.Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf);
	    System.Threading.Tasks.Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid);

		void UseMagHubConfigUrl(string url, bool overrideMessaging = false);

		string 	       LoadSession( string sessionID );
	    /// <summary>
	    /// CreateNewTrace and CreateNewTraceAsync take the same parameters, including an explicit
	    /// newSessionID and an autoStart flag.
	    /// </summary>
	    String CreateNewTrace(string targetDescription, System.Net.IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
	    System.Threading.Tasks.Task<string> CreateNewTraceAsync(string targetDescription, System.Net.IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart);
		/// <summary>
		/// Names the sentinel both by Int64 ID and by unique string ID. targetCloudConnectAccountId
		/// and DbID are optional.
		/// </summary>
		System.Threading.Tasks.Task<string> CreateNewTraceOnSentinel(string uniqueId, string targetDescription, string configID, TimeSpan traceInterval, Int64 sentinelID, string sentinelUniqueId, bool waitForFirstTrace, string targetCloudConnectAccountId = "", long DbID=0);

		string GetCustomDataFolder();

		/// <summary>
		/// Collector lookup by string ID, plain or async; GetCollectorIDBySessionID and
		/// GetCollectorBySessionId start from a session ID instead.
		/// </summary>
		ICollector GetCollectorByID(string collectorID);
	    System.Threading.Tasks.Task<ICollector> GetCollectorByIDAsync(string collectorID);

		string GetCollectorIDBySessionID(string sessionID);

		ErrorReporting.TraceStatResult[] GetTraceStatsByWebRequests( IPingserverWebStatRequest[] requests, int[] StatDefIDs );

		bool   ContainsCollectorKey( string collectorID );

		bool HasAnyCollectors();

		int    CollectorCount();

		string[] GetDatabaseIntegrity();

		void CloseCollector( string collectorID );

		/// <summary>
		/// RunningCollectorCount, GetRunningCollectorsIDs and PauseAllRunningCollectors work on the
		/// running subset, while CollectorCount covers all collectors.
		/// </summary>
		int RunningCollectorCount();
		string[] GetRunningCollectorsIDs();
		void PauseAllRunningCollectors();

		ICollectorSessionData[] GetCollectorSessionData();

		IProgressInfo CreateProgressInfo();

		/// <summary>
		/// LoadPP2 takes the file as bytes, whereas LoadPPSample takes a path. bWorkspace defaults
		/// to false and SessionDBID to 0.
		/// </summary>
		string LoadPP2( byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID, string targetDescription, bool bWorkspace = false, long SessionDBID = 0 );

		string LoadPPSample( string filePath, string loaderID );

		/// <summary>
		/// SavePP2 returns the file bytes through a Task and takes the license mode as an argument.
		/// </summary>
		System.Threading.Tasks.Task<byte[]> SavePP2( string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, Licensing.LicenseStatusMode licenseMode);

		/// <summary>
		/// Unless passed, the CSV is narrow, dates use the standard .NET "u" format string and
		/// focusRange is null.
		/// </summary>
		void SaveCsv( string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", Caching.TimeRange focusRange = null);

		void CloseAdHocsSessions();

		/// <summary>
		/// Session deletion comes as a plain and an async call, both returning a string.
		/// </summary>
		string DeleteSession( string sessionID );
	    System.Threading.Tasks.Task<string> DeleteSessionAsync(string sessionID);

	    Persistence.ISessionSnapshot[] GetAllStoredSessions();
	    System.Threading.Tasks.Task<long> GetSampleCountForSession(string sessionID);
		System.Threading.Tasks.Task<Persistence.ISessionSnapshot[]> GetUnloadedMagnetoSessions();

		Persistence.ISquad[] GetAllStoredSquads();
		System.Threading.Tasks.Task<Persistence.ISquad[]> GetAllStoredSquadsAsync();

		Persistence.ISquad GetRunningSquad();

		bool   IsRunningSquadUsingCustomHostValues();

	    System.Threading.Tasks.Task<Persistence.ISquad> GetRunningSquadAsync();
		/// <summary>
		/// blocking defaults to true, so callers must pass false explicitly to request non-blocking
		/// behaviour.
		/// </summary>
		void IncrementAdHocLoadCycles( int deleteThreshold, bool blocking = true );

	    /// <summary>
	    /// Squads other than the running one are addressed by a string guid. RenameSquad takes no
	    /// guid, whereas RenameOtherSquad does.
	    /// </summary>
	    System.Threading.Tasks.Task<Persistence.ISquad> StartNewSquad( string description );
		void RenameSquad( string description );
		void RenameOtherSquad( string squadGuid, string description );

	    System.Threading.Tasks.Task<OpenSquadResult> OpenSquad(string squadGuid);
		void DeleteSquad( string squadGuid );

	    /// <summary>
	    /// Sentinels are managed by unique string ID, while GetSentinelInfo takes the long hub ID.
	    /// </summary>
	    System.Threading.Tasks.Task<IEnumerable<ClientSentinelInfo>> GetSentinels();
	    System.Threading.Tasks.Task<int> GetSentinelCount();

	    System.Threading.Tasks.Task<ClientSentinelInfo> CreateSentinel(string sentinelName);
	    System.Threading.Tasks.Task DeleteSentinel(string sentinelUniqueID, bool shouldUninstall = false);
	    System.Threading.Tasks.Task ForceReconnect(string sentinelUniqueID);
	    System.Threading.Tasks.Task UpdateSentinelName(string sentinelUniqueID, string newName);

	    System.Threading.Tasks.Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID);

		bool GetDisplayCloudConnectPage();

	    System.Threading.Tasks.Task UpdateAgentFromConfig(CloudConnectAgentConfig config);
	    System.Threading.Tasks.Task<string> EnableMagnetoFromLicense(string magnetoName);

	    System.Threading.Tasks.Task<string> GetSentinelConfigLink(string sentinelUniqueId);
	    System.Threading.Tasks.Task<string> GetSentinelConfigLinkID(string sentinelUniqueID);
	    System.Threading.Tasks.Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail);
	    System.Threading.Tasks.Task<string> TestMagnetoConfiguration(string configUrl);
	    System.Threading.Tasks.Task<string> TestSentinelConfiguration();
	    System.Threading.Tasks.Task<string> GetAutoSentinelConfigLink();

		CloudConnectAgentConfig GetAgentConfigSettings();

		void ClearCloudConnectConfig();

	    System.Threading.Tasks.Task<string> SendSentinelAutoConfigLink(string destinationEmail);

		/// <summary>
		/// CloseDownSquad has a Task-returning twin, CloseDownSquadAsync.
		/// </summary>
		void CloseCollectors();
		void CloseDownSquad();

		System.Threading.Tasks.Task CloseDownSquadAsync();

		/// <summary>
		/// GetConfiguration takes the same configuration ID that GetDefaultConfigID returns; the
		/// full list comes from the inherited GetConfigurations.
		/// </summary>
		IBaseConfiguration GetConfiguration( string configID );
		string GetDefaultConfigID();
		TimeSpan GetDefaultTraceInterval();

		IHostStatDef[] GetAllHostStatDefs();

		ISummary GetAllTargetsSummary();

		ISummary CreateNewSummary( string description );

		ISummary CreateNewSummaryAutoNamed();

		List<ISummaryDetails> GetAllSummaryDetails();

		ISummary FindSummaryByUniqueID( string summaryUniqueID );

		/// <summary>
		/// A host in a summary is named by collector ID plus host ID, as in
		/// GetSummaryIdsForCollector.
		/// </summary>
		void AddHostToSummary( string summaryUniqueID, String collectorID, int hostID );

		void DeleteSummary( string summaryUniqueID );
		void DeleteAllSummaries();

		/// <summary>
		/// Argument order differs here: the name comes first and the unique ID second, unlike the
		/// other summary calls, which take the unique ID first.
		/// </summary>
		void RenameSummary( string summaryName, string summaryUniqueID );

		bool HasStoredSessions();

	    string GetServerVersion();
		ExceptionManagement.ExceptionBundle CreateSupportTicketExceptionBundle( Exception ex = null );
		void StartFlexMigration( bool bEnabled );
		byte[] GetMasterDataFileCopy();
		long? GetLegacySessionFileSize();
		bool SendSentinelSupportTicketMessage( long sentinelID );
		Persistence.ISessionSnapshot GetStoredSessionSnapshot( string sessionID );
		/// <summary>
		/// Builds and sends a ticket from user-entered fields; CreateSupportTicketExceptionBundle
		/// takes an optional exception, null by default.
		/// </summary>
		void SendSupportTicket( string name, string email, string problemStatement, string webClientLog );
		void InitSentinelCollectors();

		/// <summary>
		/// Packet generators and network interfaces come back as fresh lists; StopRemoteGenerators
		/// is a separate call.
		/// </summary>
		List<PacketGenerator.IPacketGenInfo> PacketGenerators();
	    List<PacketGenerator.INetworkInterfaceData> NetworkInterfaces();

	    System.Threading.Tasks.Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId);
	    void ReceiveServerConfiguration(string serverConfigJson);

	    System.Threading.Tasks.Task<ICollector> GetCollectorBySessionId(string sessionId);
	    void StopRemoteGenerators();
        System.Threading.Tasks.Task LoadSessionsForAdoption(IEnumerable<string> sessionIDs);
        System.Threading.Tasks.Task SendSidekickCommand(string command);
	}

	/// <summary>
	/// Settings calls that IPingServer inherits: meta UI lookups by type name or generator name,
	/// saving MetaSettings and listing configurations.
	/// </summary>
	[ System.Reflection.ObfuscationAttribute( ApplyToMembers = true ) ]
	public interface    IPingServerSettings
	{
		IMetaStuff GetSettingMetaUI( string metaUIType );
		MetaUI.MetaSettings GetNewServerConfig();
		IMetaStuff GetPacketTypeMeta( string genName );
		void SaveMetaSettings( MetaUI.MetaSettings settings );
		IBaseConfiguration[] GetConfigurations();
	}
}
