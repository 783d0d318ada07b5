namespace D
{
    /// <summary>
    /// A downloaded update: its version and the bytes of its zip archive (AlertLog.Views.AppUpdateInstaller installs it).
    /// </summary>
    public class UpdateArchive
    {
        private readonly string version;
        private readonly byte[] bytes;

        public UpdateArchive(string version, byte[] bytes)
        {
            this.version = version;
            this.bytes = bytes;
        }

        public string GetVersion() => version;

        public byte[] GetBytes() => bytes;
    }
}
