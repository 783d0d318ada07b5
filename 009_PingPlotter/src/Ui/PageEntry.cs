using System;
using System.IO;
using DeviceDiscovery;
using Foundation;
using Seldevel.Licensing;

namespace Ui
{
    /// <summary>
    /// One of the local licence store's places for a licence payload: a file in a shared folder.
    /// </summary>
    public class PageEntry : IPayload
    {
        private readonly string folder;
        private readonly string name;

        /// <summary>Put before the file's name ("." hides it).</summary>
        public string aYs = string.Empty;

        /// <param name="getLicense">The licence service's licence; the entry keeps what it is given.</param>
        public PageEntry(string folder, string name, Func<ILicense> getLicense)
        {
            this.folder = folder;
            this.name = name;
        }

        public string GetLabel() => Path.Combine(folder, aYs + name);

        public byte[] GetPayload() => File.Exists(GetLabel()) ? File.ReadAllBytes(GetLabel()) : null;

        public void SetPayload(byte[] payload)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(GetLabel(), payload);
        }
    }

    /// <summary>
    /// One of the local licence store's places for a licence payload: the user's defaults, under a name of its own.
    /// </summary>
    public class RemotePageEntry : IPayload
    {
        private readonly string name;

        public RemotePageEntry(string name)
        {
            this.name = name;
        }

        public string GetLabel() => name;

        public byte[] GetPayload()
        {
            string text = NSUserDefaults.StandardUserDefaults.StringForKey(name);
            return text == null ? null : Convert.FromBase64String(text);
        }

        public void SetPayload(byte[] payload)
        {
            NSUserDefaults.StandardUserDefaults.SetString(Convert.ToBase64String(payload), name);
        }
    }
}
