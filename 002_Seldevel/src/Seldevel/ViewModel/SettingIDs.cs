namespace Seldevel.ViewModel
{
    // Paths in the merged settings tree: the client settings and the server settings side by side, nodes named after their properties.
    public static class SettingIDs
    {
        public const string CLIENT_SHARED = "ClientSettings";
        public const string CLIENT_LIST = "ClientSettings.Configurations";
        public const string CLIENT_CONFIGURATION_SERVER_CHANGES = "ServerSettings";
        public const string CLIENT_CONFIGURATIONS = "ServerSettings.Configurations";
        public const string PER_CLIENT_CONFIGURATION_LIST = "Configurations";
        public const string CLIENT_CONFIGURATION_ID = "ID";
        public const string CLIENT_CONFIGURATION_NAME = "Name";
        public const string SHARED = "Shared";
        public const string CLIENT_CONFIGURATION = "Engine";
        public const string CLIENT_CONFIGURATION_PING_TYPE = "PingTypeID";
        public const string CLIENT_CONFIGURATION_PING_SPECIFIC = "PacketGenSettings";
        public const string DEFAULT_PING_TYPE = "CoreFoundationPacketGen";
    }
}
