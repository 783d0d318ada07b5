/*
 * Builds ZIP archives in memory and returns their bytes: each method writes text entries at the
 * fastest compression level into a ZipArchive over a MemoryStream, and copies the stream out only
 * after the archive is disposed.
 */
using aka;
using System.IO;
using System.IO.Compression;

namespace Archive
{
    public static class ZipCreator
    {
        public static byte[] CreateSingleEntry(string fileName, string contents)
        {
            using (var zipToOpen = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream stays usable after the archive's disposal
                // writes the central directory.
                using (var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(fileName, CompressionLevel.Fastest);
                    using (var writer = entry.Open())
                    using (var sw = new StreamWriter(writer))
                    {
                        sw.Write(contents);
                    }
                }
                return zipToOpen.ToArray();
            }
        }
        
        /// <summary>
        /// files alternates names and contents, e.g. ("a.txt", "x", "b.txt", "y") gives two
        /// entries, so the count must be even.
        /// </summary>
        public static byte[] CreateFromPairs(params string[] files)
        {
            using (var zipToOpen = new MemoryStream())
            {
                using (var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, true))
                {
                    for (int i = 0; i < files.Length; i += 2)
                    {
                        var entry = archive.CreateEntry(files[i], CompressionLevel.Fastest);
                        using (var writer = entry.Open())
                        using (var sw = new StreamWriter(writer))
                        {
                            sw.Write(files[i + 1]);
                        }
                    }
                }
                return zipToOpen.ToArray();
            }
        }
    }
}
