using System;
using System.IO;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// A sent call waiting for its response.
    /// </summary>
    public abstract class WaitableMessageBase
    {
        public int MessageID { get; }

        public string Signature { get; set; }

        public DateTime TimeStarted { get; set; }

        public abstract bool IsComplete { get; }

        protected WaitableMessageBase(int messageID)
        {
            MessageID = messageID;
        }

        public abstract void SetResult(object result);

        public abstract void SetException(Exception exception);

        public abstract void SetCancelled();
    }

    public class WaitableMessage<T> : WaitableMessageBase
    {
        public TaskCompletionSource<T> TaskCompletionSource { get; } = new TaskCompletionSource<T>();

        public override bool IsComplete => TaskCompletionSource.Task.IsCompleted;

        public WaitableMessage(int messageID) : base(messageID)
        {
        }

        public override void SetResult(object result)
        {
            try
            {
                TaskCompletionSource.TrySetResult(result == null ? default(T) : (T)result);
            }
            catch (InvalidCastException ex)
            {
                TaskCompletionSource.TrySetException(ex);
            }
        }

        public override void SetException(Exception exception)
        {
            TaskCompletionSource.TrySetException(exception);
        }

        public override void SetCancelled()
        {
            TaskCompletionSource.TrySetCanceled();
        }
    }

    public static class TransportHelper
    {
        /// <summary>
        /// Reads exactly count bytes into buffer, from offset on; -1 once the stream has ended or was closed.
        /// </summary>
        public static int ReadBytes(Stream stream, byte[] buffer, int count, int offset = 0)
        {
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = stream.Read(buffer, offset + read, count - read);
                    if (n <= 0)
                    {
                        return -1;
                    }
                    read += n;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is NullReferenceException)
            {
                return -1;
            }

            return read;
        }
    }
}
