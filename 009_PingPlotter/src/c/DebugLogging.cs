using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace c
{
    /// <summary>
    /// Developers' debug settings: "debug.json" in the data folder (a JSON object of flags and values, such as
    /// "console": true, "remoting": true, "AggresiveLogging": true or "updateEndpoint"). They apply when the file names no
    /// machine, or names this one as "machine", so that a data folder copied to another machine does not carry them.
    /// </summary>
    public static class DebugLogging
    {
        public const string FileName = "debug.json";

        private static JObject settings;

        public static void A(string dataDirectory, string machineId)
        {
            string path = Path.Combine(dataDirectory, FileName);
            if (!File.Exists(path))
                return;
            JObject read = JObject.Parse(File.ReadAllText(path));
            string machine = read.Value<string>("machine");
            if (string.IsNullOrEmpty(machine) || string.Equals(machine, machineId, StringComparison.OrdinalIgnoreCase))
                settings = read;
        }

        public static bool IsEnabled() => settings != null;

        public static bool A() => IsEnabled();

        /// <summary>Whether the flag is set.</summary>
        public static bool a(string flag) => settings?[flag]?.Type == JTokenType.Boolean && settings.Value<bool>(flag);

        /// <summary>The debug settings, or null when there are none.</summary>
        public static JObject a() => settings;
    }
}
