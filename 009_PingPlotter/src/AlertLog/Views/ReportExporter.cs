using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;

namespace AlertLog.Views
{
	/// <summary>
	/// Writes the running squad as a workspace file (.ppw, a zip): each target's session as "&lt;session id&gt;.pp2" and
	/// <see cref="ManifestEntry"/>, which holds the squad's description, the window layout and the summaries (their rows by
	/// session id and host id). <see cref="WorkspaceLoader"/> opens it.
	/// </summary>
	public static class ReportExporter
	{
		public const string ManifestEntry = "workspace.json";
		public const string SessionExtension = ".pp2";

		public static async Task ExportAsync(IPingServer pingServer, ISquad squad, JObject layout, string path, ILicense license, CancellationToken token)
		{
			ICollectorSessionData[] sessions = pingServer.GetCollectorSessionData();
			var manifest = new JObject
			{
				["Description"] = squad.Description,
				["Layout"] = layout,
				["Summaries"] = new JArray(pingServer.GetAllSummaryDetails().Select(summary => new JObject
				{
					["UniqueID"] = summary.UniqueID,
					["Name"] = summary.Name,
					["IsAllTargets"] = summary.IsAllTargets,
					["Hosts"] = new JArray((summary.Hosts ?? Enumerable.Empty<ISummaryItem>())
						.Select(item => new JObject { ["SessionID"] = sessions.FirstOrDefault(s => s.CollectorID == item.CollectorID)?.SessionID, ["HostID"] = item.HostID }))
				}))
			};
			using (var file = File.Create(path))
			using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
			{
				foreach (ICollectorSessionData session in sessions)
				{
					token.ThrowIfCancellationRequested();
					byte[] pp2 = await pingServer.SavePP2(session.CollectorID, default, default, -1, license.EffectiveMode);
					using (Stream entry = zip.CreateEntry(session.SessionID + SessionExtension).Open())
						await entry.WriteAsync(pp2, 0, pp2.Length, token);
				}
				using (var writer = new StreamWriter(zip.CreateEntry(ManifestEntry).Open()))
					await writer.WriteAsync(manifest.ToString());
			}
		}
	}
}
