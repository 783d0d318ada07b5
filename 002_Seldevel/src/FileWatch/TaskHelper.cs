using System;
using System.Threading.Tasks;

namespace FileWatch
{
    public static class TaskHelper
    {
        /// <summary>
        /// Hands the error of a task that is not awaited to <paramref name="onFault"/>.
        /// </summary>
        public static void OnFault(Task task, Action<Exception> onFault)
        {
            task.ContinueWith(t => onFault(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The task's result; when it fails, the error goes to <paramref name="onFault"/> and the result is the default.
        /// </summary>
        public static async Task<T> OnFault<T>(Task<T> task, Action<Exception> onFault)
        {
            try
            {
                return await task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                onFault(e);
                return default(T);
            }
        }
    }
}
