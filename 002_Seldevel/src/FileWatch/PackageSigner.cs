using System.IO;
using System.IO.Compression;

namespace FileWatch
{
    public static class PackageSigner
    {
        // The folder's files as a package (a zip, entries by their paths in the folder).
        public static byte[] PackDirectory(string directory, bool recursive)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(directory, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    {
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(directory, file).Replace('\\', '/'));
                    }
                }
                return buffer.ToArray();
            }
        }
    }
}
