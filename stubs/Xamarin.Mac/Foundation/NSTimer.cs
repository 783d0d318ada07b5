// Stand-in for the macOS Foundation framework: threads, run loops and timers on the one main loop.
using System;
using System.Threading;

namespace Foundation
{
    public class NSThread : NSObject
    {
        public static NSThread Current => new NSThread();

        public static bool IsMain => MainLoop.IsMainThread;

        public static double Priority { get; set; } = 0.5;

        public bool IsMainThread => MainLoop.IsMainThread;
    }

    public class NSRunLoop : NSObject
    {
        public static NSRunLoop Main { get; } = new NSRunLoop();
    }

    public class NSTimer : NSObject
    {
        readonly Timer timer;
        readonly Action<NSTimer> action;
        readonly bool repeats;

        NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action)
        {
            this.action = action;
            this.repeats = repeats;
            IsValid = true;
            var period = repeats ? interval : Timeout.InfiniteTimeSpan;
            timer = new Timer(_ => MainLoop.Post(Fire), null, interval, period);
        }

        public bool IsValid { get; private set; }

        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => new NSTimer(when, false, action);

        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => new NSTimer(TimeSpan.FromSeconds(seconds), false, action);

        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => new NSTimer(when, true, action);

        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => new NSTimer(TimeSpan.FromSeconds(seconds), true, action);

        void Fire()
        {
            if (!IsValid)
                return;
            if (!repeats)
                Invalidate();
            action(this);
        }

        public void Invalidate()
        {
            IsValid = false;
            timer.Dispose();
        }
    }
}
