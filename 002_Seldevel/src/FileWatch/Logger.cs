using System.Diagnostics;
using System.Threading;

namespace FileWatch
{
    /// <summary>
    /// Trace lines of the worker threads, each marked with the thread's name.
    /// </summary>
    public static class Logger
    {
        public static void SetThreadIdentity(string name)
        {
            Thread.CurrentThread.Name = name;
        }

        public static void Log(string message)
        {
            var thread = Thread.CurrentThread;
            Trace.WriteLine((thread.Name ?? thread.ManagedThreadId.ToString()) + ": " + message);
        }
    }
}
