/*
 * Reads and sets a file's POSIX permission bits through the default file manager.
 */
using Foundation;

namespace AppUi
{
    public static class FilePermissions
    {
        /// <summary>
        /// 511 is octal 777: read, write and execute for the owner, group and others.
        /// </summary>
        public const short DefaultPermissions = 511;

        public static void SetPermissions(string filePath, short perm)
        {
            NSFileManager.DefaultManager.SetAttributes(new NSFileAttributes()
            {
                PosixPermissions = perm
            }, filePath);
        }
        public static void SetPermissions(string filePath)
        {
            SetPermissions(filePath, DefaultPermissions);
        }

        public static short? GetPermissions(string filePath)
        {
            NSFileAttributes attributes = NSFileManager.DefaultManager.GetAttributes(filePath);

            // Null when the file manager returns no attributes for the path.
            return attributes?.PosixPermissions;
        }
    }
}
