namespace Seldevel.Alerts.Actions
{
    public partial class TrayNotification
    {
        private const string _t902 = "message";
        private const string _t1072005 = "The notification was shown.";
        private const string _t15100 = "TrayNotification";
        private const string _t151 = "Show a Notification";
        private const string _t2053 = "Notification shown";
    }
}
