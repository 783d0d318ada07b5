using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;

namespace MagHubShared
{
    // What a config URL from the cloud's config page is for (its path: /client, /magneto, /activate; anything else is a broker's URL).
    [Obfuscation(ApplyToMembers = true)]
    public enum MagHubConfigMode
    {
        None = 0,
        ClientConfig = 1,
        MagnetoConfig = 2,
        Activation = 3
    }

    // A config URL: http(s)://hub[:port]/<mode>?id=<unique id>&key=<security key>[&servers=<hub URL>,<hub URL>...]
    // The hub servers are the listed ones, else the URL's own server.
    [Obfuscation(ApplyToMembers = true)]
    public class MagHubConfigUrl
    {
        public MagHubConfigMode Mode { get; private set; }
        public string UniqueID { get; private set; }
        public string SecurityKey { get; private set; }
        public List<Uri> MagHubServers { get; private set; }

        public static bool TryParse(string url, out MagHubConfigUrl result)
        {
            result = null;
            Uri uri;
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
                return false;

            var query = HttpUtility.ParseQueryString(uri.Query);
            var servers = (query["servers"] ?? uri.GetLeftPart(UriPartial.Authority))
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Uri.TryCreate(s.Trim(), UriKind.Absolute, out var server) ? server : null)
                .ToList();
            if (servers.Count == 0 || servers.Contains(null))
                return false;

            MagHubConfigMode mode;
            switch (uri.AbsolutePath.Trim('/').ToLowerInvariant())
            {
                case "client": mode = MagHubConfigMode.ClientConfig; break;
                case "magneto": mode = MagHubConfigMode.MagnetoConfig; break;
                case "activate": mode = MagHubConfigMode.Activation; break;
                default: mode = MagHubConfigMode.None; break;
            }

            result = new MagHubConfigUrl { Mode = mode, UniqueID = query["id"], SecurityKey = query["key"], MagHubServers = servers };
            return true;
        }

        public static bool IsMagnetoConfigOrActivationUrl(string url)
        {
            MagHubConfigUrl config;
            return TryParse(url, out config) && (config.Mode == MagHubConfigMode.MagnetoConfig || config.Mode == MagHubConfigMode.Activation);
        }
    }
}
