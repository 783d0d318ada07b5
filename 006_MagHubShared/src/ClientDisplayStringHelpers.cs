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
    }
}
