/*
 * Loads resource bytes by first passing a request to the inherited A; if Handled comes back true,
 * its Data is used, otherwise the bytes are read from ScreenResources by path. The outcome is
 * wrapped in a result, passed to A, and its Data returned.
 */
using System.IO;

namespace Ui
{
    public class ResourceByteLoader : App.Metrics.ResourceLoader
    {
        public ResourceByteLoader() : base()
        {
        }

        /// <summary>
        /// Computed once when the type initializes, from the main bundle's resource directory plus
        /// a subfolder name from the string table.
        /// </summary>
        public static readonly string ResourceBasePath = Path.Combine(Foundation.NSBundle.MainBundle.ResourceUrl.Path, App.Platform.StringTable.cE ());

        public override byte[] LoadBytes(string path)
        {
            App.Metrics.ResourceRequest request = new App.Metrics.ResourceRequest();
            request.Path = path;
            request.Handled = false;
            A(request);
            
            App.Metrics.ResourceResult result = new App.Metrics.ResourceResult();
            result.Path = path;
            result.Data = request.Handled ? request.Data : ScreenResources.Resources.GetBytes(TrimLeadingSeparators(path), true);
            A(result);

            return result.Data;
        }

        private string TrimLeadingSeparators(string path)
        {
            // Both slash kinds are stripped, so "/img/a.png" and "\\img/a.png" both become
            // "img/a.png".
            path = path.TrimStart(new char[] { '\\', '/' });
            return path;
        }
    }
}
