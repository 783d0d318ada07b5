namespace Seldevel
{
    public static class Strings
    {
        public const string MetaUIClientSettingsType = "ClientSettings";
        public const string TabConfigurationNew = "New Configuration";
    }
}
