// Stand-in for the macOS Foundation framework: the main bundle (the program's folder, Info.plist beside it), process information and in-memory user defaults.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        NSDictionary infoDictionary;

        public string BundlePath => AppContext.BaseDirectory.TrimEnd('/');

        public string ResourcePath => BundlePath;

        public NSUrl ResourceUrl => NSUrl.CreateFileUrl(ResourcePath, true, null);

        public string ExecutablePath => Environment.ProcessPath;

        public string BundleIdentifier => ObjectForInfoDictionary("CFBundleIdentifier")?.ToString();

        public NSDictionary InfoDictionary => infoDictionary ??= ReadInfoPlist(Path.Combine(BundlePath, "Info.plist"));

        public NSObject ObjectForInfoDictionary(string key) => InfoDictionary[key];

        public string PathForResource(string name, string ofType, string subpath)
        {
            var path = Path.Combine(ResourcePath, subpath ?? string.Empty, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType.TrimStart('.'));
            return File.Exists(path) ? path : null;
        }

        public NSUrl GetUrlForResource(string name, string fileExtension, string subdirectory)
        {
            var path = PathForResource(name, fileExtension, subdirectory);
            return path == null ? null : NSUrl.FromFilename(path);
        }

        static NSDictionary ReadInfoPlist(string path)
        {
            var info = new NSMutableDictionary();
            if (!File.Exists(path))
                return info;
            var dict = XDocument.Load(path).Root?.Element("dict");
            var nodes = dict == null ? new List<XElement>() : dict.Elements().ToList();
            for (var i = 0; i + 1 < nodes.Count; i += 2)
                if (nodes[i].Name == "key")
                    info.Add(new NSString(nodes[i].Value), new NSString(nodes[i + 1].Value));
            return info;
        }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public string[] Arguments => Environment.GetCommandLineArgs();

        public int ProcessIdentifier => Environment.ProcessId;

        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;

        public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version) => true;

        public NSObject BeginActivity(NSActivityOptions options, string reason) => new NSObject();

        public void EndActivity(NSObject activity)
        {
        }
    }

    public struct NSOperatingSystemVersion
    {
        public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion)
        {
        }
    }

    public class NSUserDefaults : NSObject
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public string StringForKey(string defaultName)
        {
            lock (values)
                return values.TryGetValue(defaultName, out var value) ? value : null;
        }

        public void SetString(string value, string defaultName)
        {
            lock (values)
                values[defaultName] = value;
        }
    }

    public class NSLocale : NSObject
    {
        public static NSLocale CurrentLocale { get; } = new NSLocale();

        public string LanguageCode => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

        public string CountryCode
        {
            get
            {
                var name = System.Globalization.CultureInfo.CurrentCulture.Name;
                var dash = name.IndexOf('-');
                return dash < 0 ? null : name.Substring(dash + 1);
            }
        }
    }
}
