/*
 * Looks up files shipped in the app bundle's resources by a case-insensitive relative path. It
 * returns them as file paths, URLs, streams, byte arrays, UTF-8 strings or images. On first use a
 * lazy cache walks the whole resource folder once and maps each lowercased relative path to a
 * resource URL. Every lookup lowercases its key the same way and goes through FindUrl or FindPath,
 * and the path-based helpers strip leading slashes and split the path before calling FindUrl. One
 * shared instance also serves the IContentStore interface, where missing files yield null.
 */
namespace Menus
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Ui;

    using static App.Platform.StringTable;

    public class BundleFileProvider : IContentStore
    {
        /// <summary>Private constructor to enforce singleton use.</summary>
        private BundleFileProvider() { }

        // interface implementation
        byte[] IContentStore.ReadBytes(string name) => LoadBytes(name, false);

        /// <summary>
        /// The interface members pass false for shouldThrow, so a missing resource gives null
        /// rather than a FileNotFoundException.
        /// </summary>
        string IContentStore.ReadString(string name) => ReadStringFromPath(name, false);

        Stream IContentStore.OpenRead(string name) => OpenFileFromPath(name, false);

        /// <summary>
        /// Shared instance used through the interface; the static helpers need no instance.
        /// </summary>
        public static readonly IContentStore Instance = new BundleFileProvider();

        /// <summary>
        /// Built by BuildCache on first access to Value; Lazy's default mode runs the build once
        /// even if threads race, and the map is then reused for the life of the process.
        /// </summary>
        private static Lazy<Dictionary<string, Foundation.NSUrl>> Cache = new Lazy<Dictionary<string, Foundation.NSUrl>>(BuildCache);

        private static Dictionary<string, Foundation.NSUrl> BuildCache()
        {
            var cache = new Dictionary<string, Foundation.NSUrl>();

            // Lists every entry under the resource folder, recursively, as paths relative to it;
            // the error out-parameter is discarded.
            var allFiles = Foundation.NSFileManager.DefaultManager.GetDirectoryContentRecursive(
                Foundation.NSBundle.MainBundle.ResourcePath, out var _);

            foreach (var file in allFiles)
            {
                // Escaping makes names with spaces or reserved characters valid as a relative URL
                // string, which is then resolved against the bundle's resource URL.
                var percentEscapedFile = (string)Foundation.NSUrlUtilities_NSString.CreateStringByAddingPercentEscapes(new Foundation.NSString(file), Foundation.NSStringEncoding.UTF8);
                var url = new Foundation.NSUrl(percentEscapedFile, Foundation.NSBundle.MainBundle.ResourceUrl);
                // Keys are lowercased so lookups are case-insensitive; two entries differing only
                // in case would make Add throw ArgumentException and fail the whole cache build.
                cache.Add(file.ToLowerInvariant(), url);
            }

            return cache;
        }

        public static string ResolvePath(string directory, string fileName)
        {
            // Returns the file-system path of the matching URL, or throws FileNotFoundException
            // when no entry matches.
            return FindUrl(directory, fileName, EmptyText()).Path;
        }

        public static string ResolveDefaultPath(string fileName)
        {
            return FindUrl(EmptyText(), fileName, EmptyText()).Path;
        }

        public static string FindPath(string name, bool shouldThrow = true)
        {
            // Matches the whole relative name as given, so it must carry no leading slash:
            // 'Images/Logo.png' finds key 'images/logo.png'.
            if (Cache.Value.TryGetValue(name.ToLowerInvariant(), out var url))
            {
                return url.Path;
            }

            if (shouldThrow)
            {
                throw new FileNotFoundException(GetString707() + name);
            }

            return null;
        }

        public static Foundation.NSUrl FindUrl(string directory, string nameWithoutExtension, string extension, bool shouldThrow = true)
        {
            // Example: ('images', 'Logo', '.png') combines to 'images/Logo.png' and lowercases to
            // 'images/logo.png', the form the cache keys use.
            var name = Path.Combine(directory, nameWithoutExtension + extension).ToLowerInvariant();
            if (Cache.Value.TryGetValue(name, out var url))
            {
                return url;
            }

            if (shouldThrow)
            {
                throw new FileNotFoundException(GetString708() + name);
            }

            return null;
        }

        public static FileStream OpenFile(string directory, string nameWithoutExtension, string extension, bool shouldThrow = true)
        {
            // With shouldThrow false, a missing file makes FindUrl return null and the
            // null-conditional carries that through to a null result.
            var url = FindUrl(directory, nameWithoutExtension, extension, shouldThrow)?.Path;

            if (url == null)
            {
                return null;
            }

            // The caller owns the returned stream and must dispose it.
            return File.OpenRead(url);
        }

        public static FileStream OpenFileAt(string directory, string fileName, bool shouldThrow = true)
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            return OpenFile(directory, nameWithoutExtension, extension, shouldThrow);
        }

        public static FileStream OpenFileFromPath(string path, bool shouldThrow = true)
        {
            // Leading slashes are trimmed because cache keys are relative: '/images/Logo.png'
            // becomes directory 'images', name 'Logo', extension '.png'.
            var directory = Path.GetDirectoryName(path).TrimStart('/');
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            return OpenFile(directory, nameWithoutExtension, extension, shouldThrow);
        }

        public static AppKit.NSImage LoadImage(string path, bool shouldThrow = true)
        {
            var directory = Path.GetDirectoryName(path);
            var trimmedDirectory = directory.TrimStart('/');

            var nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            var url = FindUrl(trimmedDirectory, nameWithoutExtension, extension, shouldThrow);
            if (url == null)
            {
                return null;
            }

            // Reads the whole file into memory and builds the image from that data.
            var data = Foundation.NSData.FromUrl(url);
            return new AppKit.NSImage(data);
        }

        public static byte[] LoadBytes(string path, bool shouldThrow = true)
        {
            var directory = Path.GetDirectoryName(path);
            var trimmedDirectory = directory.TrimStart('/');

            var nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            var url = FindUrl(trimmedDirectory,  nameWithoutExtension, extension, shouldThrow);
            if (url == null)
            {
                return null;
            }

            var data = Foundation.NSData.FromUrl(url);
            // Copies the NSData contents into a managed array.
            return data.ToArray();
        }

        public static string ReadStringFile(string directory, string nameWithoutExtension, string extension, bool shouldThrow = true)
        {
            var url = FindUrl(directory, nameWithoutExtension, extension, shouldThrow);
            if (url == null)
            {
                return null;
            }

            var data = Foundation.NSData.FromUrl(url);
            // The file's bytes are decoded as UTF-8.
            return (string)Foundation.NSString.FromData(data, Foundation.NSStringEncoding.UTF8);
        }

        public static string ReadStringAt(string directory, string fileName, bool shouldThrow = true)
        {
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            return ReadStringFile(directory, nameWithoutExtension, extension, shouldThrow);
        }

        public static string ReadStringFromPath(string path, bool shouldThrow = true)
        {
            // Same splitting as OpenFileFromPath, then the file is read as text.
            var directory = Path.GetDirectoryName(path).TrimStart('/');
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);

            return ReadStringFile(directory, nameWithoutExtension, extension, shouldThrow);
        }
    }
}
