namespace Targets
{
    /// <summary>
    /// What a grid id of the web interface names.
    /// </summary>
    public enum IdKind
    {
        Summary,
        Sentinel,
        Collector
    }
}
