using System.Net;

namespace AddressChecks
{
    public static class IPAddressChecks
    {
        public static bool IsLoopback(IPAddress address)
        {
            return address != null && IPAddress.IsLoopback(address);
        }
    }
}
