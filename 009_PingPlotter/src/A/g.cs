using System.Net;

namespace A
{
    public static class g
    {
        /// <summary>A sort key that orders addresses by their bytes (IPv4 before IPv6); no address sorts first.</summary>
        public static string B(IPAddress address)
        {
            if (address == null)
                return string.Empty;
            byte[] bytes = address.GetAddressBytes();
            return bytes.Length.ToString("D2") + System.Convert.ToHexString(bytes);
        }
    }
}
