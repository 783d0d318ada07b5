using System;
using Caching;

namespace c
{
    /// <summary>
    /// The running program as AppHost.Main describes it (its AppInfo), the machine it runs on, and whether the trace
    /// windows keep the machine awake.
    /// </summary>
    public static class UserProfile
    {
        private static AppProfile appProfile;
        private static readonly SleepState sleepState = new SleepState();

        public static void a(Ui.AppInfo appInfo)
        {
            appProfile = new AppProfile(appInfo);
        }

        public static AppProfile A() => GetAppInfo();

        public static AppProfile GetAppInfo() => appProfile;

        public static AppEnvironment GetRuntimePlatform() => AppEnvironment.Current();

        public static SleepState B() => sleepState;
    }

    /// <summary>
    /// The program's information: its build, its operating system and its data folder.
    /// </summary>
    public class AppProfile
    {
        private readonly Ui.AppInfo appInfo;

        public AppProfile(Ui.AppInfo appInfo)
        {
            this.appInfo = appInfo;
        }

        public Seldevel.Common.ProductOS A() => appInfo.ProductOs;

        public BuildInfo a() => appInfo.BuildInfo;

        public string b() => appInfo.DataFolder;

        public string GetVersion() => appInfo.BuildInfo.A();
    }

    /// <summary>
    /// Whether the trace windows were made to keep the machine awake (while the licence was being settled).
    /// </summary>
    public class SleepState
    {
        private bool preventing;

        public bool A() => preventing;

        public void A(bool value)
        {
            preventing = value;
        }
    }

    /// <summary>
    /// The base of the program's information (Ui.AppInfo).
    /// </summary>
    public abstract class AppInfoBase
    {
    }

    /// <summary>
    /// A build of the product: its name, version (major.minor.patch), build number and date.
    /// </summary>
    public class BuildInfo
    {
        private readonly string product;
        private readonly string version;
        private readonly string build;
        private readonly DateTime date;

        public BuildInfo(string product, string major, string minor, string patch, string build, DateTime date)
        {
            this.product = product;
            version = major + "." + minor + "." + patch;
            this.build = build;
            this.date = date;
        }

        /// <summary>The version, major.minor.patch.</summary>
        public string A() => version;

        /// <summary>The build number.</summary>
        public string c() => build;

        public override string ToString() => product + " " + version + " (" + build + ", " + date.ToString("yyyy-MM-dd") + ")";
    }
}
