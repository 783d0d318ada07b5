namespace c
{
    /// <summary>The update server's addresses.</summary>
    public static class cR
    {
        /// <summary>Where the version check posts (the update server; its stand-in is stubs/UpdateServer).</summary>
        public const string LE = "http://127.0.0.1:48084/version";
    }
}
