/*
 * Declares the data contracts shared across remoting, spread over the Model, Persistence,
 * PacketGenerator and Settings namespaces. They cover hosts, route changes, quality, connections,
 * summaries, progress, squads, packet generators and settings. Most Contract(1) types number their
 * remoted properties with Member attributes in declaration order. Computed getters and methods
 * carry no number. Every enum here gives explicit values, so a stored or remoted number stays tied
 * to the same name even if members are reordered. ISettingStorage is the interface here that reads
 * and saves client, server, MagHub and alert settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Threading.Tasks;
using Annotations;
using MagHubClient;
using Newtonsoft.Json;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace Seldevel.Model
{
	/// <summary>
	/// Used when path data changes
	/// </summary>
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IRouteChangeEventArgs
	{
		/// <summary>
		/// CollectionID and HostIDs together say which collection and which hosts a path change
		/// touches.
		/// </summary>
		[Member(1)]
		string CollectionID { get; set; }
		[Member(2)]
		int[] HostIDs { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IHost
	{
		/// <summary>
		/// HostID is the only member of IHost marked TemplateExposed.
		/// </summary>
		[Member(1)]
		[TemplateExposed]
		int HostID { get; set; }
		[Member(2)]
		IPAddress IPAddress { get; set; }
		[Member(3)]
		string HostName { get; set; }
		[Member(4)]
	    string AliasName { get; set; }
		/// <summary>
		/// PreferredName and FullDisplayName have no setter and no Member number, so they sit
		/// outside the numbered remoted members.
		/// </summary>
		string PreferredName { get; }
		string FullDisplayName { get; }
		string ToText();
		bool IsEmpty();
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public enum QualityCategoryPS
	{
		/// <summary>
		/// None is 0 and so the default. Values 4 to 8 are unused, so any range check or array
		/// index built on this enum must allow for Offline's explicit value.
		/// </summary>
		None = 0,
		Good = 1,
		Fair = 2,
		Poor = 3,
		Offline = 9
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IQualityTransitionPS
	{
		/// <summary>
		/// Pairs a start time and a period in seconds with the category that applies over that
		/// period.
		/// </summary>
		[Member(1)]
		DateTime StartTime { get; set; }
		[Member(2)]
		float PeriodSeconds { get; set; }
		[Member(3)]
		QualityCategoryPS Category { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IQualityMetricFactorPS
	{
		/// <summary>
		/// Holds a tolerance and good and bad multiples for one metric. IQualityDefPS holds one
		/// such set each for latency, packet loss and jitter.
		/// </summary>
		[Member(1)]
		float Tolerance { get; set; }
		[Member(2)]
		float GoodMultiple { get; set; }
		[Member(3)]
		float BadMultiple { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IQualityDefPS
	{
		/// <summary>
		/// The three factors use the concrete QualityMetricFactorPS type, not
		/// IQualityMetricFactorPS. Scores are floats, while the sample, dropout and ignore windows
		/// are ints in Msec.
		/// </summary>
		[Member(1)]
		int Id { get; set; }
		[Member(2)]
		string Name { get; set; }
		[Member(3)]
		QualityMetricFactorPS LatencyFactor { get; set; }
		[Member(4)]
		QualityMetricFactorPS PacketLossFactor { get; set; }
		[Member(5)]
		QualityMetricFactorPS JitterFactor { get; set; }
		[Member(6)]
		float WarningScore { get; set; }
		[Member(7)]
		float BadScore { get; set; }
		[Member(8)]
		int SampleSizeMsec { get; set; }
		[Member(9)]
		int DropoutSizeMsec { get; set; }
		[Member(10)]
		int IgnoreTimeAfterNoDataMsec { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IQualityEventPS
	{
		/// <summary>
		/// Latency and jitter are kept as totals with counts, so an average is the total divided by
		/// its count. For example, TotalLatency 120 with LatencyCount 4 gives 30. With a count of
		/// 0, float division yields infinity or NaN instead of throwing.
		/// </summary>
		[Member(1)]
		float TotalLatency { get; set; }
		[Member(2)]
		int LatencyCount { get; set; }
		[Member(3)]
		float TotalJitter { get; set; }
		[Member(4)]
		int JitterCount { get; set; }
		[Member(5)]
		int LostPacketCount { get; set; }
		[Member(6)]
		DateTime StartTime { get; set; }
		[Member(7)]
		float PeriodSeconds { get; set; }
		[Member(8)]
		float SampleSizeSeconds { get; set; }
		[Member(9)]
		float QualityScore { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IMagnetoConnectionInfo
	{
		/// <summary>
		/// Shares ConnectionState, an open session count and the last error message with
		/// ISentinelConnectionInfo; only this type adds a unique id.
		/// </summary>
		[Member(1)]
		MagHubClientConnectionState ConnectionState { get; set; }
		[Member(2)]
		int OpenMagnetoSessions { get; set; }
		[Member(3)]
		string LastConnectionErrorMessage { get; set; }
		[Member(4)]
		string MagnetoUniqueId { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISentinelConnectionInfo
	{
		[Member(1)]
		MagHubClientConnectionState ConnectionState { get; set; }
		[Member(2)]
		int OpenSentinelSessions { get; set; }
		[Member(3)]
		string LastConnectionErrorMessage { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISettingsChangedEventArgs
	{
		/// <summary>
		/// Names the collector and the configuration whose settings changed.
		/// </summary>
		[Member(1)]
		string CollectorID { get; set; }
		[Member(2)]
		string ConfigID { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ITrialChangedEventArgs
	{
		[Member(1)]
		bool Expired { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISummary : IDisposable
	{
		/// <remarks>Remoted</remarks>
		event Archive.NamedTraceHandler TraceHopEvent;
		/// <remarks>Remoted</remarks>
		event Archive.HostNameResolvedHandler HostNameResolved;
		/// <remarks>Remoted</remarks>
		event Archive.TargetHostChangedHandler TargetHostChanged;
		/// <remarks>Remoted</remarks>
		event ErrorReporting.SummaryChangedHandler SummaryChanged;
		/// <remarks>Remoted</remarks>
		event ErrorReporting.KeyValueHandler SummaryRenamed;
		/// <remarks>Remoted</remarks>
		event Archive.ConfigurationChangedHandler CollectorConfigurationChanged;
		/// <remarks>Remoted</remarks>
		event Archive.CollectorStatusHandler CollectorStatusChanged;
		/// <remarks>Remoted</remarks>
		event Archive.TraceIntervalChangedHandler CollectorTraceIntervalChanged;

		/// <summary>
		/// Identity members run 1 to 7, followed by mutators. SetConfigID has both a sync and an
		/// async form. AddHost and RemoveHost take a collector id and a host id, and
		/// RemoveAllHostsFromSession takes a session id.
		/// </summary>
		[Member(1)]
		string ContractID { get; set; }
		[Member(2)]
		List<ISummaryItem> Hosts { get; set; }
		[Member(3)]
		bool IsAllTargets { get; set; }
		[Member(4)]
		string UniqueID { get; set; }
		[Member(5)]
		string Name { get; set; }
		[Member(6)]
		int DbID { get; set; }
		[Member(7)]
		string ConfigurationID { get; set; }
		void SetConfigID(string configID);
		Task SetConfigIDAsync(string configID);
		void AddHost(string collectorID, int hostID);
		void RemoveHost(string collectorID, int hostID);
		void RemoveAllHostsFromSession(string sessionID);
		void SetName(string NewName);
		bool AnyRequireEntireDataAggregation();
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISummaryDetails : INotifyPropertyChanged
	{
		/// <summary>
		/// Carries the same identity and host list as ISummary, but numbered 1 to 6 in a different
		/// order. It adds Deletable and reports changes through INotifyPropertyChanged rather than
		/// ISummary's events.
		/// </summary>
		[Member(1)]
		bool IsAllTargets { get; set; }
		[Member(2)]
		string UniqueID { get; set; }
		[Member(3)]
		string Name { get; set; }
		[Member(4)]
		int DbID { get; set; }
		[Member(5)]
		string ConfigurationID { get; set; }
		[Member(6)]
		List<ISummaryItem> Hosts { get; set; }
		bool Deletable { get; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public enum SummaryChangeType
	{
		/// <summary>
		/// HostAdded is 0 and so the value of any unset SummaryChangeType.
		/// </summary>
		HostAdded = 0,
		HostRemoved = 1,
		CollectorPaused = 2,
		CollectorStarted = 3,
		HostUpdated = 4,
		HostIPChanged = 5
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IDataPointBucket
	{
		/// <remarks>Remoted</remarks>
		[Member(1)]
		long Period { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(2)]
		bool IsStartTrace { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(3)]
		float FirstLatency { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(4)]
        float AverageLatency { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(5)]
		int LatencyCount { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(6)]
		bool HasNotParticipating { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(7)]
		int LostPacketCount { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(8)]
		float Jitter { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(9)]
		int UnitNumber { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(10)]
		float LatencyMinimum { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(11)]
		float LatencyMaximum { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(12)]
		long RouteBitMask { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(13)]
		short RouteLength { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(14)]
		float[] RouteHostLatencies { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(15)]
		short[] RouteHostSentCount { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(16)]
		short[] RouteHostLostCount { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips the JsonIgnore members when serializing, so they never appear in
        /// JSON. MoreDetailAvailable has a setter but is still left out.
        /// </summary>
        [JsonIgnore]
        bool FirstIsNotParticipating { get; }

        [JsonIgnore]
        float LostPacketPc { get; }

        [JsonIgnore]
        bool HasData { get; }

        [JsonIgnore]
        bool MoreDetailAvailable { get; set; }
	}

	public enum RepeatAt
	{
		/// <summary>
		/// Never is 0 and the default. Unlike its neighbours, this enum carries no Contract
		/// attribute.
		/// </summary>
		Never = 0,
		Once = 1,
		Hourly = 2,
		Daily = 3,
		Weekdays = 4,
		Weekend = 5,
		Weekly = 6,
		Monthly = 7,
		Yearly = 8
	}
}

namespace Seldevel.Persistence
{
	// Callers' other names: Stopped = Archived.
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public enum SessionState
	{
		/// <summary>
		/// Active is 0 and so the default. WillDelete has the Display name "Will Delete", and
		/// Unknown comes last at 4.
		/// </summary>
		Active = 0,
		Pause = 1,
		Archived = 2,
		[Display(Name = "Will Delete")]
		WillDelete = 3,
        Unknown = 4
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public enum SessionPersistenceUpdateType
	{
		NewSessionPersisted = 0,
		SessionDeleted = 1
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISessionPersistenceUpdateArgs
	{
		/// <summary>
		/// Says whether the session named by SessionID was newly persisted or deleted.
		/// </summary>
		[Member(1)]
		SessionPersistenceUpdateType UpdateType { get; set; }
		[Member(2)]
		string SessionID { get; set; }
	}


}


namespace Seldevel.Model
{
	#region Interfaces

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IProgressInfo
	{
		/// <remarks>Remoted</remarks>
		event Archive.ProgressChangedHandler ProgressChanged;

		/// <summary>
		/// Only ContractID is numbered. LoaderID is get-only, Cancel is a plain method, and
		/// progress arrives through the ProgressChanged event.
		/// </summary>
		[Member(1)]
		string ContractID { get; set; }
		string LoaderID { get; }
		void Cancel();
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IProgressChangedEventArgs
	{
		[Member(1)]
		float ProgressPercent { get; set; }
		[Member(2)]
		string StatusMessage { get; set; }
	}

	#endregion
}


namespace Seldevel.Persistence
{
	// Callers' other names: SaveOnClose = PersistLocally; Temporary, NotSaving = AdHoc.
    /// <remarks>Remoted</remarks>
	[Contract(1)]
	public enum SessionPersistenceMode
	{
		/// <summary>
		/// PersistLocally is 0 and so the default, with the Display name "Kept"; AdHoc has the
		/// Display name "Will Discard".
		/// </summary>
		[Display(Name = "Kept")]
		PersistLocally = 0,
		[Display(Name = "Will Discard")]
		AdHoc = 1,
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISquadSession
	{
		/// <summary>
		/// Ties a session to its squad through SquadDbID; TraceInterval and RunningState are
		/// carried as plain ints.
		/// </summary>
		[Member(1)]
		int DbID { get; set; }
		[Member(2)]
		string SessionID { get; set; }
		[Member(3)]
		int SquadDbID { get; set; }
		[Member(4)]
		string ConfigID { get; set; }
		[Member(5)]
		int TraceInterval { get; set; }
		[Member(6)]
		int RunningState { get; set; }
		[Member(7)]
		string SentinelID { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISquad
	{
		/// <remarks>Remoted</remarks>
		[Member(1)]
		int DbID { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(2)]
		Guid Guid { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(3)]
		DateTime CreatedTimestamp { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(4)]
		string Description { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(5)]
		bool IsCurrentlyRunning { get; set; }
		/// <remarks>Remoted</remarks>
		[Member(6)]
		bool IsNewlyCreated { get; set; }
		/// <remarks>Remoted</remarks>
		bool Deletable { get; }
		/// <remarks>Remoted</remarks>
		bool HasDefaultDescription { get; }
		/// <remarks>Remoted</remarks>
		bool IsSentinelSquad { get; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISquadSummary
	{
		/// <remarks>Remoted</remarks>
		int DbID { get; set; }
		/// <remarks>Remoted</remarks>
		bool IsAllTargets { get; set; }
		/// <remarks>Remoted</remarks>
		Guid Guid { get; set; }
		/// <remarks>Remoted</remarks>
		int SquadDbID { get; set; }
		/// <remarks>Remoted</remarks>
		string Description { get; set; }
		/// <remarks>Remoted</remarks>
		List<ISquadSummaryEntry> Entries { get; set; }
	}

	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface ISquadSummaryEntry
	{
		/// <remarks>Remoted</remarks>
		int DbID { get; set; }
		/// <remarks>Remoted</remarks>
		int SummaryDbID { get; set; }
		/// <remarks>Remoted</remarks>
		int SquadDbID { get; set; }
		/// <remarks>Remoted</remarks>
		string SessionID { get; set; }
		/// <remarks>Remoted</remarks>
		int HostID { get; set; }
	}
}


namespace Seldevel.PacketGenerator
{
	/// <remarks>Remoted</remarks>
	[Contract(1)]
	public interface IPacketGenInfo
	{
		[Member(1)]
		string ID { get; set; }
		[Member(2)]
		string Name { get; set; }
		/// <summary>
		/// Attempts to classify a generated packet as ICMP, UDP, or TCP
		/// when we don't know the specific generator, because we're 
		/// looking at a remote packet, so we just guess based on these
		/// values. Only used by the UI right now.
		/// </summary>
		[Member(3)]
		GenericPacketType GenericPacketType { get; set; }
		[Member(4)]
		LicenseStatusMode RequiredLicenseMode { get; set; }
	}
}


namespace Seldevel.Settings
{
	#region Delegates

    /// <summary>
    /// Both settings callbacks pass the whole settings object to the subscriber.
    /// </summary>
    public delegate void GeneralSettingsChangedHandler(GeneralSettings genSettings);

    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

    /// <remarks>Remoted</remarks>
    public delegate string ReadResourceFileDelegate(string path, bool throwIfNotFound = true);
	#endregion


	#region Interfaces

	/// <remarks>Remoted</remarks>
	[Contract(1)]
    public interface ISharedSettings
    {
        /// <summary>
        /// Holds a description and two int latency levels, one for warn and one for critical.
        /// </summary>
        [Member(1)]
        string Description { get; set; }
        [Member(2)]
        int LatencyLevelWarn { get; set; }
        [Member(3)]
        int LatencyLevelCritical { get; set; }
    }

	/// <remarks>Remoted</remarks>
	[Contract(1)]
    public interface IBaseConfiguration
    {
        /// <summary>
        /// ISettingStorage.GetServerConfigurations returns an array of these, while
        /// GetServerConfiguration returns a full ServerConfiguration by ID.
        /// </summary>
        [Member(1)]
        string Name { get; set; }
        [Member(2)]
        string ID { get; set; }
        [Member(3)]
        ISharedSettings Shared { get; set; }
    }

	/// <remarks>Remoted</remarks>
	[Contract(1)]
    public interface IMetaStuff
    {
        /// <summary>
        /// Traits, Settings and Template are all strings. ISettingStorage returns one of these by
        /// UI type or by resource, and PacketGeneratorFactory returns one as well.
        /// </summary>
        [Member(1)]
        string Traits { get; set; }
        [Member(2)]
        string Settings { get; set; }
        [Member(3)]
        string Template { get; set; }
    }

	/// <remarks>Remoted</remarks>
	public interface ISettingStorage
	{
		/// <summary>
		/// Client and server settings each have a get and a save. Configurations, layouts, alert
		/// settings and the download folder have only getters here. GetClientLayout chooses a
		/// layout by LicenseStatusMode.
		/// </summary>
		ClientSettings GetClientSettings();
		void SaveClientSettings(ClientSettings settings);
		LayoutInfo GetClientLayout(LicenseStatusMode mode);
		void SaveServerSettings(ServerSettings settings);
		ServerSettings GetServerSettings();
		IMetaStuff GetServerMetaStuff(string metaUIType);
		IMetaStuff GetMetaStuff(string resource);
        ServerConfiguration GetServerConfiguration(string ID);
        ServerConfiguration CreateServerConfiguration();
        IBaseConfiguration[] GetServerConfigurations();
        string GetAlertSettings();
        MagHubClientSettings GetMagHubClientSettings();
        /// <summary>
        /// Returns true if the values changed
        /// </summary>
        bool UseMagHubConfigUrl(string configUrl);
        /// <summary>
        /// The save returns a MagHubClientSettings, so callers get an object back;
        /// ClearMaghubClientSettings returns a string.
        /// </summary>
        MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings);
        string ClearMaghubClientSettings();

        string GetDownloadFolder();

        ClientConfiguration GetClientConfiguration(string configID);
	}

	#endregion
}

