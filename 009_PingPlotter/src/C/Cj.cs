namespace C
{
    /// <summary>
    /// A file or folder a support ticket attaches, under its title (ReportSender packs them).
    /// </summary>
    public class Cj
    {
        public string Title { get; }

        public string Path { get; }

        public Cj(string title, string path)
        {
            Title = title;
            Path = path;
        }
    }
}
