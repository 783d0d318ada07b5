using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppShell;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.ViewModel;
using Ui;

namespace Menus
{
	/// <summary>
	/// A summary window: a row for each of the summary's hosts, traced on the summary's configuration (Pro mode only,
	/// as AppDelegate.CreateSummaryAsync checks). Its view model is the summary's session, Annotations.LocalContext.
	/// </summary>
	public class SummaryWindowController : TraceWindowController2
	{
		[Obfuscation(Exclude = true)]
		public Annotations.LocalContext ViewModel
		{
			get => (Annotations.LocalContext)Session();
			set => SetSession(value);
		}

		public SummaryWindowController(ISummary summary)
		{
			ViewModel = new Annotations.LocalContext(AppDelegate.PingServer(), summary, DisplayOptions, AppDelegate.GeneralSettings(), AppDelegate.SummaryGrid(), !AppDelegate.LicenseService().GetCurrent().IsFreeMode());
			ViewModel.Timer.Span = DisplayOptions.FocusPeriod;
			ViewModel.Timer.Tolerance = DisplayOptions.GraphPeriod;
			ViewModel.Timer.IsActive = true;
			Initialize(GridType.Summary);
			Window.Title = GetWindowTitle();
			ViewModel.RowsChanged += ShowRows;
			ViewModel.FollowSummary();
		}

		/// <summary>The summary's rows into the grid: the changed ones added or updated, those gone taken out.</summary>
		private void ShowRows(int rowCount, Dictionary<int, Events.RouteHostEntry> changed, float peakLatency, bool isIdle)
		{
			BeginInvokeOnMainThread(() =>
			{
				List<Events.RouteHostEntry> rows = ViewModel.GetRows();
				foreach (Events.RouteHostEntry gone in GridTableView().Rows.Select(row => row.GetRowData()).Where(row => !rows.Contains(row)).ToList())
				{
					GridTableView().RemoveRow(gone);
				}
				foreach (Events.RouteHostEntry row in changed.Values)
				{
					GridTableView().AddRow(row, peakLatency).UpdateRow(row);
				}
				GridTableView().UpdateMaxLatency(peakLatency);
			});
		}

		/// <summary>Waits, looking every pollMilliseconds, until the summary has hosts or timeoutMilliseconds have passed.</summary>
		public async Task WaitForEntriesAsync(int pollMilliseconds, int timeoutMilliseconds)
		{
			for (int waited = 0; ViewModel.GetEntries().Count == 0 && waited < timeoutMilliseconds; waited += pollMilliseconds)
			{
				await Task.Delay(pollMilliseconds);
			}
		}

		/// <summary>Traces the address on the engine's default configuration and adds its target to the summary as a row.</summary>
		public async Task AddRowAsync(System.Net.IPAddress address)
		{
			string collectorId = await AppDelegate.PingServer().CreateNewTraceAsync(address.ToString(), address, null, AppDelegate.PingServer().GetDefaultConfigID(), AppDelegate.PingServer().GetDefaultTraceInterval(), null, true);
			ICollector collector = await AppDelegate.PingServer().GetCollectorByIDAsync(collectorId);
			await ViewModel.AddHost(collectorId, collector.TargetHost.HostID);
		}

		public override string GetWindowTitle()
		{
			return ViewModel.GetSummary().Name;
		}

		public override void ReloadSettings()
		{
			string id = ViewModel.GetName();
			ClientConfiguration settings = AppDelegate.SettingsStore().GetClientConfiguration(string.IsNullOrEmpty(id) ? AppDelegate.PingServer().GetDefaultConfigID() : id);
			if (settings != null)
			{
				DisplayOptions.CopyFrom(settings.DisplaySettings);
			}
			RefreshAll();
			Window.Title = GetWindowTitle();
		}

		/// <summary>The control panel's Reset item: clears the grid's results.</summary>
		protected override void HandleMenuCommand(object sender, EventArgs e)
		{
			GridTableView().Reset();
		}

		/// <summary>The control panel's Close item.</summary>
		protected override void HandleMenuAction(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>A summary has no collector of its own whose state the control panel follows.</summary>
		public override void ActivateContent()
		{
		}

		public override void DeactivateContent()
		{
		}

		public SummaryWindowDetails GetWindowDetails()
		{
			return new SummaryWindowDetails
			{
				SummaryUniqueID = ViewModel.GetUniqueID(),
				WindowPosition = AppDelegate.EnsureMinimumSize(RectExtensions.ToSeldevelRect(Window.Frame)),
				SplitterBarLocation = Window.ContentView.TimeGraphSplitterSize,
				ColumnDisplayStates = GridTableView().GetColumnDisplayStates(),
				TimeGraphViewPeriod = SessionOptions().Tolerance
			};
		}

		public void RestoreWindowDetails(SummaryWindowDetails details)
		{
			Window.SetFrame(RectExtensions.ToCGRect(AppDelegate.EnsureMinimumSize(details.WindowPosition)), true);
			Window.ContentView.HiddenTimeGraphSplitterSize = details.SplitterBarLocation;
			GridTableView().ApplyColumnDisplayStates(details.ColumnDisplayStates);
			if (details.TimeGraphViewPeriod != default(TimeSpan) && !AppDelegate.CurrentLicense().IsFreeMode())
			{
				SessionOptions().Tolerance = details.TimeGraphViewPeriod;
			}
		}
	}
}
