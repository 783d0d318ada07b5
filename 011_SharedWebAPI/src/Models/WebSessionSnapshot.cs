/*
 * Carries a session snapshot in a web-facing form, with the source's time values turned into
 * Unix-time longs and its target address turned into a string. The mapping constructor copies
 * fields from a persistence ISessionSnapshot and marks the result as ingested. The parameterless
 * constructor leaves every property at its default for the caller to fill. Each property is a
 * plain get/set over a field, with no checks.
 */
using System.Reflection;
using Seldevel.Utils;

namespace SharedWebAPI.Models
{
    [Obfuscation(ApplyToMembers = true)]
    public class WebSessionSnapshot
    {
        /// <summary>
        /// Gives IsIngested false, strings null, and numbers and enums zero.
        /// </summary>
        public WebSessionSnapshot()
        {
        }

        /// <summary>
        /// A null snapshot throws NullReferenceException on the first read, so no object is built.
        /// </summary>
        public WebSessionSnapshot(Seldevel.Persistence.ISessionSnapshot snapshot)
        {
            SessionID = snapshot.SessionID;
            // ToUnixTime from Seldevel.Utils turns each time value into a long. The unit is
            // whatever that helper uses, so compare these values only with others it produced.
            StartTime = snapshot.StartTime.ToUnixTime();
            EndTime = snapshot.EndTime.ToUnixTime();
            TargetDescription = snapshot.TargetDescription;
            // The value is stored as text via ToString, so only its string form reaches the web
            // model.
            TargetIP = snapshot.TargetIP.ToString();
            TargetName = snapshot.TargetName;
            PersistenceMode = snapshot.PersistenceMode;
            AdHocLoadCycles = snapshot.AdHocLoadCycles;
            SampleCount = snapshot.SampleCount;
            OriginalTarget = snapshot.OriginalTarget;
            State = snapshot.State;
            DynamicDnsMode = snapshot.DynamicDnsMode;
            SentinelID = snapshot.SentinelID;
            HubSentinelID = snapshot.HubSentinelID;
            HubSessionID = snapshot.HubSessionID;
            CollectorMode = snapshot.CollectorMode;
            MagnetoID = snapshot.MagnetoID;
            // This is the only place that sets the flag, so objects built with the parameterless
            // constructor report false until a caller sets it.
            IsIngested = true;
        }

        /// <summary>
        /// Whether the engine holds the session (every session of a self-hosted engine).
        /// </summary>
        public bool IsIngested { get; set; }

        string sessionID;
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        long startTime;
        public long StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        long endTime;
        public long EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        string targetDescription;
        public string TargetDescription
        {
            get { return targetDescription; }
            set { targetDescription = value; }
        }

        string targetIP;
        public string TargetIP
        {
            get { return targetIP; }
            set { targetIP = value; }
        }

        string targetName;
        public string TargetName
        {
            get { return targetName; }
            set { targetName = value; }
        }

        /// <summary>
        /// The enum values are copied as the same persistence and controller enum types, so their
        /// numeric values follow those types' definitions.
        /// </summary>
        Seldevel.Persistence.SessionPersistenceMode persistenceMode;
        public Seldevel.Persistence.SessionPersistenceMode PersistenceMode
        {
            get { return persistenceMode; }
            set { persistenceMode = value; }
        }

        int adHocLoadCycles;
        public int AdHocLoadCycles
        {
            get { return adHocLoadCycles; }
            set { adHocLoadCycles = value; }
        }

        long sampleCount;
        public long SampleCount
        {
            get { return sampleCount; }
            set { sampleCount = value; }
        }

        string originalTarget;
        public string OriginalTarget
        {
            get { return originalTarget; }
            set { originalTarget = value; }
        }

        Seldevel.Persistence.SessionState state;
        public Seldevel.Persistence.SessionState State
        {
            get { return state; }
            set { state = value; }
        }

        Seldevel.Controller.DynamicDnsMode dynamicDnsMode;
        public Seldevel.Controller.DynamicDnsMode DynamicDnsMode
        {
            get { return dynamicDnsMode; }
            set { dynamicDnsMode = value; }
        }

        string sentinelID;
        public string SentinelID
        {
            get { return sentinelID; }
            set { sentinelID = value; }
        }

        /// <summary>
        /// Unlike SentinelID, the hub IDs are longs, and each one is copied separately from the
        /// source.
        /// </summary>
        long hubSentinelID;
        public long HubSentinelID {
            get { return hubSentinelID; }
            set { hubSentinelID = value; }
        }

        /// <summary>
        /// The mapping constructor does not copy this one, so it stays null until a caller sets it.
        /// </summary>
        string sentinelName;
        public string SentinelName {
            get { return sentinelName; }
            set { sentinelName = value; }
        }

        long hubSessionID;
        public long HubSessionID {
            get { return hubSessionID; }
            set { hubSessionID = value; }
        }

        Seldevel.Controller.CollectorMode collectorMode;
        public Seldevel.Controller.CollectorMode CollectorMode
        {
            get { return collectorMode; }
            set { collectorMode = value; }
        }

        string magnetoID;
        public string MagnetoID
        {
            get { return magnetoID; }
            set { magnetoID = value; }
        }

        /// <summary>
        /// Like SentinelName, this is left null by the mapping constructor.
        /// </summary>
        string cloudConnectAccountId;
        public string CloudConnectAccountId
        {
            get { return cloudConnectAccountId; }
            set { cloudConnectAccountId = value; }
        }
    }
}
