/*
 * A synchronization context that runs every callback on the main thread. Post queues the callback
 * and returns at once, while Send blocks until the callback has run.
 */
using System;
using System.Threading;
using AppKit;
using CoreFoundation;
using Foundation;

namespace AppUi
{
    internal class MainThreadSyncContext : SynchronizationContext
    {
        public override SynchronizationContext CreateCopy()
        {
            return new MainThreadSyncContext();
        }
        public override void Post(SendOrPostCallback c, Object d)
        {
            NSRunLoop.Main.BeginInvokeOnMainThread(() => c(d));
        }
        public override void Send(SendOrPostCallback c, Object d)
        {
            NSRunLoop.Main.InvokeOnMainThread(() => c(d));
        }
    }
}
