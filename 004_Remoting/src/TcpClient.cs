/*
 * Client-side event fan-out. EventCallbackMap keys an EventHandlers per event name. Each
 * EventHandlers holds an optional first-called delegate and a set of further delegates, and tracks
 * whether the server side is subscribed. ShouldSubscribe and ShouldUnsubscribe tell the caller
 * when to send a subscribe or unsubscribe, and SetSubscribed or SetUnsubscribed record the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Remoting
{
    /// <summary>
    /// Adapts positional callbacks of zero to four arguments into one EventCallbackHandler call
    /// that carries the event name.
    /// </summary>
    public class EventCallbackHelper
    {
        EventCallbackHandler _invokedCallback;
        string _eventName;
        public EventCallbackHelper(string eventName, EventCallbackHandler invokedCallback)
        {
            _eventName = eventName;
            _invokedCallback = invokedCallback;
        }

        /// <summary>
        /// The params array packs the arguments, so Args2(a, b) calls the handler with the event
        /// name and [a, b].
        /// </summary>
        void InvokeCallback(params object[] args)
        {
            _invokedCallback(_eventName, args);
        }

        public void Args0()
        {
            InvokeCallback();
        }

        public void Args1(object arg1)
        {
            InvokeCallback(arg1);
        }

        public void Args2(object arg1, object arg2)
        {
            InvokeCallback(arg1, arg2);
        }

        public void Args3(object arg1, object arg2, object arg3)
        {
            InvokeCallback(arg1, arg2, arg3);
        }

        public void Args4(object arg1, object arg2, object arg3, object args4)
        {
            InvokeCallback(arg1, arg2, arg3, args4);
        }
    }

    /// <summary>
    /// Handlers of one event plus the server subscription flag used to decide when to subscribe or
    /// unsubscribe.
    /// </summary>
    public class EventHandlers
    {
        readonly ConcurrentDictionary<Delegate, MethodInfo> _delegates = new ConcurrentDictionary<Delegate, MethodInfo>(); //invoke the first called event first, then the rest
        public Delegate FirstCalledDelegate { get; set; }
        /// <summary>
        /// Changed only by SetSubscribed and SetUnsubscribed; both Should methods read it.
        /// </summary>
        bool isServerSideSubscribed;

        public int GetCount()
        {
            return _delegates.Count;
        }

        public void Add(Delegate handler)
        {
            // TryAdd keeps one entry per delegate, so adding an equal delegate again is a no-op
            // and that handler is not called twice.
            _delegates.TryAdd(handler, handler.GetMethodInfo());
        }

        public void Remove(Delegate handler)
        {
            _delegates.TryRemove(handler, out var mi);
        }

        /// <summary>
        /// The first-called delegate runs before the others; each other delegate is invoked through
        /// its MethodInfo on its Target, so args must match its parameters.
        /// </summary>
        public void Invoke(params object[] args)
        {
            FirstCalledDelegate?.DynamicInvoke(args);
            foreach (var kv in _delegates)
            {
                kv.Value?.Invoke(kv.Key.Target, args);
            }
        }

        /// <summary>
        /// True only when no handlers of either kind remain and the server is still marked
        /// subscribed.
        /// </summary>
        public bool ShouldUnsubscribe()
        {
            return _delegates.IsEmpty && FirstCalledDelegate == null && isServerSideSubscribed;
        }

        public bool ShouldSubscribe()
        {
            return (!_delegates.IsEmpty || FirstCalledDelegate != null) && !isServerSideSubscribed;
        }

        public void SetUnsubscribed()
        {
            isServerSideSubscribed = false; ;
        }

        public void SetSubscribed()
        {
            isServerSideSubscribed = true;
        }
    }

    public class EventCallbackMap : ConcurrentDictionary<string, EventHandlers>
    {
        /// <summary>
        /// Counts the first-called delegate as well: two regular handlers plus a first-called one
        /// give 3; an unknown event gives 0.
        /// </summary>
        public int GetCount(string eventName)
        {
            int count = 0;
            EventHandlers ehs = null;
            if (TryGetValue(eventName, out ehs))
            {
                count = ehs.GetCount();
                if (ehs.FirstCalledDelegate != null)
                {
                    count++;
                }
            }
            return count;
        }

        public void Add(string eventName, Delegate handler) 
        {
            var ehs = this.GetOrAdd(eventName, s => new EventHandlers());
            ehs.Add(handler);
        }

        /// <summary>
        /// Passing null clears the slot; setting a non-null handler while one is already set
        /// throws.
        /// </summary>
        public void SetFirstCalled(string eventName, Delegate handler)
        {
            var hs = this.GetOrAdd(eventName, s => new EventHandlers());
            if (hs.FirstCalledDelegate != null && handler != null)
            {
                throw new Exception("First event handler already subscribed for event " + eventName);
            }
            hs.FirstCalledDelegate = handler;
        }

        public void Remove(string eventName, Delegate handler)
        {
            EventHandlers ehs = null;
            if (TryGetValue(eventName, out ehs))
            {
                ehs.Remove(handler);
            }
        }

        /// <summary>
        /// Reflection wraps handler exceptions in TargetInvocationException, and rethrowing the
        /// inner one lets callers see the handler's own exception.
        /// </summary>
        public void Invoke(string eventName, params object[] args)
        {
            try
            {
                EventHandlers ehs = null;
                if (TryGetValue(eventName, out ehs))
                {
                    ehs.Invoke(args);
                }
            }
            catch (TargetInvocationException ex)
            {
                //exception were re-wrapped, so unwrap it
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
            }
        }
    }
}
