/*
 * Returns a task that a one-shot NSTimer completes; the timer fires only while the calling
 * thread's run loop runs.
 */
using System;
using System.Threading.Tasks;
using Foundation;

namespace AppUi {
	public static class TimerDelay {
    public static Task Delay(TimeSpan delay) {
      TaskCompletionSource <object> tcs = new TaskCompletionSource<object>();
      NSTimer.CreateScheduledTimer(delay, t => {
          tcs.TrySetResult (null);
        });
      return tcs.Task;
    }
	}
}
