using System;
using System.Threading.Tasks;

namespace A
{
    /// <summary>
    /// Runs tasks that nobody awaits.
    /// </summary>
    public static class ScanCommandRunner
    {
        /// <summary>Lets the task run; a fault goes to the handler.</summary>
        public static void A(Task task, Action<Exception> onFault)
        {
            FileWatch.TaskHelper.OnFault(task, onFault);
        }

        /// <summary>Completes the source as the task completes.</summary>
        public static void A<T>(Task<T> task, TaskCompletionSource<T> completion)
        {
            task.ContinueWith(done =>
            {
                if (done.IsCanceled)
                    completion.TrySetCanceled();
                else if (done.IsFaulted)
                    completion.TrySetException(done.Exception.InnerExceptions);
                else
                    completion.TrySetResult(done.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
