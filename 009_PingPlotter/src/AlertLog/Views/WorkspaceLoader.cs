using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Annotations;
using Newtonsoft.Json.Linq;
using PingPlotter.Mac;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace AlertLog.Views
{
	/// <summary>
	/// Opens a workspace file that <see cref="ReportExporter"/> wrote: a new squad of its description, its sessions loaded
	/// into the engine (and the session storage), tracing again when asked, its summaries made anew, and its window layout
	/// pointed at them.
	/// </summary>
	public static class WorkspaceLoader
	{
		/// <exception cref="WorkspaceCancelledException">The file is not a workspace.</exception>
		public static async Task<WorkspaceSession> LoadAsync(IPingServer pingServer, string path, bool startTracing, Action<Exception> onError)
		{
			ZipArchive zip;
			JObject manifest;
			try
			{
				zip = new ZipArchive(new MemoryStream(await File.ReadAllBytesAsync(path)));
				ZipArchiveEntry entry = zip.GetEntry(ReportExporter.ManifestEntry) ?? throw new InvalidDataException();
				using (var reader = new StreamReader(entry.Open()))
					manifest = JObject.Parse(await reader.ReadToEndAsync());
			}
			catch (InvalidDataException)
			{
				throw new WorkspaceCancelledException();
			}
			var session = new WorkspaceSession();
			session.Loading = new Lazy<Task<WorkspaceLoadState>>(() => Task.Run(() => OpenAsync(pingServer, zip, manifest, startTracing, onError, session.Progress)));
			return session;
		}

		private static async Task<WorkspaceLoadState> OpenAsync(IPingServer pingServer, ZipArchive zip, JObject manifest, bool startTracing, Action<Exception> onError, ProgressReporter progress)
		{
			CancellationToken token = progress.GetCancellationSource().Token;
			ISquad squad = await pingServer.StartNewSquad(manifest.Value<string>("Description"));

			// The sessions, by their ids in the file: the collectors loaded and their own session ids.
			var collectors = new Dictionary<string, ICollector>();
			ZipArchiveEntry[] files = zip.Entries.Where(entry => entry.Name.EndsWith(ReportExporter.SessionExtension, StringComparison.Ordinal)).ToArray();
			for (int i = 0; i < files.Length; i++)
			{
				token.ThrowIfCancellationRequested();
				progress.ReportProgress(new ProgressChangedEventArgs { ProgressPercent = 100f * i / files.Length, StatusMessage = "Loading " + files[i].Name });
				try
				{
					var pp2 = new MemoryStream();
					using (Stream entry = files[i].Open())
						await entry.CopyToAsync(pp2, token);
					ICollector collector = pingServer.GetCollectorByID(pingServer.LoadPP2(pp2.ToArray(), null, -1, true, null, null, true));
					collectors[Path.GetFileNameWithoutExtension(files[i].Name)] = collector;
					if (startTracing)
						collector.Start();
				}
				catch (Exception e) when (!(e is OperationCanceledException))
				{
					onError(e);
				}
			}

			var layout = new WorkspaceLayout();
			var summaryIds = new Dictionary<string, string>();
			foreach (JObject summary in manifest["Summaries"] ?? new JArray())
			{
				string uniqueId = summary.Value<bool>("IsAllTargets") ? pingServer.GetAllTargetsSummary()?.UniqueID : pingServer.CreateNewSummary(summary.Value<string>("Name")).UniqueID;
				summaryIds[summary.Value<string>("UniqueID")] = uniqueId;
				layout.SummaryWindows.Add(new WorkspaceWindow
				{
					Source = new WorkspaceSource { Name = uniqueId },
					Hosts = summary.Value<bool>("IsAllTargets") ? new List<(string, int)>() : summary["Hosts"]
						.Where(host => collectors.ContainsKey(host.Value<string>("SessionID") ?? string.Empty))
						.Select(host => (collectors[host.Value<string>("SessionID")].CollectorID, host.Value<int>("HostID"))).ToList()
				});
			}

			// The layout of the new squad: the windows of what was loaded, pointed at its new ids; the others are not shown.
			WindowStatesLayout windows = manifest["Layout"]?.ToObject<WindowStatesLayout>() ?? new WindowStatesLayout();
			foreach (TraceWindowDetails details in windows.TraceWindows)
			{
				bool loaded = collectors.TryGetValue(details.SessionID ?? string.Empty, out ICollector collector);
				details.SessionID = loaded ? collector.SessionID : null;
				layout.TraceWindows.Add(new WorkspaceWindow { Details = { IsVisible = loaded }, Source = new WorkspaceSource { Name = details.SessionID }, HostIds = details.TimeGraphHostIDs });
			}
			foreach (SummaryWindowDetails details in windows.SummaryWindows)
			{
				details.SummaryUniqueID = summaryIds.TryGetValue(details.SummaryUniqueID ?? string.Empty, out string uniqueId) ? uniqueId : null;
				layout.SummaryWindows.Where(window => window.Source.Name == uniqueId && uniqueId != null).ToList().ForEach(window => window.Details.IsVisible = true);
			}
			progress.ReportProgress(new ProgressChangedEventArgs { ProgressPercent = 100f });
			return new WorkspaceLoadState { State = WorkspaceState.Create(squad, JObject.FromObject(windows)), Layout = layout };
		}
	}

	/// <summary>An opening workspace: its loading, which starts when first asked for, and its progress (cancel through it).</summary>
	public class WorkspaceSession
	{
		public ProgressReporter Progress { get; } = new ProgressReporter();

		public Lazy<Task<WorkspaceLoadState>> Loading { get; set; }
	}

	/// <summary>An opened workspace: the layout saved for its squad and the windows to open.</summary>
	public class WorkspaceLoadState
	{
		public WorkspaceState State { get; set; }

		public WorkspaceLayout Layout { get; set; }
	}

	public class WorkspaceLayout
	{
		public List<WorkspaceWindow> TraceWindows { get; } = new List<WorkspaceWindow>();

		public List<WorkspaceWindow> SummaryWindows { get; } = new List<WorkspaceWindow>();
	}

	/// <summary>
	/// A window of an opened workspace: whether to show it, what it shows (a trace's session id, a summary's unique id) and
	/// its hosts (a trace window's time graphs; a summary's rows, by collector id and host id).
	/// </summary>
	public class WorkspaceWindow
	{
		public WorkspaceWindowDetails Details { get; } = new WorkspaceWindowDetails();

		public WorkspaceSource Source { get; set; }

		public List<int> HostIds { get; set; } = new List<int>();

		public List<(string, int)> Hosts { get; set; } = new List<(string, int)>();
	}

	public class WorkspaceWindowDetails
	{
		public bool IsVisible { get; set; }
	}

	public class WorkspaceSource
	{
		public string Name { get; set; }
	}

	/// <summary>The file is not a workspace: nothing was opened.</summary>
	public class WorkspaceCancelledException : Exception
	{
	}
}
