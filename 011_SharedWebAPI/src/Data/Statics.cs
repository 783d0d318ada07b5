namespace SharedWebAPI.Data
{
    /// <summary>
    /// Keys of the key/value store (IKVPService) the web API reads itself.
    /// </summary>
    public static class Statics
    {
        public const string GoogleBackupPass = "GoogleBackupPass";
    }
}
