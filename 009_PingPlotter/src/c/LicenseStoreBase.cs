using System.Collections.Generic;
using System.IO;
using DeviceDiscovery;
using Seldevel.Licensing;

namespace c
{
    /// <summary>
    /// Where the licence service keeps its licence token: the file "license.token" in the data folder.
    /// </summary>
    public abstract class LicenseStoreBase : IStateHolder
    {
        public static string GetTokenPath() => Path.Combine(global::AppShell.AppHost.AppDataDirectory, "license.token");

        public virtual void SetState(LicenseToken state)
        {
            File.WriteAllText(GetTokenPath(), state.ToText());
        }

        public virtual LicenseToken GetState()
        {
            return File.Exists(GetTokenPath()) ? LicenseToken.Parse(File.ReadAllText(GetTokenPath())) : null;
        }

        public virtual void Reset()
        {
            File.Delete(GetTokenPath());
        }

        public virtual IEnumerable<IPayload> GetItems() => null;
    }
}
