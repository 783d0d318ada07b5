namespace Seldevel.NetworkDiscovery
{
    // Names and labels of the local device discovery: the protocol names the scanner tags devices with, and the texts of the Local Devices panel.
    public static class StringConstants
    {
        public const string PROTO_ARP_NAME = "ARP";
        public const string PROTO_ARP_DESC = "Reads the system's ARP table for devices on the local network.";
        public const string PROTO_SSDP_NAME = "SSDP";
        public const string PROTO_SSDP_DESC = "Finds devices that announce themselves with UPnP (SSDP).";
        public const string PROTO_MDNS_NAME = "mDNS";
        public const string PROTO_MDNS_DESC = "Finds devices that announce services with multicast DNS (Bonjour).";
        public const string PROTO_SUBNET_SCAN_NAME = "Subnet Scan";
        public const string PROTO_SUBNET_SCAN_DESC = "Pings every address on the local subnet.";
        public const string LABEL_DISCOVERY_METHODS = "Discovery methods:";
        public const string BTN_START_SCAN = "Start Scan";
        public const string BTN_STOP_SCAN = "Stop Scan";
        public const string BTN_RESTART_SCAN = "Restart Scan";
        public const string BTN_EXPORT_CSV = "Export CSV...";
        public const string BTN_ADD_SELECTED_SUMMARY = "Add Selected to Summary";
        public const string BTN_ADD_ALL_SUMMARY = "Add All to Summary";
        public const string BTN_OPEN_TARGET = "Open Target";
        public const string NEW_SUMMARY_NAME = "Local Devices";
        public const string MENU_ITEM_COPY_IP = "Copy IP Address";
        public const string MENU_ITEM_COPY_MAC = "Copy MAC Address";
        public const string MENU_ITEM_COPY_HOSTNAME = "Copy Hostname";
        public const string ALERT_SELECT_ITEM_TO_TRACE = "Select a device to trace.";
        public const string ALERT_ENABLE_METHOD_TO_START = "Enable at least one discovery method to start a scan.";
    }
}
