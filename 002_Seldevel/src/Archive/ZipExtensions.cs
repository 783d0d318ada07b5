/*
 * Extension methods that read ZipArchive entries as bytes or UTF-8 text, write bytes or UTF-8 text
 * into entries, and pack a directory tree into an archive. AddDirectory fixes the root path and
 * hands off to a recursive walk that names each entry by its file path relative to that root.
 */
using aka;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Archive
{
    public static class ZipExtensions
    {
        public static byte[] ReadEntryBytes(this ZipArchive thisObj, ZipArchiveEntry entry)
        {
            using (var outStream = new MemoryStream())
            {
                entry.Open().CopyTo(outStream);
                return outStream.ToArray();
            }
        }
        public static byte[] ReadEntryBytesByName(this ZipArchive thisObj, string name)
        {
            // Matches on Name, the part after the last path separator, ignoring case, so entries
            // with the same file name in different folders resolve to the first one listed.
            var entry = thisObj.Entries.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.InvariantCultureIgnoreCase));
            if(entry == null)
            {
                throw new ArgumentException(Messages2.GO() + name);
            }
            return thisObj.ReadEntryBytes(entry);
        }
        public static string ReadEntryText(this ZipArchive thisObj, string name)
        {
            return Encoding.UTF8.GetString(thisObj.ReadEntryBytesByName(name));
        }
        public static void WriteEntryText(this ZipArchiveEntry thisObj, string contents)
        {
            thisObj.WriteEntryBytes(Encoding.UTF8.GetBytes(contents));
        }
        public static void WriteEntryBytes(this ZipArchiveEntry thisObj, byte[] bytes)
        {
            using (var s = thisObj.Open())
            {
                s.Write(bytes, 0, bytes.Length);
            }
        }
        public static void AddDirectory(this ZipArchive zip, string dirPath, string filterPattern = null)
        {
            dirPath = Path.Combine(dirPath, Messages2.Go()).TrimEnd('!');
            // The root path's length stays fixed through the recursion so every file's entry name
            // is cut relative to the root rather than to its own subfolder.
            AddFiles(dirPath, dirPath.Length, ref zip, filterPattern);
        }
        private static void AddFiles(string dirPath, int length, ref ZipArchive zip, string filterPattern)
        {
            var files = Directory.GetFiles(dirPath, filterPattern ?? Messages2.bG());
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                var entryName = file.Substring(length).Replace(Messages2.bF(), Messages2.bD());
                // Only files become entries, so empty directories leave nothing in the archive;
                // each entry keeps the file's last write time.
                var entry = zip.CreateEntry(entryName);
                entry.LastWriteTime = fileInfo.LastWriteTime;
                using (var fileReader = File.OpenRead(file))
                using (var entryWriter = entry.Open())
                {
                    fileReader.CopyTo(entryWriter);
                }
            }
            
            // Files of each folder are added before its subfolders are walked.
            var folders = Directory.GetDirectories(dirPath);
            foreach (var folder in folders)
            {
                AddFiles(folder, length, ref zip, filterPattern);
            }
        }
    }
}
