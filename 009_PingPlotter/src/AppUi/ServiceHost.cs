/*
 * Runs the process as a single service host. It sets up logging, starts a TCP server for remote
 * clients on a port chosen by the service mode, and keeps the main run loop going until
 * termination. Start runs on the main thread with a main-thread synchronization context and spins
 * the run loop, while StartAndWait only blocks until startup finishes or fails. Two task
 * completion sources link these: one signals that startup is done, and the other holds the server
 * task open until Stop or a failure ends it. A switch between two known license modes closes the
 * listener and terminates the app.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Platform;
using AppShell;
using Foundation;
using NLog;
using PingPlotter.Mac;
using Remoting;
using Ui;
using Seldevel.Common;
using Seldevel.Licensing;

namespace AppUi
{
    public class ServiceHost
    {
        /// <summary>
        /// The port used normally; LocalServicePort replaces it in local service mode, both for the
        /// server and for ConnectAsync.
        /// </summary>
        public const int ServicePort = 9636;
        public const int LocalServicePort = 9637;

        private IServerTransport _Server;
        /// <summary>
        /// The last license mode seen, compared against each new license in LicenseChanged.
        /// </summary>
        private Seldevel.Licensing.LicenseStatusMode _LicenseMode;

        private Logger _Log;

        public IServerTransport Transport()
        {
            return _Server;
        }

        private void Transport(IServerTransport value)
        {
            _Server = value;
        }

        public Logger Logger()
        {
            return _Log;
        }

        private void Logger(Logger value)
        {
            _Log = value;
        }

        /// <summary>
        /// Completes once the server is listening, or holds the exception if startup throws;
        /// StartAndWait waits on it.
        /// </summary>
        private TaskCompletionSource<object> _CompletionSource;
        /// <summary>
        /// Stays pending while the app runs. StartServerAsync awaits it, and the loop in Run exits
        /// once it completes.
        /// </summary>
        private TaskCompletionSource<object> _AppTermination;

        private static ServiceHost _Application;

        private NSObject _Activity;

        public static ServiceHost Instance()
        {
            return _Application;
        }

        private static void Instance(ServiceHost value)
        {
            _Application = value;
        }

        /// <summary>
        /// Only one instance may exist: a second construction throws, and the first stays reachable
        /// through Instance().
        /// </summary>
        public ServiceHost()
        {
            if (null != Instance())
            {
                throw new Exception(StringTable.GetString415());
            }

            Instance(this);
        }

        /// <summary>
        /// The client-side counterpart: it connects over loopback with the same API info and port
        /// choice that the server uses.
        /// </summary>
        public static async Task<BasicTcpClient> ConnectAsync(bool log)
        {
            APIInfo info = new APIInfo(StringTable.CachedString835(), 1, 1);

            BasicTcpClient client = new BasicTcpClient(info);

            await client.Connect(System.Net.IPAddress.Loopback.ToString(), CommandLineOptions.Instance.LocalServiceMode ? LocalServicePort : ServicePort, log);

            return client;
        }


        public void StartAndWait()
        {
            Run(false);
            
            // Blocks until startup ends. If startup failed, Wait throws the recorded exception
            // wrapped in an AggregateException.
            _CompletionSource.Task.Wait();
        }

        public void Start()
        {
            // Registers a user-initiated, latency-critical activity so the system does not
            // throttle the process while it serves; Stop ends it.
            _Activity = NSProcessInfo.ProcessInfo.BeginActivity(NSActivityOptions.UserInitiated | NSActivityOptions.LatencyCritical, StringTable.R());

            // Set before Run so that async continuations captured on this thread are posted back
            // to the main run loop.
            SynchronizationContext.SetSynchronizationContext(new MainThreadSyncContext()); 

            Run(true);
        }

        private void Run(bool main)
        {
            // The logger must exist first, because StartServerAsync and the event handlers all log
            // through it.
            BeforeStart();

            _CompletionSource = new TaskCompletionSource<object>();
            _AppTermination = new TaskCompletionSource<object>();

            // The server starts on a thread-pool thread so this thread can go on to run the main
            // loop; RunServerAsync handles its failures.
            Task initialize = Task.Factory.StartNew(() => this.RunServerAsync());

            if (main)
            {
                // CFRunLoop.Run returns when the run loop is stopped. An exception escaping it is
                // shown and the loop is re-entered, so only completion of _AppTermination ends
                // this loop.
                while (!_AppTermination.Task.IsCompleted)
                {
                    try
                    {
                        CoreFoundation.CFRunLoop.Main.Run();
                    }
                    catch (Exception x)
                    {
                        ExceptionReporter.Current.ShowExceptionDialog(x);
                    }
                }
            }
        }

        public void Stop()
        {
            if (null != _Activity)
            {
                NSProcessInfo.ProcessInfo.EndActivity(_Activity);
            }

            // Completing the termination source as cancelled, then stopping the run loop, lets the
            // loop in Run exit.
            _AppTermination?.TrySetCanceled();

            CoreFoundation.CFRunLoop.Main.Stop();
        }

        private async Task StartServerAsync()
        {
            Logger().Info(StringTable.CachedString836() + AppHost.LogDirectory);
            Logger().Info(StringTable.CachedString837() + AppHost.AppDataDirectory);

            RemoteHelper.Init(ConstructType.Xamarin);

            int port = CommandLineOptions.Instance.LocalServiceMode ? LocalServicePort : ServicePort;

            BasicTcpServer server = new BasicTcpServer(new APIInfo(StringTable.CachedString835(), 1, 1), global::c.UserProfile.A().a().c());

            Transport(server);

            _Server.ContextExceptionEvent += ContextExceptionEvent;

            _Server.ClientDisconnectedEvent += RemoteClientDisconnected;

            _Server.ClientConnectedEvent += RemoteClientConnected;

            if (global::c.DebugLogging.A() && global::c.DebugLogging.a(StringTable.CachedString838()))
            {
                _Server.TraceMessage += MessageReceived;
            }

            Logger().Info(StringTable.CachedString839());

            ServerHost host = new ServerHost();

            // Host services start on the transport before server.Start opens the port below.
            await host.StartAsync(_Server);

            global::A.HtmlDocument.BG = CommandLineOptions.Instance.ServiceMode || CommandLineOptions.Instance.LocalServiceMode;

            Logger().Info(StringTable.CachedString840() + string.Join(StringTable.ab(), server.GetServiceSingletons().Select(e => e.Key)));

            // Called once directly to record the starting mode, then again for every license that
            // is applied.
            LicenseChanged(host.GetLicenseService().GetCurrent());

            host.GetLicenseService().LicenseApplied += LicenseChanged;

            Logger().Info(string.Format(StringTable.CachedString841(), port));

            // The second argument is false; its meaning lies in BasicTcpServer.
            server.Start(port, false);

            Logger().Info(StringTable.CachedString842());

            Logger().Info(StringTable.CachedString843() + global::c.UserProfile.A().b());

            // Startup is done, so StartAndWait returns, while this method stays suspended until
            // termination.
            _CompletionSource.TrySetResult(true);

            await _AppTermination.Task;
        }

        private void LicenseChanged(ILicense license)
        {
            Logger().Info(string.Format(StringTable.GetString416(), license.LicenseKeyCode, license.EffectiveMode));

            // Restarts only on a real switch between two known modes. A change from Unknown to a
            // known mode only records the new mode. A change from one known mode to a different
            // known mode stops accepting clients and terminates the app.
            if (_LicenseMode != license.EffectiveMode && license.EffectiveMode != LicenseStatusMode.Unknown && _LicenseMode != LicenseStatusMode.Unknown)
            {
                Logger().Info(StringTable.GetString417());

                Transport()?.StopListeningForClients();

                AppRelauncher.Terminate();
            }

            _LicenseMode = license.EffectiveMode;
        }

        private void BeforeStart()
        {
            try
            {
                // If logger creation fails, the error goes to the console and to an exception
                // dialog.
                Logger(AppHost.LogFactory.GetLogger(StringTable.DQ()));
            }
            catch (Exception x)
            {
                string message = StringTable.GetString418();

                string consoleMessage = message + StringTable.GetString419() + x;

                System.Console.WriteLine(consoleMessage);

                ExceptionReporter.Current.ShowExceptionDialog(new Exception(message, x));
            }
        }

        private void ContextExceptionEvent(object sender, Exception e)
        {
            // The console echo is wrapped so that a failure here cannot prevent the error log
            // below.
            try
            {
                if (global::c.DebugLogging.A() && global::c.DebugLogging.a(StringTable.Ca()))
                {
                    System.Console.WriteLine(string.Format(StringTable.CB(), StringTable.GetString420(), e));
                }
            }
            catch {}

            Logger().Error(e, StringTable.GetString421());
        }

        private void MessageReceived(Message message)
        {
            // The lambda form means the description is built only when trace output is enabled.
            _Log.Trace(() => StringTable.CachedString844() + message.GetTraceDescription());
        }

        private void RemoteClientDisconnected(ClientInfo clientInfo, Message message)
        {
            _Log.Trace(() => string.Format(StringTable.CachedString845(), message.FunctionName, message.Type));
        }

        private void RemoteClientConnected(ClientInfo clientInfo)
        {
            _Log.Info(() => string.Format(StringTable.CachedString846(), clientInfo.ID, clientInfo.EndPoint));
        }

        private void RemoteClientDisconnected(ClientInfo clientInfo)
        {
            _Log.Info(() => string.Format(StringTable.CachedString847(), clientInfo.ID, clientInfo.EndPoint));
        }

        /// <summary>
        /// Turns a startup failure into completion of both sources and a run loop stop, so
        /// StartAndWait throws and the loop in Run exits instead of waiting forever.
        /// </summary>
        private async Task RunServerAsync()
        {
            try
            {
                await StartServerAsync();
            }
            catch (Exception x)
            {
                ExceptionReporter.Current.RecordException(x);

                _CompletionSource.TrySetException(x);

                _AppTermination.SetResult(null);

                CoreFoundation.CFRunLoop.Main.Stop();
            }
        }
    }
}
