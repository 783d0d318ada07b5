namespace MagHubShared
{
    /// <summary>
    /// Texts the clients show for what the hub or an agent reports.
    /// </summary>
    public static class ClientDisplayStringHelpers
    {
        public static string AgentStartTraceError(string error)
        {
            return "The agent could not start the trace: " + error;
        }

        public static string ApproachingLimit(int hostCount, int hostLimit)
        {
            return "PingPlotter is tracing " + hostCount + " of its " + hostLimit + " allowed targets.";
        }

        public static string RunningAtCapacity(int hostLimit)
        {
            return "PingPlotter is tracing all " + hostLimit + " of its allowed targets.";
        }
    }
}
