/*
 * Supplies resource bytes to the base ResourceLoader, either from the app bundle or from a
 * directory on disk whose path comes from a JSON setting. The first time such a path is present,
 * the user is asked once per process through a modal alert. The answer is kept in the static
 * sApproved for every instance, and a refusal sends all loads back to the bundle.
 */
using System;
using System.IO;
using AppKit;
using App.Metrics;
using Foundation;
using a;
using c;
using App.Platform;

namespace Ui
{
    public class ResourceProvider : ResourceLoader
    {
        static bool? sApproved;

        public void RegisterResource(string moduleId, System.IO.Compression.ZipArchive fragment)
        {
            // Stores the archive under its module id in the base class's dY.
            this.dY[moduleId] = fragment;
        }

        public override byte[] LoadBytes(string resourceName)
        {
            if (!String.IsNullOrEmpty(resourceName))
            {
                string macDirInt = null;
                // check to see if :optional: external access is configured
                if (DebugLogging.A())
                {
                    // The directory comes from a JSON token's string value, or from a fallback
                    // string when that value is null.
                    macDirInt = ((Newtonsoft.Json.Linq.JToken)DebugLogging.a())
                        .Value<string>(StringTable.Bv()) ?? StringTable.M();
                }

                if (!String.IsNullOrEmpty(macDirInt))
                {
                    // check to see if this is the first time we're allowing external access
                    if (sApproved == null)
                    {
                        NSAlert alert = new NSAlert();
                        alert.AlertStyle = NSAlertStyle.Informational;

                        alert.InformativeText = StringTable.BW()
                            + macDirInt 
                            + StringTable.Bw();

                        alert.MessageText = StringTable.BX()
                            + macDirInt 
                            + StringTable.Bw();

                        alert.AddButton(StringTable.aO());
                        alert.AddButton(StringTable.ao());
                        // RunModal blocks until the user clicks, and only the first button counts
                        // as approval.
                        nint buttonCode = alert.RunModal();
                        if (buttonCode == (int)NSAlertButtonReturn.First)
                        {
                            sApproved = true;
                        }
                        else
                        {
                            sApproved = false;
                        }
                    }

                    // if they don't allow access; just bail to normal packaged routine
                    if (!sApproved.GetValueOrDefault())
                    {
                        macDirInt = null;
                    }
                }

                if (!String.IsNullOrEmpty(macDirInt))
                {
                    string path = Path.Combine(macDirInt, resourceName);
                    // A directory that is missing or empty falls through to the bundle copy of the
                    // resource.
                    if (Directory.Exists(path))
                    {
                        if (Directory.GetFileSystemEntries(path).Length > 0)
                        {
                            // The whole subdirectory named after the resource is packed into one
                            // byte array.
                            return FileWatch.PackageSigner.PackDirectory(path, true);
                        }
                    }
                }
            }

            // An empty resourceName, a refused prompt or no usable directory all end up here.
            NSUrl url = NSBundle.MainBundle.GetUrlForResource(resourceName, StringTable.BG(), StringTable.Bx());
            if (url == null || url.Path == null)
            {
                // A resource missing from the bundle throws, carrying its name in the message,
                // instead of returning null.
                throw new Exception(StringTable.BY() + resourceName + StringTable.By());
            }

            return File.ReadAllBytes(url.Path);
        }

        public NSImage GetImage(string name)
        {
            // Wraps the bytes returned for the name in an NSImage.
            return new NSImage(NSData.FromArray(this.a(name)));
        }
    }
}
