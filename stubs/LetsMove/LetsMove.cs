// Stand-in for LetsMove (not served): on a Mac it moves the app bundle into the Applications folder. Here the program
// runs from its own folder, which is never moved on its own; a forced move copies that folder to the destination,
// and a relaunch starts the program found there.
using System;
using System.Diagnostics;
using System.IO;

public static class LetsMove
{
    public enum MoveResult
    {
        Success,
        Failed,
        Canceled,
        ExecutingBundleAndMaybeMoved
    }

    public static bool OnlyUseLocalAppsIfPreviouslyInstalled { get; set; }

    public static bool UseBundleNameForDestination { get; set; }

    public static MoveResult MoveToApplicationsFolderIfNecessary(ref Security.Authorization authorization, bool askUser, bool deleteOld, bool relaunch)
    {
        return MoveResult.Success;
    }

    public static MoveResult ForceMove(string destination, Security.Authorization authorization, bool deleteOld, bool replace, bool relaunch)
    {
        try
        {
            string source = Foundation.NSBundle.MainBundle.BundlePath;
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(destination, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, replace);
            }
            return MoveResult.Success;
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            return MoveResult.Failed;
        }
    }

    public static void DeleteOrTrash(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        else if (File.Exists(path))
            File.Delete(path);
    }

    public static void Relaunch(string path)
    {
        string program = Path.Combine(path, Path.GetFileName(Environment.ProcessPath));
        Process.Start(new ProcessStartInfo(File.Exists(program) ? program : path) { UseShellExecute = false });
    }
}
