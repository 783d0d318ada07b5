using System;
using System.Collections.Generic;
using Seldevel.Model;
using Seldevel.Persistence;

namespace AlertClient
{
	/// <summary>
	/// What the engine (CloudConnectHost) asks of a collector besides ICollector.
	/// </summary>
	public partial class CallSession
	{
		/// <summary>
		/// Files an export of the session made, kept until the export is done.
		/// </summary>
		public readonly List<string> ExportFiles = new List<string>();

		/// <summary>
		/// The session as the cloud reports show it: the last sample set taken, and the end of what the storage keeps.
		/// </summary>
		public ICloudConnectSessionInfo GetCloudConnectSessionInfo(DateTime persistedEnd)
		{
			return new CloudConnectSessionInfo
			{
				OriginalTarget = OriginalTarget,
				SessionUniqueID = SessionID,
				LastSampleSetCollectedDateTime = SampleSet.LastSampleTime,
				LastSampleSetPersistedDateTime = persistedEnd,
				Status = Mode
			};
		}

		/// <summary>
		/// True when the collector serves the stored session.
		/// </summary>
		public bool CheckForAdHocAlreadyExists(ISessionSnapshot snapshot)
		{
			return snapshot.SessionID == SessionID;
		}
	}
}
