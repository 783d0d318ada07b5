using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Caching
{
    /// <summary>
    /// Optional settings for this run (service addresses and the like) from runtime.json beside the program.
    /// </summary>
    public static class RuntimeInfo
    {
        static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "runtime.json");
        static readonly Lazy<JObject> settings = new Lazy<JObject>(() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject());

        public static bool HasSettings()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// The file's values; empty when there is no file.
        /// </summary>
        public static JObject Settings()
        {
            return settings.Value;
        }
    }
}
