using System;
using System.Threading;
using Seldevel.ExceptionManagement;

namespace C
{
    /// <summary>
    /// Watches the main thread: every few seconds it posts a check there, and when a check has waited longer than the
    /// limit, the main thread is reported frozen (once for each time it freezes).
    /// </summary>
    public static class Cm
    {
        public static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan FrozenAfter = TimeSpan.FromSeconds(30);

        private static Timer timer;
        private static DateTime lastAnswer;
        private static bool reported;

        public static void A(Action<Action> invokeOnMainThread, Action<UIFrozenException> reportFrozen)
        {
            lastAnswer = DateTime.UtcNow;
            timer = new Timer(state =>
            {
                if (DateTime.UtcNow - lastAnswer > FrozenAfter)
                {
                    if (!reported)
                    {
                        reported = true;
                        reportFrozen(new UIFrozenException());
                    }
                    return;
                }
                invokeOnMainThread(() =>
                {
                    lastAnswer = DateTime.UtcNow;
                    reported = false;
                });
            }, null, CheckInterval, CheckInterval);
        }

        public static void a()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
