/*
 * Persists window layouts for a squad as JSON in one workspace file under the app data directory,
 * and runs two user flows: exporting the running squad with its layout to a diagnostics file, and
 * loading a workspace file and then reopening its saved trace and summary windows.
 * ReadWindowStates accepts two layout shapes and converts the older per-window array form through
 * GetOldLayout, while saving goes through ToJObject with one shared serializer. Separate helpers
 * place windows cascaded from the key window or centred, and read the login and full user names
 * from Foundation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PingPlotter.Mac;
using Seldevel.Persistence;
using Seldevel.ViewModel;
using App.Platform;
using AppShell;
using Controls;
using Ui;
using a;
using D;

namespace AlertLog.Views
{
	public static class LayoutPersistence
	{
		/// <summary>
		/// Recomputed on each read, so it follows AppHost.AppDataDirectory; the save and find
		/// methods below all use this one path.
		/// </summary>
		public static string LayoutFilePath {
			get {
				return Path.Combine (AppHost.AppDataDirectory, StringTable.GetString444 ());
			}
		}

		/// <summary>
		/// Keys are matched with ordinal comparison, and the first key is checked first, so it wins
		/// if both are present. The first key selects the older array form and the second the form
		/// that maps directly onto WindowStatesLayout. A null layout, or one with neither key,
		/// gives an empty layout rather than null.
		/// </summary>
		public static WindowStatesLayout ReadWindowStates (this WorkspaceState state)
		{
			if (state.Layout != null) {
				if (state.Layout.TryGetValue (StringTable.GetString445 (), StringComparison.Ordinal, out var layoutToken)) {
					return state.GetOldLayout ();
				} else if (state.Layout.TryGetValue (StringTable.GetString446 (), StringComparison.Ordinal, out layoutToken)) {
					return state.Layout.ToObject<WindowStatesLayout> ();
				}
			}
			return new WindowStatesLayout ();
		}

		/// <summary>
		/// Each array element is mapped onto the details type, and then its nested data object is
		/// populated over the same instance, so nested values override top-level ones. The window
		/// kind comes from a substring match on a type string. An element matching neither kind
		/// throws, which aborts the whole read.
		/// </summary>
		static WindowStatesLayout GetOldLayout (this WorkspaceState state)
		{
			var summaryWindows = new List<SummaryWindowDetails> ();
			var traceWindows = new List<TraceWindowDetails> ();
			var serializer = Newtonsoft.Json.JsonSerializer.CreateDefault ();
			var summaryWindowsArray = state.Layout [StringTable.GetString445 ()] as JArray;
			foreach (JObject windowJsonObject in summaryWindowsArray) {
				var windowType = windowJsonObject [StringTable.GetString447 ()].Value<string> (StringTable.GetString448 ());
				if (windowType.Contains (StringTable.GetString449 ())) {
					var windowData = windowJsonObject.ToObject<SummaryWindowDetails> ();
					var windowDataJsonObject = windowJsonObject [StringTable.GetString447 ()];
					serializer.Populate (windowDataJsonObject.CreateReader (), windowData);
					summaryWindows.Add (windowData);
				} else if (windowType.Contains (StringTable.GetString450 ())) {
					var windowData = windowJsonObject.ToObject<TraceWindowDetails> ();
					var windowDataJsonObject = windowJsonObject [StringTable.GetString447 ()];
					serializer.Populate (windowDataJsonObject.CreateReader (), windowData);
					traceWindows.Add (windowData);
				} else {
					throw new Exception (StringTable.GetString451 () + windowType);
				}
			}
			var layout = new WindowStatesLayout (){ SummaryWindows = summaryWindows.ToArray (), TraceWindows = traceWindows.ToArray ()};
			return layout;
		}

		/// <summary>
		/// Created on first use and shared by every ToJObject call; Auto writes a $type entry only
		/// where an object's runtime type differs from its declared type.
		/// </summary>
		static Lazy<Newtonsoft.Json.JsonSerializer> s_json = new Lazy<Newtonsoft.Json.JsonSerializer> (() => {
			var serializer = Newtonsoft.Json.JsonSerializer.CreateDefault ();
			serializer.TypeNameHandling = TypeNameHandling.Auto;
			return serializer;
		});

		public static JObject ToJObject (this WindowStatesLayout layout)
		{
			return JObject.FromObject (layout, s_json.Value);
		}

		/// <summary>
		/// Serializes the layout, pairs it with the squad in a new workspace state, and writes that
		/// to the shared layout file.
		/// </summary>
		public static void SaveWindowStates (ISquad currentSquad, WindowStatesLayout rootLayout)
		{
			var rootLayoutJson = rootLayout.ToJObject ();
			var workspaceState = WorkspaceState.Create (currentSquad, rootLayoutJson);
			workspaceState.Save (LayoutFilePath);
		}

		public static void SaveWorkspace (WorkspaceState workspaceState)
		{
			workspaceState.Save (LayoutFilePath);
		}

		public static WorkspaceState FindWorkspaceForSquad (ISquad squad)
		{
			// Errors passed to the callback are shown in the exception dialog.
			return WorkspaceState.FindForSquad (squad, LayoutFilePath, e => ExceptionReporter.Current.ShowExceptionDialog (e));
		}

		#region shareDiagnostics

		/// <summary>
		/// Because this is async void, no caller can observe failures. An
		/// OperationCanceledException ends quietly, and any other exception opens the exception
		/// dialog.
		/// </summary>
		public static async void ExportRunningSquadAsync ()
		{
			LoadingSheet loadingSheet = null;
			try {
				var squad = AppDelegate.PingServer().GetRunningSquad ();
				if (squad == null) {
					AlertDialog.ShowMessage (StringTable.CachedString886);
					return;
				}

				// Trailing dots are trimmed and each invalid file-name character becomes an
				// underscore, so "a/b." becomes "a_b" where '/' is invalid. A blank description
				// falls back to a default name.
				string description = squad.Description.TrimEnd ('.');
				if (string.IsNullOrWhiteSpace (description)) {
					description = StringTable.CachedString887;
				} else {
					foreach (char c in Path.GetInvalidFileNameChars ()) {
						description = description.Replace (c, '_');
					}
				}

				// 保存先としてファイル選択画面を表示
				var panel = new SaveFileDialog (StringTable.CachedString888, description + StringTable.GetString561 (), new string [] { StringTable.CachedString889 });
				string exportDiagnosticsFileName = await panel.PickPathAsync ();
				// The extension test ignores case. Trailing dots are removed before appending, so
				// "report." gets a single dot before the extension.
				if (!exportDiagnosticsFileName.EndsWith (StringTable.GetString561 (), StringComparison.OrdinalIgnoreCase)) {
					exportDiagnosticsFileName = exportDiagnosticsFileName.TrimEnd ('.') + StringTable.GetString561 ();
				}

				// The layout is captured before the sheet appears, so it reflects the windows open
				// at the moment of export.
				var layout = AppDelegate.GetWindowStatesLayout ().ToJObject ();
				loadingSheet = LoadingSheet.Show (true, StringTable.CachedString890 + exportDiagnosticsFileName, null);
				// Passing the sheet's token lets cancelling the sheet stop the export.
				await ReportExporter.ExportAsync (AppDelegate.PingServer (), squad, layout, exportDiagnosticsFileName, AppDelegate.CurrentLicense (), loadingSheet.CancelToken.Token);
			} catch (OperationCanceledException) {
			} catch (Exception e) {
				loadingSheet?.CancelToken.Cancel ();
				ExceptionReporter.Current.ShowExceptionDialog (e);
			} finally {
				// Runs on every path once the sheet exists, including success.
				loadingSheet?.CancelToken.Cancel ();
			}
		}
		#endregion

		/// <summary>
		/// A non-empty filename skips the file picker.
		/// </summary>
		public static async void RunWorkspaceAsync (string filename = null)
		{
			LoadingSheet loadingSheet = null;
			try {
				var openFilePicker = new FilePicker (new [] { StringTable.CachedString889, StringTable.CachedString892 }, StringTable.CachedString893, false, true, null);

				if (string.IsNullOrEmpty (filename)) {
					filename = await openFilePicker.PickFileAsync ();
				}

				// No gives false, Yes gives true, and Cancel gives null, which ends the flow
				// before anything loads. The chosen bool goes to WorkspaceLoader.LoadAsync.
				var extType = AlertDialog.ShowWithValueButtons<bool?> (
					StringTable.CachedString894,
					StringTable.CachedString895,
					NSAlertStyle.Informational,
					new NamedValue<bool?> [] {
						NamedValue<bool?>.Create (StringTable.GetOptionNoLabel (), false),
						NamedValue<bool?>.Create (StringTable.GetCancelLabel (), null),
						NamedValue<bool?>.Create (StringTable.GetOptionYesLabel (), true)
					}
				);

				if (extType == null) {
					return;
				}

				loadingSheet = LoadingSheet.Show (false, StringTable.CachedString896 + filename, null);
				WorkspaceSession openTask = null;
				try {
					// On WorkspaceCancelledException the sheet is cancelled and an informational
					// sheet shows on the main window. Its only button closes the alert and starts
					// a process for a string-table entry.
					openTask = await WorkspaceLoader.LoadAsync (AppDelegate.PingServer (), filename, extType.Value, e => ExceptionReporter.Current.ShowExceptionDialog (e));
				} catch (WorkspaceCancelledException) {
					loadingSheet.CancelToken.Cancel ();
					var alert = new NSAlert ();
					alert.MessageText = StringTable.CachedString897;
					alert.InformativeText = StringTable.CachedString898;
					alert.AddButton (StringTable.GetLearnMoreLabel ());
					alert.Buttons [0].Activated += (sender, args) => {
						alert.Window.Close ();
						Process.Start (StringTable.CachedString891);
					};
					alert.RunSheetModal (AppDelegate.GetMainWindowController ().Window);
					return;
				}

				var cancelToken = loadingSheet.CancelToken.Token;
				// If the sheet is cancelled while loading is still running, the cancellation is
				// forwarded to the load's progress source. Once loading has completed, the
				// callback does nothing.
				cancelToken.Register (() => {
					if (!openTask.Loading.Value.IsCompleted) {
						openTask.Progress.GetCancellationSource ().Cancel ();
					}
				});
				// Progress percent and log messages from the load update the sheet's bar and
				// title.
				openTask.Progress.AddProgressListener (new Archive.ProgressChangedHandler (args => loadingSheet.ProgressPercent = args.ProgressPercent));
				openTask.Progress.AddMessageListener (new Events.LogMessageHandler (title => loadingSheet.Title = title));

				// The loaded state is saved as the current workspace, and existing windows are
				// closed, before any saved windows are reopened.
				var loadState = await openTask.Loading.Value;
				SaveWorkspace (loadState.State);
				AppDelegate.CloseAllWindows ();

				if (loadState.Layout != null) {
					// Only visible trace windows reopen. For each saved host id, the host is
					// resolved and its tracker is fetched from the session state.
					foreach (var window in loadState.Layout.TraceWindows) {
						if (window.Details.IsVisible) {
							var traceWindow = AppDelegate.OpenTraceWindow (window.Source.Name, null, true);
							if (traceWindow != null) {
								foreach (var host in window.HostIds) {
									traceWindow.ViewModel.GetSessionState ().GetTracker (traceWindow.ViewModel.GetHostById (host), traceWindow.ViewModel.GetCollectorId ());
								}
							}
						}
					}

					// Summary windows are restored only in pro mode, and each reopened one gets
					// its saved collector-host pairs added in order.
					if (AppDelegate.CurrentLicense().IsProMode ()) {
						foreach (var window in loadState.Layout.SummaryWindows) {
							if (window.Details.IsVisible) {
								var summaryWindow = await AppDelegate.OpenSummaryWindowAsync (window.Source.Name, null);
								if (summaryWindow != null) {
									foreach (var (collector, host) in window.Hosts) {
										summaryWindow.ViewModel.AddCollectorHost (collector, host);
									}
								}
							}
						}
					}
				}
			} catch (OperationCanceledException) {
			} catch (Exception e) {
				loadingSheet?.CancelToken.Cancel ();
				ExceptionReporter.Current.ShowExceptionDialog (e);
			} finally {
				loadingSheet?.CancelToken.Cancel ();
			}
		}
	}

	public static class WindowPlacement
	{
		/// <summary>
		/// The key window must exist, differ from the target, be visible, be on a screen and be
		/// unoccluded. Frame.Bottom is Y plus height, which is the top edge in AppKit's bottom-up
		/// coordinates. For example, a key frame at x 100, y 200, height 400 gives the point (120,
		/// 580), which is 20 right of and 20 below its top-left.
		/// </summary>
		static CGPoint? TopLeftToCascade (NSWindow window)
		{
			var attachedSheet = NSApplication.SharedApplication.KeyWindow;
			if (attachedSheet != null && attachedSheet != window && attachedSheet.IsVisible && attachedSheet.Screen != null
				&& attachedSheet.OcclusionState.HasFlag (NSWindowOcclusionState.Visible)) {
				return new CGPoint (attachedSheet.Frame.X + 20, attachedSheet.Frame.Bottom - 20);
			} else {
				return null;
			}
		}

		/// <summary>
		/// Cascades from the key window when one qualifies; otherwise the window is centred on
		/// screen.
		/// </summary>
		public static void CenterWindow (this NSWindow window)
		{
			var topLeft = TopLeftToCascade (window);
			if (topLeft.HasValue) {
				window.SetFrameTopLeftPoint (topLeft.Value);
			} else {
				window.Center ();
			}
		}

		/// <summary>
		/// The cascade point is taken before runWindow runs and applied after it, so the placement
		/// uses the key window as it was beforehand.
		/// </summary>
		public static void RunAndRestorePlacement (this NSWindow window, System.Action runWindow)
		{
			var topLeft = TopLeftToCascade (window);
			runWindow ();
			if (topLeft.HasValue) {
				window.SetFrameTopLeftPoint (topLeft.Value);
			} else {
				window.Center ();
			}
		}
	}

	public static class UserIdentity
	{
		/// <summary>
		/// Binds Foundation's C functions directly; each returns a pointer to an NSString.
		/// </summary>
		[DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSFullUserName")]
		static extern IntPtr NSFullUserName ();

		[DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint = "NSUserName")]
		static extern IntPtr NSUserName ();

		public static string FullUserName {
			get {
				var ptr = NSFullUserName ();
				// The pointer is wrapped as a managed NSString and then converted to a .NET
				// string.
				var nsobject = Runtime.GetNSObject (ptr) as NSString;

				return nsobject.ToString ();
			}
		}

		public static string UserName {
			get {
				var ptr = NSUserName ();
				var nsobject = Runtime.GetNSObject (ptr) as NSString;

				return nsobject.ToString ();
			}
		}
	}
}
