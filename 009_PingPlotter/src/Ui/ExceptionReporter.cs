/*
 * Gathers crashes and unexpected errors from .NET, task and Objective-C hooks into exception
 * bundles, hands them to a report sender and, outside service mode, asks whether to send them. The
 * lazily created single instance registers the hooks in its constructor. StartWorker must then
 * create the queue, because ShowDialog drops requests while the queue is null. Requests are queued
 * from the main thread and handled one at a time by a long-running worker, which waits for each
 * main-thread prompt. Fatal errors write the bundle to a temp file and relaunch the executable to
 * report it. Two static converters carry exceptions across remoting as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using System.IO;
using System.Threading.Tasks;
using Exceptions = Seldevel.ExceptionManagement;
using PingPlotter.Mac.Models;
using System.Threading;
using ObjCRuntime;
using Remoting;
using App.Platform;
using AlertLog.Views;
using AppShell;
using AppUi;
using Controls;
using File = System.IO.File;

namespace Ui
{
	public class ExceptionReporter
	{
		/// <summary>
		/// Marks failures raised while a dialog was being prepared, so ShowDialog can recognise a
		/// repeat failure and stop.
		/// </summary>
		private class WrappedException: Exception
		{
			public WrappedException( Exception inner)
				: base( StringTable.GetString684(), inner)
			{
			}
		}

		public const string FileUriPrefix = "file:";

		public static string crashFolderName = StringTable.CE();

		public string GetCrashDirectory()
		{
			return Path.Combine( AppHost.LogDirectory, crashFolderName);
		}

		/// <summary>
		/// Allows one relaunched reporter for frozen-UI reports at a time. ReportException takes
		/// the single slot and LaunchReporter returns it when the child process exits. The setter
		/// affects only calls made after it.
		/// </summary>
		private static SemaphoreSlim relaunchGate = new SemaphoreSlim(1);

		public static SemaphoreSlim GetRelaunchGate()
		{
			return relaunchGate;
		}
		public static void SetRelaunchGate(SemaphoreSlim gate)
		{
			relaunchGate = gate;
		}

		private C.ReportSender reportSender;

		public C.ReportSender GetReportSender()
		{
			return reportSender;
		}

		private void SetReportSender(C.ReportSender sender)
		{
			reportSender = sender;
		}

		/// <summary>
		/// Null until StartWorker runs. ShowDialog fills it on the main thread and ProcessQueue
		/// drains it on the worker.
		/// </summary>
		private BlockingCollection<CrashWindowState> reportQueue;

		private Task workerTask;

		/// <summary>
		/// Lazy with its default thread safety builds the instance, and so registers every hook,
		/// once, on the first read of Current.
		/// </summary>
		private static Lazy<ExceptionReporter> instance = new Lazy<ExceptionReporter>( () => new ExceptionReporter());

		public static ExceptionReporter Current
		{
			get
			{
				return instance.Value;
			}
		}

		public static void EnsureInitialized()
		{
			if( Current == null)
				throw new Exception( StringTable.bY());
		}

		/// <summary>
		/// Runs when a managed exception is about to cross into native code. Changing the mode
		/// makes it surface there as an Objective-C exception; the mode is logged before and after
		/// the change.
		/// </summary>
		private static void OnManagedException(
			object
				sender,
			MarshalManagedExceptionEventArgs
				args)
		{
			Console.WriteLine(
				StringTable.GetString685());
			Console.WriteLine(
				StringTable.GetString686()
				+ (args.Exception)?.ToString());
			Console.WriteLine(
				StringTable.GetString687()
				+ (args.ExceptionMode)
				.ToString());
			args.ExceptionMode
				= MarshalManagedExceptionMode
					.ThrowObjectiveCException;
			Console.WriteLine(
				StringTable.GetString688()
				+ (args.ExceptionMode)
				.ToString());
		}

		/// <summary>
		/// The reverse case: an Objective-C exception reaching managed code becomes a managed
		/// exception, so managed catch blocks and the handlers below can see it.
		/// </summary>
		private static void OnObjectiveCException(
			object
				sender,
			MarshalObjectiveCExceptionEventArgs
				args)
		{
			Console.WriteLine(
				StringTable.GetString689());
			Console.WriteLine(
				StringTable.GetString686()
				+ (args.Exception)?.ToString());
			Console.WriteLine(
				StringTable.GetString687()
				+ (args.ExceptionMode)
				.ToString());
			args.ExceptionMode
				= MarshalObjectiveCExceptionMode
					.ThrowManagedException;
			Console.WriteLine(
				StringTable.GetString688()
				+ (args.ExceptionMode)
				.ToString());
		}

		private void RegisterMarshalHandlers()
		{
			Runtime.MarshalManagedException += OnManagedException;
			Runtime.MarshalObjectiveCException += OnObjectiveCException;
		}

		private ExceptionReporter()
		{
			RegisterMarshalHandlers();

			SetReportSender(new C.ReportSender( GetCrashDirectory(), new C.SenderCallback( FilePermissions.SetPermissions)));

			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}

		public void StartWorker()
		{
			// A second call throws, so only one queue and one worker ever exist.
			if( workerTask != null)
				throw new Exception( StringTable.by());

			reportQueue = new BlockingCollection
				<CrashWindowState>();
			workerTask = Task.Factory.StartNew( ProcessQueue,
				TaskCreationOptions
					.LongRunning);
		}

		private void OnUnhandledException(
			object
				sender,
			UnhandledExceptionEventArgs
				args)
		{
			try
			{
				if( c.DebugLogging.A()
				    && c.DebugLogging.a( StringTable.Ca()))
				{
					Console.WriteLine(
						string.Format(
							StringTable.CB(),
							StringTable.Cb(),
							args.ExceptionObject));
				}
			}
			catch
			{
			}

			Exception
				exception;
			// Thrown objects that are not Exceptions are wrapped using their text.
			if( args.ExceptionObject is Exception)
				exception = args.ExceptionObject as Exception;
			else
			{
				exception = new Exception(
					args.ExceptionObject
					?.ToString());
			}

			// A terminating runtime cannot wait for a queued prompt, so the crash goes through
			// ReportException and an external reporter. Non-fatal errors use the normal dialog
			// path.
			if( args.IsTerminating)
				ReportException(new AppCrashedException( exception));
			else
				ShowExceptionDialog(exception);
		}

		private void OnUnobservedTaskException(
			object
				sender,
			UnobservedTaskExceptionEventArgs
				args)
		{
			// The exception is marked observed before any early return below, so every path counts
			// it as handled.
			args.SetObserved();

			Exception
				exception = args.Exception;

			// Only the first inner exception is followed at each level. For example,
			// Aggregate(Aggregate(SocketException, IOException)) unwraps to the SocketException
			// and is then dropped.
			while( exception is AggregateException)
			{
				exception = (exception as AggregateException)
					.InnerException;
			}

			// Cancellation, disposal, socket errors and cancelled web requests return silently and
			// never reach the dialog.
			if( exception is OperationCanceledException)
				return;

			if( exception is ObjectDisposedException)
				return;

			if( exception is System.Net.Sockets.SocketException)
				return;

			var
				webException = exception as System.Net.WebException;

			if( webException != null
			    && webException.Status
			    == System.Net.WebExceptionStatus
				    .RequestCanceled)
			{
				return;
			}

			try
			{
				if( c.DebugLogging.A()
				    && c.DebugLogging.a( StringTable.Ca()))
				{
					Console.WriteLine(
						string.Format(
							StringTable.CB(),
							StringTable.CC(),
							exception));
				}
			}
			catch
			{
			}

			ShowExceptionDialog(exception);
		}

		public void ReportException(
			Exception
				exception)
		{
			Exceptions::ExceptionBundle
				bundle = CreateBundle( exception);
			// Unlike RecordException, this path also captures thread stacks. The bundle is sent
			// in-process and also written as indented JSON for the relaunched reporter.
			ExceptionBundleExtensions.EnsureSystemState( bundle);
			ExceptionBundleExtensions.CaptureThreadStacks( bundle);
			SendBundle( bundle);

			string
				json = JsonConvert.SerializeObject(
					bundle,
					Formatting.Indented);
			string
				reportFilePath = Path.GetTempFileName();
			File.WriteAllText( reportFilePath, json);
			string
				executablePath = NSBundle.MainBundle.ExecutablePath;

			bool
				launch = true;
			// Example: with the gate at count 1, the first frozen-UI report waits, which drops the
			// count to 0, and it launches. A second such report arriving before the child exits
			// sees 0 and skips launching. Other exception types always launch.
			if( exception is Exceptions::UIFrozenException)
			{
				if( GetRelaunchGate()
				    .CurrentCount
				    > 0)
				{
					GetRelaunchGate()
						.Wait();
				}
				else
					launch = false;
			}

			if( launch)
				Task.Run( () => LaunchReporter( executablePath, reportFilePath));
		}

		private static void LaunchReporter(
			string
				executablePath,
			string
				reportFilePath)
		{
			try
			{
				// The app's own executable is started again with two arguments; the second holds
				// the report file path after a prefix.
				var
					task = NSTask
						.LaunchFromPath(
							executablePath,
							new[] {
								StringTable.GetString690(),
								StringTable.m()
								+ reportFilePath
							});

				task.WaitUntilExit();
			}
			finally
			{
				// The release is conditional, so the count never rises above one when no slot was
				// taken.
				if( GetRelaunchGate()
				    .CurrentCount
				    < 1)
				{
					GetRelaunchGate()
						.Release();
				}
			}
		}

		/// <summary>
		/// Each request, including its main-thread prompt, finishes before the next one is taken.
		/// The caller's completion is signalled only after that.
		/// </summary>
		private void ProcessQueue()
		{
			foreach( var request
			         in reportQueue.GetConsumingEnumerable
				         ())
			{
				SubmitRequestAsync(request)
					.Wait();

				if( request.Completion() != null)
					request.Completion()
						.SetResult( true);
			}
		}

		public void SendBundle(
			Exceptions
				::ExceptionBundle
				bundle)
		{
			// Logging and sending are guarded separately, so a failure in either one is written to
			// the console and never reaches the caller.
			try
			{
				if( c.DebugLogging.A()
				    && c.DebugLogging.a( StringTable.Ca()))
				    Console.WriteLine(
					    StringTable.Cc()
					    + string.Join(
						    Environment.NewLine,
						    bundle.OriginalExceptionStackTraces));
			}
			catch
			{
			}

			try
			{
				GetReportSender().a( bundle);
			}
			catch(
				Exception
					ex)
			{
				Console
					.WriteLine(
						StringTable.CD()
						+ ex);
			}
		}

		public void RecordException(
			Exception
				exception)
		{
			// Records without a prompt: the bundle is sent with system state but no thread stacks
			// and no dialog.
			if( exception is OperationCanceledException)
				return;

			Exceptions::ExceptionBundle
				bundle = CreateBundle( exception);
			ExceptionBundleExtensions.EnsureSystemState( bundle);
			SendBundle( bundle);
		}

		public static Exceptions::ExceptionBundle CreateBundle(Exception exception)
		{
			Exceptions::ExceptionBundle
				bundle = null;

			var
				serialized = C.SerializedException
					.A( exception);

			// When the conversion gives a result, the bundle comes from it and the local exception
			// is attached as its own bundle with system state. Otherwise a fresh bundle is built
			// from the exception alone.
			if( serialized != null)
			{

				bundle = serialized.A();

				bundle
					.ClientBoundaryExceptionBundle
					= ExceptionBundleExtensions.EnsureSystemState(
						new
							Exceptions::
							ExceptionBundle(
								exception));
			}
			else
			{
				bundle = new Exceptions::
					ExceptionBundle(
						exception);
				ExceptionBundleExtensions.EnsureSystemState(
					bundle);
			}

			return
				bundle;
		}

		public void ShowBundleDialog( Exceptions::ExceptionBundle
			bundle, bool suppressDialog = false, NSWindow
			window = null, TaskCompletionSource<bool> completion = null,
			int? errorCode = null)
		{
			try
			{
				if( c.DebugLogging.A()
				    && c.DebugLogging.a( StringTable.Ca()))
				    Console.WriteLine(
					    StringTable.Cc()
					    + string.Join(
						    Environment.NewLine,
						    bundle.OriginalExceptionStackTraces));
			}
			catch
			{
			}

			try
			{
				GetReportSender().A( bundle);
			}
			catch(
				Exception
					ex)
			{
				Console
					.WriteLine(
						StringTable.CD()
						+ ex);
			}

			// In service mode, or when the caller suppresses the dialog, the bundle has already
			// gone to the sender but no UI appears.
			if( PingPlotter.Mac.CommandLineOptions
				    .Instance
				    .ServiceMode
			    | suppressDialog)
				return;

			// Dialog work is posted to the main thread. With no app delegate, nothing is shown.
			if( AppDelegate.Instance() != null)
				AppDelegate.Instance().BeginInvokeOnMainThread(
					() => ShowDialog( bundle, window, completion, errorCode));
		}

		private void ShowDialog(
			Exceptions::ExceptionBundle
				bundle,
			NSWindow
				window,
			TaskCompletionSource<bool>
				completion,
			int?
				errorCode)
		{
			try
			{
				bool
					hasOwnerWindow = window != null;
				// With no window given, the key trace window is preferred, then the last in the
				// list, as the target for the screenshot.
				if( window == null
				    && AppDelegate.OpenWindows().Count > 0)
				{
					TraceWindowController2
						controller = AppDelegate.OpenWindows()
							.FirstOrDefault( w => w.Window.IsKeyWindow)
						?? AppDelegate.OpenWindows()
							.LastOrDefault();
					if( controller != null)
						window = controller.Window;
				}

				if( window != null)
				{
					// A failed screenshot is only logged, so the request is still queued.
					try
					{
						bundle.Screenshot = WindowCapture.CaptureWindowImage( window);
					}
					catch(
						Exception
							ex)
					{
						Console
							.WriteLine(
								StringTable.GetString691()
								+ ex);
					}
				}

				ExceptionBundleExtensions.CaptureMasterFile( bundle);

				var
					queue = reportQueue;
				if( queue != null)
				{
					var
						request = new CrashWindowState();
					request.SetExceptionBundle( bundle);
					request.SetWindow( window);
					// Records whether the caller supplied the window. RunPrompt uses the window as
					// the alert's parent only when this is set, so an automatically chosen window
					// is captured but not used as the parent.
					request.SetIsDismissed( hasOwnerWindow);
					request.SetCompletion( completion);
					request.SetResponse( errorCode);
					// The default BlockingCollection is unbounded, so TryAdd does not block the
					// main thread.
					queue.TryAdd( request);
				}
			}
			catch( OperationCanceledException)
			{
			}
			catch(
				Exception
					ex)
			{
				// A failure while handling a WrappedException is dropped, which stops the dialog
				// path from failing in a loop.
				if( !bundle.IsExceptionType<WrappedException>())
					ShowExceptionDialog( new WrappedException( ex));
			}
		}

		public void ShowException( Exception
			exception, bool suppressDialog = false, NSWindow
			window = null, TaskCompletionSource<bool> completion = null,
			int? errorCode = null)
		{
			if( exception == null
			    || exception is
			    OperationCanceledException)
				return;

			Exceptions::ExceptionBundle
				bundle = CreateBundle( exception);
			ShowBundleDialog(
				bundle,
				suppressDialog,
				window,
				completion,
				errorCode);
		}

		public void ShowExceptionDialog(
			Exception
				exception)
		{
			ShowException(
				exception,
				false,
				null,
				null,
				null);
		}

		/// <summary>
		/// Skips the queue. The request has no window, completion or response, so its prompt has no
		/// parent and declining only quits the app.
		/// </summary>
		public static async Task ReportExceptionAsync( Exception exception)
		{
			if( exception
			    is
			    OperationCanceledException)
				return;

			Exceptions
				::ExceptionBundle
					bundle
				= CreateBundle( exception);

			var
				request = new CrashWindowState();
			request.SetExceptionBundle(
				bundle);
			await
				SubmitRequestAsync(
					request);
		}

		public static async Task SubmitRequestAsync( CrashWindowState request)
		{
			// Only RunPrompt sets this source, so the task ends after the user answers and any
			// send finishes.
			var
				completion = new TaskCompletionSource<bool>();
			AppDelegate.Instance().BeginInvokeOnMainThread(
				() => RunPrompt( request, completion));
			await
				completion.Task;
		}

		/// <summary>
		/// Being async void, its exceptions reach no caller. Every path therefore completes the
		/// source, using TrySetResult in the general catch, because the worker waiting on
		/// SubmitRequestAsync would otherwise block for good.
		/// </summary>
		private static async void RunPrompt(
			CrashWindowState
				request,
			TaskCompletionSource<bool>
				completion)
		{
			try
			{
				if( AppDelegate.IsBackgroundOnly())
					AppDelegate.ToggleBackgroundOnly();

				NSWindow
					parent = request.IsDismissed() ? request.Window() : null;

				bool
					send = await ExceptionAlert.ShowExceptionAlert(
						request.ExceptionBundle().ShortDisplayMessage,
						parent);

				if( !send)
				{
					// Declining quits the app. If a response value was stored, it is used as a
					// process identifier, and that running application is force-terminated first.
					if( request.Response().HasValue)
					{
						var
							application = NSRunningApplication
								.GetRunningApplication(
									request.Response().Value);
						if( application != null)
							application.ForceTerminate();
					}

					AppDelegate.QuitApplication();
					completion.SetResult( true);
					return;
				}

				await SupportTicketSender.SendBundleAsync(
					request.ExceptionBundle(),
					StringTable.M());
				completion.SetResult( true);
			}
			catch( OperationCanceledException)
			{
				completion.SetResult( true);
			}
			catch(
				Exception
					ex)
			{
				completion.TrySetResult( true);
				Current?.ShowExceptionDialog( ex);
			}
		}

		private static string
			FormatServerException( Exception
				exception)
		{
			Exceptions::ExceptionBundle
				bundle = new Exceptions::
				ExceptionBundle( exception);

			try
			{
				bundle.SetSystemState(
					SystemInfoReport.CreateCollector());
			}
			catch
			{
			}

			bundle.WasServiceBoundaryException
				= true;
			return
				bundle.ToJson(
					Formatting.None);
		}

		/// <summary>
		/// Inverse converter. The SerializedException built from a default message and the JSON is
		/// returned on every failure below.
		/// </summary>
		private static Exception ParseServerException(
			string
				json)
		{
			string
				message = StringTable.Cd();
			var
				serialized = new C.SerializedException(
					message,
					json);

			try
			{
				message = serialized.A()
				         .ShortDisplayMessage;

				try
				{
					string
						typeName = serialized
							.A()
							.FullTypeName;

					// For a name that is not assembly-qualified, Type.GetType searches only the
					// calling assembly and the core library. An unresolved type gives null and the
					// serialized form is returned.
					Type
						type = Type.GetType(
							typeName);

					if( type
					    != null)
					{
						var
							constructor = type
							    .GetConstructor(
								    new
									    []
									    {
										    typeof(
											    string),
										    typeof(
											    Exception)
									    });

						if( constructor
						    != null)
						{
							// Rebuilds the original exception type through its (string, Exception)
							// constructor so callers can catch it by type. For example, a name
							// resolving to InvalidOperationException gives new
							// InvalidOperationException(message, serialized).
							Exception
								ex = (
									Exception
								)constructor.Invoke(
									new
										object
										[]
										{
											message,
											serialized
										});

							return
								ex;
						}
					}

					return
						serialized;
				}
				catch
				{
					return
						serialized;
				}
			}
			catch
			{
				return
					serialized;
			}
		}

		/// <summary>
		/// Installs both converters as RemotableBase's static hooks, replacing any set earlier.
		/// </summary>
		public static void ConfigureRemoting()
		{
			RemotableBase
					.ServerExceptionFormatter
				= new
					FormatExceptionToJSON(
						FormatServerException);

			RemotableBase
					.ServerExceptionUnformatter
				= new
					FormatJsonToException(
						ParseServerException);
		}
	}
}
