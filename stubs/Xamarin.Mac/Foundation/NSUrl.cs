// Stand-in for the macOS Foundation framework: URLs and requests over System.Uri, and the HTTP handler over HttpClientHandler.
using System;
using System.IO;
using System.Net.Http;

namespace Foundation
{
    public class NSUrl : NSObject
    {
        readonly Uri uri;

        public NSUrl(string urlString)
        {
            uri = new Uri(urlString, UriKind.RelativeOrAbsolute);
        }

        public NSUrl(string urlString, NSUrl relativeToUrl)
        {
            uri = new Uri(relativeToUrl.uri, urlString);
        }

        NSUrl(Uri uri)
        {
            this.uri = uri;
        }

        public static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)));

        public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl relativeToUrl)
        {
            var full = relativeToUrl == null ? System.IO.Path.GetFullPath(path) : System.IO.Path.Combine(relativeToUrl.Path, path);
            if (isDir && !full.EndsWith("/"))
                full += "/";
            return new NSUrl(new Uri(full));
        }

        public string Path => uri.IsAbsoluteUri ? (uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath)) : uri.OriginalString;

        public string Scheme => uri.IsAbsoluteUri ? uri.Scheme : null;

        public string Host => uri.IsAbsoluteUri ? uri.Host : null;

        public override string ToString() => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }

    public delegate bool NSUrlSessionHandlerTrustOverrideCallback(NSUrlSessionHandler sender, Security.SecTrust trust);

    public class NSUrlSessionHandler : HttpClientHandler
    {
        public NSUrlSessionHandlerTrustOverrideCallback TrustOverride { get; set; }
    }
}
