using System;
using System.Reflection;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
{
	/// <summary>
	/// Server settings changed: a collector's configuration (its ids given) or the settings pages' changes (none given).
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class SettingsChangedEventArgs : ISettingsChangedEventArgs
	{
		public string CollectorID { get; set; }
		public string ConfigID { get; set; }
	}

	/// <summary>
	/// A collector finished a trace; the engine sends them in batches.
	/// </summary>
	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class BatchTraceCompleteArgs : IBatchTraceCompleteArgs
	{
		public string CollectorID { get; set; }
		public DateTime TraceDate { get; set; }
	}

	[Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class CloudConnectSessionInfo : ICloudConnectSessionInfo
	{
		public string OriginalTarget { get; set; }
		public DateTime LastSampleSetPersistedDateTime { get; set; }
		public DateTime LastSampleSetCollectedDateTime { get; set; }
		public string SessionUniqueID { get; set; }
		public long HubSessionID { get; set; }
		public long LastSampleSetDbId { get; set; }
		public CollectorMode Status { get; set; }
	}
}
