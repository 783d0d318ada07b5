using System.Collections.Generic;
using DeviceDiscovery;
using Seldevel.Licensing;

namespace c
{
    /// <summary>
    /// Where the licence service keeps its licence token: the local licence store (Ui.LicenseStorage) saves, loads and
    /// deletes it.
    /// </summary>
    public abstract class LicenseStoreBase : IStateHolder
    {
        public abstract void SaveLicense(LicenseToken options);

        public abstract LicenseToken LoadLicense();

        public abstract void DeleteLicenseFiles();

        public virtual void SetState(LicenseToken state)
        {
            SaveLicense(state);
        }

        public virtual LicenseToken GetState()
        {
            return LoadLicense();
        }

        public virtual void Reset()
        {
            DeleteLicenseFiles();
        }

        public virtual IEnumerable<IPayload> GetItems() => null;
    }
}
