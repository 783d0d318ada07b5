namespace Seldevel.Alerts.Actions
{
    public static class TypeIds
    {
        public const string SendEmail = "SendEmail";
    }
}
