/*
 * Watches a directory tree and, on each file change reported by FileSystemWatcher, packs the whole
 * directory into a new SignedPackage and hands it to the registered handlers, which subscribe
 * through the two public methods.
 */
using System;
using System.IO;
using Events;

namespace FileWatch
{
  public class DirectoryMonitor
  {
    private string directory;
    private string packageName;
    private FileSystemWatcher watcher;
    private event Action<SignedPackage> Changed;

    public void AddChangedHandler(Action<SignedPackage> handler)
    {
      Changed += handler;
    }

    public void RemoveChangedHandler(Action<SignedPackage> handler)
    {
      Changed -= handler;
    }

    public DirectoryMonitor(string packageName, string directory)
    {
      this.directory = directory;
      this.packageName = packageName;
      watcher = new FileSystemWatcher(directory);
      watcher.Path = directory;
      watcher.EnableRaisingEvents = true;
      watcher.IncludeSubdirectories = true;
      watcher.Changed += OnChanged;
    }

    public SignedPackage ReadSnapshot()
    {
      byte[] data = PackageSigner.PackDirectory(directory, true);
      return new SignedPackage(packageName, data, false);
    }
    private void OnChanged(object sender, FileSystemEventArgs e)
    {
      // Reading the delegate once stops a concurrent RemoveChangedHandler from nulling it between
      // the check and the call.
      Action<SignedPackage> handler = Changed;
      if (handler != null)
        handler(ReadSnapshot());
    }
  }
}
