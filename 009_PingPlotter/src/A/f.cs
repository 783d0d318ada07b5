using System.IO;

namespace A
{
    public static class f
    {
        /// <summary>
        /// The text of a file, or null when there is none.
        /// </summary>
        public static string a(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
