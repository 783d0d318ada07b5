using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace C
{
    /// <summary>Sets a report file's permissions (so the app and the service both read it).</summary>
    public delegate void SenderCallback(string path);

    /// <summary>
    /// Keeps the crash reports: each exception bundle as &lt;id&gt;.json in the crash folder. For a support ticket it packs
    /// the crash folders, settings and logs in one zip archive.
    /// </summary>
    public class ReportSender
    {
        private readonly string crashDirectory;
        private readonly SenderCallback setPermissions;

        public ReportSender(string crashDirectory, SenderCallback setPermissions)
        {
            this.crashDirectory = crashDirectory;
            this.setPermissions = setPermissions;
        }

        /// <summary>Keeps a bundle recorded without the dialog (a crash, or an exception only recorded).</summary>
        public void a(ExceptionBundle bundle)
        {
            A(bundle);
        }

        /// <summary>Keeps the bundle in the crash folder.</summary>
        public void A(ExceptionBundle bundle)
        {
            Directory.CreateDirectory(crashDirectory);
            string path = Path.Combine(crashDirectory, bundle.Id + ".json");
            File.WriteAllText(path, bundle.ToJson(Formatting.Indented));
            setPermissions(path);
        }

        /// <summary>The files and folders that are there, each under its title, in a zip archive; null if none is.</summary>
        public Archive A(IEnumerable<Cj> paths)
        {
            var buffer = new MemoryStream();
            int count = 0;
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (Cj entry in paths)
                {
                    string[] files = Directory.Exists(entry.Path) ? Directory.GetFiles(entry.Path, "*", SearchOption.AllDirectories)
                        : File.Exists(entry.Path) ? new[] { entry.Path } : new string[0];
                    string root = Directory.Exists(entry.Path) ? entry.Path : Path.GetDirectoryName(entry.Path);
                    foreach (string file in files)
                    {
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = zip.CreateEntry(entry.Title + "/" + Path.GetRelativePath(root, file)).Open())
                            source.CopyTo(target);
                        count++;
                    }
                }
            }
            return count == 0 ? null : new Archive(buffer.ToArray());
        }

        /// <summary>A zip archive of report files.</summary>
        public class Archive
        {
            private readonly byte[] bytes;

            public Archive(byte[] bytes)
            {
                this.bytes = bytes;
            }

            public byte[] A() => bytes;
        }
    }
}
