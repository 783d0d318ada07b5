using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppShell;

namespace PingPlotter.Tests
{
    // The app, once for the test run (AppDelegate keeps its engine, licence and windows in statics): its main loop on a
    // thread, the engine in this process as AppDelegate starts it when no engine service answers
    // (StartLocalServerAsync), and what AppDelegate.StartupAsync sets up after connecting, before any window opens.
    // Tests that use the app, the web server tests (the app's engine host starts and stops the one web server on its
    // settings), the remoting tests (the remoting's contract types are set process-wide), the tests that open a session
    // storage (its files go under the process's one data folder, AppPaths.DataDirectory, the last one opened) and the
    // workspace tests (the app's layout file) are in the "App" collection, one at a time.
    internal static class AppUnderTest
    {
        // The program's data folder for the test run, emptied first: no squad, session or layout of an earlier run opens again.
        [ModuleInitializer]
        internal static void UseNewDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pp-app");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            PingPlotter.Mac.CommandLineOptions.Instance.AppDataPath = folder;
        }

        private static readonly Lazy<Task<AppDelegate>> started = new Lazy<Task<AppDelegate>>(StartAsync);

        public static Task<AppDelegate> Started => started.Value;

        private static object Call(AppDelegate app, string name, params object[] args) =>
            typeof(AppDelegate).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(app, args);

        private static async Task<AppDelegate> StartAsync()
        {
            var app = new AppDelegate();
            new System.Threading.Thread(AppKit.NSApplication.SharedApplication.Run) { IsBackground = true }.Start();
            await (Task)Call(app, "StartLocalServerAsync");
            Call(app, "RefreshConfigurationItems");
            Call(app, "LoadPlatformSettings");
            Call(null, "SetHostStatCollection", new ErrorReporting.StatDefinitionList(AppDelegate.PingServer().GetAllHostStatDefs()));
            Call(null, "SetSummaryGrid", Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.Summary, AppDelegate.CurrentLicense().EffectiveMode, false, AppDelegate.HostStatCollection()));
            Call(null, "SetTraceGrid", Seldevel.Model.GridVMFromGridType.Create(Seldevel.Model.GridType.SingleTarget, AppDelegate.CurrentLicense().EffectiveMode, false, AppDelegate.HostStatCollection()));
            return app;
        }
    }
}
