namespace Caching
{
    /// <summary>
    /// These are const, so their values are compiled into every caller. Changing one means
    /// rebuilding the callers.
    /// </summary>
    public static class ProbeSources
    {
        /// <summary>
        /// Normal trace UI
        /// </summary>
        public const string TraceSource = "trace";
        /// <summary>
        /// Smartmon UI
        /// </summary>
        public const string PowerSource = "power";
        /// <summary>
        /// MagHub remote control interface
        /// </summary>
        public const string MagHubSource = "maghub";
        /// <summary>
        /// Cloud Connect
        /// </summary>
        public const string CloudConnectSource = "cloudconnect";
    }
}
