using System;

namespace A
{
    /// <summary>
    /// What the program's HTML pages are shown with: the operating system the pages are styled for, whether the
    /// system is in dark mode, and whether the engine runs as a service rather than inside the app.
    /// </summary>
    public static class HtmlDocument
    {
        public static string BF;

        public static Func<bool> Bf;

        public static bool BG;
    }
}
