// Stand-in for the macOS CoreFoundation framework: the main run loop, dispatch queues and CFString.
using System;
using System.Threading.Tasks;
using Foundation;

namespace CoreFoundation
{
    public class CFRunLoop
    {
        public static CFRunLoop Main { get; } = new CFRunLoop();

        public void Run() => MainLoop.Run();

        public void Stop() => MainLoop.Stop();
    }

    public class DispatchQueue
    {
        readonly bool main;

        DispatchQueue(bool main)
        {
            this.main = main;
        }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue(true);

        public static DispatchQueue DefaultGlobalQueue { get; } = new DispatchQueue(false);

        public void DispatchAsync(Action action)
        {
            if (main)
                MainLoop.Post(action);
            else
                Task.Run(action);
        }

        public void DispatchAfter(DispatchTime when, Action action)
        {
            Task.Delay(when.Delay).ContinueWith(_ => DispatchAsync(action));
        }
    }

    public struct DispatchTime
    {
        public static readonly DispatchTime Now = new DispatchTime(TimeSpan.Zero);

        DispatchTime(TimeSpan delay)
        {
            Delay = delay;
        }

        public DispatchTime(DispatchTime when, TimeSpan delta) : this(when.Delay + delta)
        {
        }

        internal TimeSpan Delay { get; }
    }

    public class CFString : IDisposable
    {
        public CFString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public IntPtr Handle => IntPtr.Zero;

        public static string FromHandle(IntPtr handle) => null;

        public void Dispose()
        {
        }
    }
}
