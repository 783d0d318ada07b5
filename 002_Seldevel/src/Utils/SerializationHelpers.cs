namespace Utils
{
    /// <summary>
    /// Imported by CloudConnectHost (<c>using static</c>); none of its callers needs a member yet.
    /// </summary>
    public static class SerializationHelpers
    {
    }
}
