using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Mustache;

namespace App.Metrics
{
    // The screens' files (pages, scripts, styles, layouts) by path: what a resolver added for it gives (a package's
    // files), else the file embedded in the program (ScreenResources); null when there is none. A subclass may load
    // them otherwise (LoadBytes) and keep modules' packages (dY); a page's text can be filled in as a template.
    [Obfuscation(ApplyToMembers = true)]
    public class ResourceLoader
    {
        // The width and height a page's window opens at, until its document is laid out.
        private const int PageWidth = 480;
        private const int PageHeight = 360;

        private const string PackageScheme = "zip://";

        private event EventHandler<ResourceRequest> Resolving;

        // A file was loaded (by a subclass that tells).
        public event EventHandler<ResourceResult> Loaded;

        // The modules' packages opened, by module name.
        protected readonly Dictionary<string, ZipArchive> dY = new Dictionary<string, ZipArchive>();

        public void AddResolver(EventHandler<ResourceRequest> resolver)
        {
            Resolving += resolver;
        }

        // A module's file ("zip://<module>/<file>") comes from the module's package (LoadBytes of the module's name),
        // opened once and kept; any other path is loaded as it is.
        public byte[] ResolveBytes(string path)
        {
            if (!path.StartsWith(PackageScheme, StringComparison.Ordinal))
            {
                return LoadBytes(path);
            }

            string[] parts = path.Substring(PackageScheme.Length).Split('/', 2);
            if (!dY.TryGetValue(parts[0], out ZipArchive package))
            {
                dY[parts[0]] = package = new ZipArchive(new MemoryStream(LoadBytes(parts[0])));
            }

            return D.DB.A(package, parts.Length > 1 ? parts[1] : string.Empty);
        }

        public virtual byte[] LoadBytes(string path)
        {
            ResourceRequest request = new ResourceRequest { Path = path };
            A(request);
            return request.Handled ? request.Data : ScreenResources.Resources.GetBytes(path, false);
        }

        public string GetText(string path)
        {
            byte[] data = ResolveBytes(path);
            return data == null ? null : Encoding.UTF8.GetString(data).Trim('\uFEFF');
        }

        // The names the app's pages call these by.
        public byte[] a(string path) => ResolveBytes(path);

        public string c(string path) => GetText(path);

        // The size a module's window opens at.
        public void A(string module, out int width, out int height)
        {
            width = PageWidth;
            height = PageHeight;
        }

        // The page at the path, its template filled with the values.
        public string A(string path, Dictionary<string, object> values)
        {
            return new FormatCompiler().Compile(GetText(path)).Render(values);
        }

        protected void A(ResourceRequest request)
        {
            Resolving?.Invoke(this, request);
        }

        protected void A(ResourceResult result)
        {
            Loaded?.Invoke(this, result);
        }
    }

    // A file asked of the resolvers: one that has it sets Data and Handled (and may point Path at where it found it).
    [Obfuscation(ApplyToMembers = true)]
    public class ResourceRequest : EventArgs
    {
        public string Path;

        public byte[] Data;

        public bool Handled;
    }

    // A file as it was loaded: its path and its bytes.
    [Obfuscation(ApplyToMembers = true)]
    public class ResourceResult : EventArgs
    {
        public string Path;

        public byte[] Data;
    }
}
