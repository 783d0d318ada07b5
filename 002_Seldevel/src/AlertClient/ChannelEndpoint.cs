using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace AlertClient
{
    /// <summary>
    /// A named semaphore of one slot, held across processes: the holder keeps a lock file of the name in the temporary
    /// folder open (named semaphores are not had on every system).
    /// </summary>
    public sealed class ChannelEndpoint
    {
        private static readonly ConcurrentDictionary<string, ChannelEndpoint> opened = new ConcurrentDictionary<string, ChannelEndpoint>();

        private readonly string path;
        private FileStream held;

        /// <param name="initialCount">Free slots at first: one.</param>
        /// <param name="maximumCount">Slots: one.</param>
        public ChannelEndpoint(int initialCount, int maximumCount, string name)
        {
            path = Path.Combine(Path.GetTempPath(), name + ".lock");
            opened[name] = this;
        }

        /// <summary>
        /// The semaphore of the name this process made already.
        /// </summary>
        public static bool TryOpenExisting(string name, out ChannelEndpoint endpoint)
        {
            return opened.TryGetValue(name, out endpoint);
        }

        /// <summary>
        /// Takes the slot if it is free or comes free within the time (ms).
        /// </summary>
        public bool TryAcquire(int millisecondsTimeout)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            while (true)
            {
                lock (this)
                {
                    if (held == null)
                    {
                        try
                        {
                            held = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                            return true;
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
                if (DateTime.UtcNow >= until)
                    return false;
                Thread.Sleep(20);
            }
        }

        public void Release()
        {
            lock (this)
            {
                held?.Dispose();
                held = null;
            }
        }
    }
}
