using System;
using System.Reflection;
using System.Text;

namespace App.Metrics
{
    // The screens' files (pages, scripts, styles, layouts) by path: what a resolver added for it gives (a package's
    // files), else the file embedded in the program (ScreenResources); null when there is none.
    [Obfuscation(ApplyToMembers = true)]
    public class ResourceLoader
    {
        private event EventHandler<ResourceRequest> Resolving;

        public void AddResolver(EventHandler<ResourceRequest> resolver)
        {
            Resolving += resolver;
        }

        public byte[] ResolveBytes(string path)
        {
            ResourceRequest request = new ResourceRequest { Path = path };
            Resolving?.Invoke(this, request);
            return request.Handled ? request.Data : ScreenResources.Resources.GetBytes(path, false);
        }

        public string GetText(string path)
        {
            byte[] data = ResolveBytes(path);
            return data == null ? null : Encoding.UTF8.GetString(data).Trim('\uFEFF');
        }
    }

    // A file asked of the resolvers: one that has it sets Data and Handled (and may point Path at where it found it).
    [Obfuscation(ApplyToMembers = true)]
    public class ResourceRequest : EventArgs
    {
        public string Path;

        public byte[] Data;

        public bool Handled;
    }
}
