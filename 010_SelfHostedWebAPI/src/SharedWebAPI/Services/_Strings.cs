namespace SharedWebAPI.Services
{
    /// <summary>
    /// The names the live share and no-authentication handlers give their identities, cookie and claim (read by nameof).
    /// </summary>
    internal static class _Strings
    {
        public const string LiveShare = "LiveShare";
        public const string LiveShareCookie = "LiveShareCookie";
        public const string SummaryID = "SummaryID";
        public const string None = "None";
        public const string Anonymous = "Anonymous";
    }
}
