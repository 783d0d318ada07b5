namespace DeviceDiscovery
{
    public static class VendorNames
    {
        /// <summary>
        /// The vendor as the device list shows it: the address block's organization, without surrounding blanks.
        /// </summary>
        public static string A(string organization)
        {
            return organization.Trim();
        }
    }
}
