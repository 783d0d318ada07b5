/*
 * Handles session file input and output for the trace window. It loads saved sessions and remote
 * traces, and exports trace data as a session file, CSV text, or an AppleScript run with data and
 * image file paths. Loading paths call Session() to clear the current collector, get a collector
 * from a loader, then LoadCollectorAsync attaches it, reloads settings and raises a status event.
 * Cancelled dialogs throw OperationCanceledException, which is swallowed; other errors go to
 * ExceptionReporter.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using a;
using App.Platform;
using AppKit;
using AppShell;
using c;
using Controls;
using Foundation;
using LocalizationResources;
using PingPlotter.Mac;
using Ui;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ImportExport;

namespace Menus
{
	using Strings = LocalizationResources.Strings;
	public partial class TraceWindowController
	{
		/// <summary>
		/// While a collector is running, result 0 returns and result 1 passes the file to OpenFile.
		/// Any other result detaches the current collector and loads the file here, as the case
		/// without a running collector does.
		/// </summary>
		protected override async void OnTargetInputChanged(string file)
		{
			if (ViewModel.HasCollector
				&& ViewModel.IsRunning2)
			{
				CancellationTokenSource tokenSource =
					new CancellationTokenSource();
				string message =
					String.Concat(
						StringTable.CachedString965(),
						file
					);

				int result = await AlertDialog.ShowSheetWithButtonsAsync<int>(
					Window,
					tokenSource,
					NSAlertStyle.Informational,
					AppDelegate.BundleVersion(),
					message,
					new NamedValue<int>[]
					{
						NamedValue<int>.Create(StringTable.K(), 0),
						NamedValue<int>.Create(StringTable.CachedString966(), 1),
						NamedValue<int>.Create(StringTable.CachedString967(), 2)
					}
				);

				if (result == 0)
				{
					return;
				}

				if (result == 1)
				{
					AppDelegate.Instance()
						.OpenFile(
							null,
							file
						);
					return;
				}

				Session();
			}

			ShowFreeWareBanner(file);
		}

		/// <summary>
		/// Like ApplyCollector, but it awaits the status asynchronously and skips SetTraceInterval
		/// and DeactivateContent.
		/// </summary>
		private async Task LoadCollectorAsync(ICollector collector)
		{
			ViewModel.AttachAndStart(collector);
			ReloadSettings();
			if (ViewModel.GetCollector() == null)
			{
				return;
			}

			CollectorStatus status = await ViewModel.GetCollector()
				.GetStatusAsync();
			OnCollectorStatusChanged(new CollectorStatusEventArgs
			{
				NewStatus = status,
				CollectorID = ViewModel.GetCollector().CollectorID
			});
		}

		/// <summary>
		/// Loads a session from a file.
		/// </summary>
		/// <param name="file">The file to load.</param>
		public async void ShowFreeWareBanner(string file)
		{
			try
			{
				try
				{
					Session();
					ICollector sessionReplayCollector =
						await Controls.CollectorLoader.LoadCollectorAsync(Window, file);
					// Because of ConfigureAwait(false), the RefreshHostRecord call that follows
					// may run off the main thread.
					await LoadCollectorAsync(sessionReplayCollector)
						.ConfigureAwait(false);
					ViewModel.RefreshHostRecord();
				}
				catch (CrcValidationFailedException)
				{
					ModalHost dialog = new ModalHost();
					dialog.Show();
				}
				catch (OperationCanceledException)
				{
					// Thrown when the user presses the cancel button.
				}
				catch (Exception err)
				{
					ExceptionReporter.Current
						.RecordException(err);
					// Records the real error, then throws a general one that names the file type.
					// The outer catch shows it. Example: "trace.pp2" gives "PP2". A file with no
					// extension makes Remove throw, and the outer catch reports that instead.
					throw new Exception(
						string.Concat(
							StringTable.CachedString968(),
							Path.GetExtension(file)
								.ToUpper()
								.Remove(0, 1),
							StringTable.CachedString969()
						)
					);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Current
					.ShowExceptionDialog(e);
			}
		}

		/// <summary>
		/// Same load pattern as ShowFreeWareBanner. Errors are shown as they are, without a wrapped
		/// message.
		/// </summary>
		public async void ImportRemoteTrace(string url)
		{
			try
			{
				Session();
				ICollector sessionReplayCollector =
					await AlertLog.Views.CollectorLoader.LoadCollector(Window, url);
				await LoadCollectorAsync(sessionReplayCollector)
					.ConfigureAwait(false);
				ViewModel.RefreshHostRecord();
			}
			catch (CrcValidationFailedException)
			{
				ModalHost dialog = new ModalHost();
				dialog.Show();
			}
			catch (OperationCanceledException)
			{
				// Thrown when the user presses the cancel button.
			}
			catch (Exception err)
			{
				ExceptionReporter.Current
					.ShowException(err, false, Window, null, null);
			}
		}

		/// <summary>
		/// Writes the trace data and a PNG to a new temp folder and runs an AppleScript built from
		/// a template with the escaped target and paths. The files and folder are deleted afterward
		/// in every case.
		/// </summary>
		public async void TargetService()
		{
			string tempFolder = Path.GetTempPath()
				+ Guid.NewGuid().ToString()
				+ Path.DirectorySeparatorChar.ToString();

			Directory.CreateDirectory(tempFolder);
			string dataFilePath = tempFolder + StringTable.CachedString970();
			string imageFilePath = tempFolder + StringTable.CachedString971();

			try
			{
				FileStream fileStream = new FileStream(
					dataFilePath,
					FileMode.Create
				);

				// -1 and the two default dates are passed the same way SaveTraceFileAsync does for
				// a fresh collector.
				await ViewModel.SaveTraceDataAsync(
					fileStream,
					-1,
					new DateTime(),
					new DateTime()
				);

				fileStream.Flush();
				fileStream.Dispose();
				fileStream = new FileStream(
					imageFilePath,
					FileMode.Create
				);

				TraceImageExporter.ExportPng(
					this,
					fileStream
				);
				fileStream.Flush();

				string source =
					String.Format(
						StringTable.CachedString972(),
						EscapeAppleScriptText(ViewModel.GetOriginalTarget()),
						EscapeAppleScriptText(dataFilePath),
						EscapeAppleScriptText(imageFilePath)
					);

				NSAppleScript script = new NSAppleScript(source);
				script.ExecuteAndReturnError(out NSDictionary error);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowException(ex, false, Window, null, null);
			}
			finally
			{
				File.Delete(dataFilePath);
				File.Delete(imageFilePath);
				Directory.Delete(tempFolder);
			}
		}

		/// <summary>
		/// Doubles backslashes before escaping quotes, so the backslash added for a quote is not
		/// doubled again. Example: a"b\c becomes a\"b\\c. Null gives null.
		/// </summary>
		private static string EscapeAppleScriptText(string value)
		{
			return value?.Replace("\\", "\\\\")
				.Replace("\"", "\\\"");
		}

		/// <summary>
		/// A true argument saves the full trace data; false exports it. The stream is disposed and
		/// the loading sheet cancelled even when saving fails.
		/// </summary>
		public async Task SaveTraceFileAsync(
			bool savingFreshCollector
		)
		{
			try
			{
				SaveFileDialog fileDialog = new SaveFileDialog(
					Strings.PP2FileDialogSaveTitle,
					ViewModel.GetGeneralSettings()
						.PreferredName,
					new[] {StringTable.CachedString948()}
				);

				string filepath = await fileDialog.PickPathAsync();
				FileStream fileStream =
					new FileStream(
						filepath,
						FileMode.Create
					);

				LoadingSheet loadingSheet =
					LoadingSheet.Show(true, StringTable.CachedString973(), Window);

				try
				{
					if (savingFreshCollector)
					{
						await ViewModel.SaveTraceDataAsync(
					fileStream,
					-1,
							new DateTime(),
							new DateTime()
						);
					}
					else
					{
						await ViewModel.ExportTraceDataAsync(
							fileStream);
					}
				}
				finally
				{
					fileStream.Dispose();
					loadingSheet.CancelToken.Cancel();
				}
			}
			catch (OperationCanceledException)
			{
				// Thrown when the user presses the cancel button.
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowException(
						ex,
						false,
						Window,
						null,
						null
					);
			}
		}

		/// <summary>
		/// Exports CSV. The range starts as the timer's resolved range in ticks. An existing file
		/// is truncated.
		/// </summary>
		public async void SessionOptions()
		{
			try
			{
				SampleRange range = new SampleRange();
				range.Start = (((Events.SessionBase)ViewModel).Timer.ResolvedStart
					.Ticks);
				range.End = (((Events.SessionBase)ViewModel).Timer.ResolvedEnd
					.Ticks);

				ExportOptionsDialog.ExportOptions exportOptions =
					await ExportOptionsDialog.ShowExportOptions(Window, range);

				SaveFileDialog fileDialog = new SaveFileDialog(
					Strings.TextFileExportSaveDialogTitle,
					ViewModel.GetGeneralSettings()
						.PreferredName,
					new[] {StringTable.CachedString974()}
				);

				string filepath = await fileDialog.PickPathAsync();
				using FileStream fileStream = new FileStream(
					filepath,
					File.Exists(filepath)
						? FileMode.Truncate
						: FileMode.Create
				);

				// If the focus range is not chosen, the whole data range is exported instead.
				if (!exportOptions.GetUseFocusRange())
				{
					IDateTimeRange timeRange = ViewModel.GetDataRange();
					range.Start = timeRange.Start.Ticks;
					range.End = timeRange.End.Ticks;
				}

				ViewModel.WriteCsv(
					fileStream,
					exportOptions.GetUseWideFormat(),
					exportOptions.GetDateFormat(),
					range.Start,
					range.End
				);
			}
			catch (OperationCanceledException)
			{
				// Thrown when the user presses the cancel button.
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowException(ex, false, Window, null, null);
			}
		}
	}
}
