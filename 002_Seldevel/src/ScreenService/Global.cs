namespace ScreenService
{
    // Names under which the screen scripts see what ScreenServer hands them, and the page folder of the alert editors.
    public static class Global
    {
        public const string Alerts = "Alerts";
        public const string TRAITS = "traits";
        public const string MERGE_TRAITSFILE_FUNC = "mergeTraitsFromFile";
        public const string MERGE_TRAITSDATA_FUNC = "mergeTraitsFromString";
        public const string ALERT_METADATA_SET_FUNC = "setMetaData";
        public const string EDITABLE_SETTINGS = "settings";
        public const string ALERT_WORKING_DATA = "workingData";
        public const string ALERT_JSDATA = "jsData";
        public const string QUERY_KEY = "query";
        public const string ALERT_PARAMS = "params";
        public const string ALERT_EXCEPTION_KEY = "exceptionDisplayMode";
        public const string SCREENSERVICE_PLATFORM = "platform";
        public const string ALERT_INTERFACES = "interfaces";
    }
}
