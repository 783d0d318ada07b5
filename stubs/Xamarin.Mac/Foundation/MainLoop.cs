// Stand-in for the macOS main run loop (Foundation): one loop on the thread that runs it, executing posted work in order.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Foundation
{
    internal static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static int mainThreadId = -1;
        static int depth;
        static bool stopRequested;

        internal static bool IsMainThread => mainThreadId == -1 || Environment.CurrentManagedThreadId == mainThreadId;

        internal static void Adopt()
        {
            if (mainThreadId == -1)
                mainThreadId = Environment.CurrentManagedThreadId;
        }

        internal static void Post(Action action) => queue.Add(action);

        internal static void Send(Action action)
        {
            if (IsMainThread || depth == 0)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Throw(error);
        }

        internal static void Run(Action first = null)
        {
            Adopt();
            SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
            stopRequested = false;
            depth++;
            try
            {
                first?.Invoke();
                while (!stopRequested)
                    queue.Take()();
            }
            finally
            {
                depth--;
                stopRequested = false;
            }
        }

        internal static void Stop()
        {
            Post(() => stopRequested = true);
        }

        // As on the Mac, awaits begun on the main thread continue on it.
        sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state));
        }
    }
}
