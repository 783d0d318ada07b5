namespace Seldevel.Alerts.ActionParams
{
    // Attachment tags of the e-mail templates and their parameters: a tag is "#attach_" and its kind ({{#attach_timegraph '{of_last:"60 seconds",width:900,height:350}'}}).
    public static class Constants
    {
        public const string ACTION_RESULT_SUCCESS = "success";

        public const string ALERT_ACTION_ATTACH_OBJECTS = "attach_*";
        public const string ALERT_ACTION_ATTACH_OBJECTS_DESC = "Attachment tags take their parameters as an object: of_last (a time span such as \"60 minutes\"), width and height (pixels), samples (data files).";
        public const string ALERT_ACTION_ATTACH_TIMEGRAPH = "timegraph";
        public const string ALERT_ACTION_ATTACH_TIMEGRAPH_DESC = "Attaches a time graph image of the target.";
        public const string ALERT_ACTION_ATTACH_TRACEGRAPH = "tracegraph";
        public const string ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH = "graphs";
        public const string ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH_DESC = "Attaches one image with the trace graph and the time graph.";
        public const string ALERT_ACTION_ATTACH_CONFIG_BACKUP = "data";
        public const string ALERT_ACTION_ATTACH_CONFIG_BACKUP_DESC = "Attaches the collected data as a .pp2 file.";

        public const string ALERT_ACTION_ATTACH_PARAM_OF_LAST = "of_last";
        public const string ALERT_ACTION_ATTACH_PARAM_OF_LAST_DEFAULT_VALUE = "60 minutes";
        public const string ALERT_ACTION_ATTACH_PARAM_WIDTH = "width";
        public const string ALERT_ACTION_ATTACH_PARAM_HEIGHT = "height";
        public const string ALERT_ACTION_ATTACH_PARAM_BACKUP_SN = "samples";
    }
}
