using System;
using System.IO;
using System.IO.Compression;
using AlertLog.Views;
using Seldevel.Licensing;
using Xunit;

namespace PingPlotter.Tests
{
    // The program's Packages folder (beside the program) holds two zip packages of a parser: one without its signature,
    // one whose signature is not of the maker's key. Professional would take any package that is loaded.
    public class PackageLoaderTests
    {
        private static void WritePackage(string path)
        {
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("manifest.json").Open()))
                    writer.Write("{ \"type\": \"parser\", \"id\": \"test\", \"name\": \"Test\", \"engine\": \"engine.js\" }");
                using (var writer = new StreamWriter(zip.CreateEntry("engine.js").Open()))
                    writer.Write("function parse() { }");
            }
        }

        [Fact]
        public void AnUnsignedPackageIsRefused()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Packages");
            Directory.CreateDirectory(folder);
            WritePackage(Path.Combine(folder, "unsigned.zip"));
            WritePackage(Path.Combine(folder, "badly-signed.zip"));
            File.WriteAllText(Path.Combine(folder, "badly-signed.zip.sig"), Convert.ToBase64String(new byte[256]));

            Assert.Empty(PackageLoader.EnumeratePacketInfos(LicenseStatusMode.Professional));
        }
    }
}
