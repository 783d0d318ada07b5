using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FileWatch;

namespace F
{
    /// <summary>
    /// The data folder's lines of a support ticket's system state: what the folder holds, and the space left on its disk.
    /// </summary>
    public static class Fq
    {
        /// <summary>"Data folder PATH: N files, SIZE"; null when there is no such folder.</summary>
        public static Task<string> A(string path, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(path))
                    return null;
                FileInfo[] files = new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories);
                return "Data folder " + path + ": " + files.Length + " files, "
                    + FileSizeFormatter.ToFullByteWithSuffix(files.Sum(file => file.Length), 2, " ");
            }, ct);
        }

        /// <summary>"Free space for PATH: FREE of SIZE"; null when there is no such folder.</summary>
        public static Task<string> a(string path, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(path))
                    return null;
                var drive = new DriveInfo(path);
                return "Free space for " + path + ": " + FileSizeFormatter.ToFullByteWithSuffix(drive.AvailableFreeSpace, 2, " ")
                    + " of " + FileSizeFormatter.ToFullByteWithSuffix(drive.TotalSize, 2, " ");
            }, ct);
        }
    }
}
