using System;
using System.Threading;
using System.Threading.Tasks;

namespace FileWatch
{
    public static class TimeoutRunner
    {
        /// <summary>
        /// Runs <paramref name="work"/> on the thread pool; throws OperationCanceledException when it takes
        /// longer than <paramref name="timeout"/> or the token is cancelled.
        /// </summary>
        public static async Task<T> RunAsync<T>(Func<T> work, TimeSpan timeout, CancellationToken cancellationToken)
        {
            using (var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                limit.CancelAfter(timeout);
                return await Task.Run(work, limit.Token).WaitAsync(limit.Token).ConfigureAwait(false);
            }
        }
    }
}
