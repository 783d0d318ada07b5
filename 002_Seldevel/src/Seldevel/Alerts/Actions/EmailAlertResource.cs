namespace Seldevel.Alerts.Actions
{
    public static class EmailAlertResource
    {
        public const string SendEmail = "Send Email";
        public const string TestAlertSuccess = "The test email was sent.";
        public const string SentEmailCommaTo = "Sent email, to ";
        public const string Attach = "Could not attach ";
    }
}
