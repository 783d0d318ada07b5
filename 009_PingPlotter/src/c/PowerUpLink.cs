using System;
using System.Collections.Generic;
using App.Platform;

namespace c
{
    /// <summary>
    /// A link into the app (pingplotter://command?…) as the system hands it over: a power-up link
    /// (pingplotter://register?key=…&amp;name=…, which the licence service validates) or a link naming targets to trace
    /// (pingplotter://trace?target=…&amp;target=…).
    /// </summary>
    public class PowerUpLink
    {
        private readonly string url;
        private readonly Uri uri;

        public PowerUpLink(string url)
        {
            this.url = url;
            Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        public string GetUrl() => url;

        /// <summary>Whether it is a link into the app.</summary>
        public bool A() => uri != null && uri.Scheme == StringTable.CommandUrlScheme();

        /// <summary>The command it gives (the link's host).</summary>
        public string B() => uri?.Host;

        /// <summary>The targets it names.</summary>
        public IEnumerable<string> b() => Caching.QueryParser.Parse(uri?.Query).GetValues("target") ?? new string[0];
    }
}
