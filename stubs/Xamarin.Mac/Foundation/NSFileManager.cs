// Stand-in for the macOS Foundation framework: the file manager and search paths over System.IO (macOS folder layout under the home folder and /).
using System;
using System.IO;
using System.Linq;

namespace Foundation
{
    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);

        public bool FileExists(string path, ref bool isDirectory)
        {
            isDirectory = Directory.Exists(path);
            return isDirectory || File.Exists(path);
        }

        public bool CreateDirectory(string path, bool createIntermediates, NSFileAttributes attributes)
        {
            Directory.CreateDirectory(path);
            return SetAttributes(attributes, path);
        }

        public bool CreateFile(string path, NSData data, NSFileAttributes attributes)
        {
            File.WriteAllBytes(path, data?.ToArray() ?? new byte[0]);
            return SetAttributes(attributes, path);
        }

        public NSFileAttributes GetAttributes(string path) =>
            FileExists(path) ? new NSFileAttributes { PosixPermissions = (short)File.GetUnixFileMode(path) } : null;

        public bool SetAttributes(NSFileAttributes attributes, string path)
        {
            if (attributes?.PosixPermissions != null)
                File.SetUnixFileMode(path, (UnixFileMode)attributes.PosixPermissions.Value);
            return true;
        }

        public string[] GetDirectoryContent(string path, out NSError error)
        {
            error = Directory.Exists(path) ? null : new NSError("No such directory: " + path);
            return error != null ? null : Directory.EnumerateFileSystemEntries(path).Select(Path.GetFileName).ToArray();
        }

        public string[] GetDirectoryContentRecursive(string path, out NSError error)
        {
            error = Directory.Exists(path) ? null : new NSError("No such directory: " + path);
            return error != null ? new string[0] : Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories).Select(p => Path.GetRelativePath(path, p)).ToArray();
        }

        public bool Replace(NSUrl originalItem, NSUrl newItem, string backupItemName, NSFileManagerItemReplacementOptions options, out NSUrl resultingItemUrl, out NSError error)
        {
            resultingItemUrl = null;
            error = null;
            try
            {
                var original = originalItem.Path.TrimEnd('/');
                var replacement = newItem.Path.TrimEnd('/');
                if (Directory.Exists(original))
                    Directory.Delete(original, true);
                else if (File.Exists(original))
                    File.Delete(original);
                if (Directory.Exists(replacement))
                    Directory.Move(replacement, original);
                else
                    File.Move(replacement, original);
                resultingItemUrl = originalItem;
                return true;
            }
            catch (Exception e)
            {
                error = new NSError(e.Message);
                return false;
            }
        }
    }

    public class NSFileAttributes
    {
        public short? PosixPermissions { get; set; }
    }

    public static class NSSearchPath
    {
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
        {
            var root = domainMask == NSSearchPathDomain.User ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : "/";
            switch (directory)
            {
                case NSSearchPathDirectory.ApplicationDirectory: return new[] { Path.Combine(root, "Applications") };
                case NSSearchPathDirectory.LibraryDirectory: return new[] { Path.Combine(root, "Library") };
                case NSSearchPathDirectory.CachesDirectory: return new[] { Path.Combine(root, "Library", "Caches") };
                default: return new[] { Path.Combine(root, "Library", "Application Support") };
            }
        }
    }
}
