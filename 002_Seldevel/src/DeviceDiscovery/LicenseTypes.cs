using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace DeviceDiscovery
{
    public interface IStateHolder
    {
        void SetState(LicenseToken state);
        LicenseToken GetState();
        void Reset();
        IEnumerable<IPayload> GetItems();
    }

    public delegate void LicenseHandler(ILicense license);

    public interface IPayload
    {
        byte[] GetPayload();
        void SetPayload(byte[] payload);
        string GetLabel();
    }

    public delegate void LicenseUpdateHandler(ILicense license);

    public interface IRemoteClient
    {
        Task<string> PostFormAsync(Dictionary<string, string> formValues);
        Task<string> FetchTextAsync(string address, bool useCache);
        Task SubmitAsync(string content);
    }

    public delegate void LicenseNotifyHandler(ILicense license);
}
