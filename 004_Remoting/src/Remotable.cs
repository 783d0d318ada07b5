using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// Remotable provides a client API interface to a service.
    /// Remotable contains all message serialization and parsing,
    /// all method to message routing, event subscription, etc.
    /// </summary>
    public abstract class Remotable : RemotableBase
    {
        private IClientTransport _transport;
        private static Object syncRoot = new Object();

        public IClientTransport Transport
        {
            get
            {
                return _transport;
            }
        }

        /// <summary>
        /// When an exception occurs on the transport thread, this event will be fired.
        /// Once the exception has been signaled,
        /// you should treat the using the Remotable as an "invalid operation."
        /// If you use async remote methods,
        /// the transport exceptions will get set directly on the Task objects
        /// and you will not see the event.
        /// </summary>
        public event EventHandler<Exception> ContextExceptionEvent;

        public Remotable()
        { }

        public Remotable(string contractID, IClientTransport transport)
        {
            ContractID = contractID;
            SetTransport(transport);
        }

        /// <summary>
        /// Subclasses may use this to create a strong client API type.
        /// </summary>
        /// <param name="transport"></param>
        public virtual void SetTransport(IClientTransport transport)
        {
            // Detach from the previous transport first, so a re-targeted remotable is not notified
            // by both.
            if (_transport != null)
            {
                _transport.ConnectionChangedEvent -= OnConnectionChanged;
            }
            _transport = transport;
            _transport.RegisterRemotable(this);
            // Removing before adding keeps exactly one subscription, even when SetTransport is
            // called again with the same transport, as happens for Remotables returned in
            // responses.
            _transport.ConnectionChangedEvent -= OnConnectionChanged;
            _transport.ConnectionChangedEvent += OnConnectionChanged;
        }

        /// <summary>
        /// This will be called by the transport for each message received.
        /// If it's a method call, it will invoke it. 
        /// If it's an event, it will call the registered delegate(s).
        /// If it is a method response it will wait for it to check a pending message.
        /// It could be specialized by a client API break up individual functions by class.
        /// </summary>
        /// <param name="message"></param>
        private void ProcessMessage(Message message)
        {
            try
            {
                if (message.Type == MessageType.InvokeFunction
                    && !String.IsNullOrEmpty(message.FunctionName))
                {
                    object returnValue = null;
                    // The lookup is by name only. GetMethod throws AmbiguousMatchException for
                    // overloaded names, which the catch below returns as a RemoteError.
                    var methodInfo = GetType().GetMethod(message.FunctionName);
                    // This keeps a peer from invoking Dispose, SetTransport or other members
                    // declared on Remotable or its bases.
                    if (methodInfo != null && !IsBaseLibraryMethod(methodInfo))
                    {
                        // Invoke wraps the callee's exception in TargetInvocationException, and
                        // the catch unwraps one level via InnerException.
                        returnValue = methodInfo.Invoke(this, message.Args);
                    }
                    else
                    {
                        returnValue = new RemoteError(new Exception($"Method [{message.FunctionName}]: could not be found."));
                    }

                    // The send is not awaited; the peer matches the response by the request's
                    // MessageID.
                    _transport.SendMessageAsync(Message.CreateResponse(message, returnValue));

                }
                else if (message.Type == MessageType.InvokeEvent)
                {
                    // Event invocations produce no response.
                    _eventHandlers.Invoke(message.FunctionName, message.Args);
                }
            }
            catch (Exception ex)
            {
                if (message.Type == MessageType.InvokeFunction)
                {
                    // Only function calls get an error response. Event failures surface solely
                    // through ContextExceptionEvent.
                    _transport.SendMessageAsync(Message.CreateResponse(message, new RemoteError(ex.InnerException ?? ex)));
                }
                ContextExceptionEvent?.Invoke(this, ex);
            }

        }

        private static bool IsBaseLibraryMethod(MethodInfo methodInfo)
        {
            var declaringType = methodInfo.GetBaseDefinition().DeclaringType;
            // This is true for methods whose base definition is on Remotable, RemotableBase or
            // object, so overrides of those members also count.
            return declaringType == null || declaringType.IsAssignableFrom(typeof(Remotable));
        }

        protected void DoRemoteFunction(string functionName, params object[] args)
        {
            CheckUsable();

            try
            {
                DoRemoteFunctionAsync<object>(functionName, args).GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
        }

        protected T DoRemoteFunction<T>(string functionName, params object[] args)
        {
            CheckUsable();
            // This blocks with no timeout until a response arrives or Dispose cancels the waiter.
            var task = DoRemoteFunctionAsync<T>(functionName, args);
            try
            {
                return task.GetAwaiter().GetResult();
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// This is almost like a send and forget.
        /// We will promise not to set any Task event,
        /// but we don't take the option away form the service to
        /// reply with an exception.
        /// We throw away the exception in that case.
        /// </summary>
        protected void DoRemoteFunctionNoWait(string functionName, params object[] args)
        {
            CheckUsable();
            // The waiter is still registered, so the reply is consumed here rather than reaching
            // HandleMissingRemoteMessage; the returned task is simply dropped.
            DoRemoteFunctionAsync<object>(functionName, args);
        }

        protected Task DoRemoteFunctionAsync(string functionName, params object[] args)
        {
            CheckUsable();
            return DoRemoteFunctionAsync<object>(functionName, args);
        }

        protected Task<T> DoRemoteFunctionAsync<T>(string functionName, params object[] args)
        {
            CheckUsable();
            var message = new Message(MessageType.InvokeFunction, ContractID, functionName, args);
            // The waiter is registered under the message ID before sending, so even an immediate
            // response finds it.
            var taskItem = new WaitableMessage<T>(message.MessageID);
            // The signature is the contract ID and function name joined with no separator, e.g.
            // "Chat-x1" and "Send" give "Chat-x1Send".
            taskItem.Signature = ContractID + functionName;
            taskItem.TimeStarted = DateTime.UtcNow;
            // A duplicate ID makes TryAdd fail. The task is then cancelled and nothing is sent.
            if (!(_waitableMessages?.TryAdd(message.MessageID, taskItem) ?? false))
            {
                taskItem.SetCancelled();
            } else
            {
                _transport.SendMessageAsync(message);
            }

            if (System.Threading.SynchronizationContext.Current != null)
            {
                var ret = taskItem.TaskCompletionSource.Task;
                ret.ConfigureAwait(false);
                return ret;
            }
            else
            {
                //there's no synchronization context, just pass the raw continuation
                return taskItem.TaskCompletionSource.Task;
            }
        }

        public bool IsWaitingForMessage(Message message)
        {
            return _waitableMessages.ContainsKey(message.MessageID);
        }

        public void ReceivedMessage(Message message)
        {
            CheckUsable();

            // Calls and events are handed to the transport's dispatcher instead of being processed
            // inline.
            if (message.Type == MessageType.InvokeFunction
                || message.Type == MessageType.InvokeEvent)
            {
                _transport.DispatchAction(() =>
                {
                    ProcessMessage(message);
                });
            }
            else if (message.Type == MessageType.Response)
            {
                WaitableMessageBase taskItem = null;
                // TryRemove lets each response complete its waiter at most once. A second response
                // with the same ID goes to HandleMissingRemoteMessage.
                if (_waitableMessages?.TryRemove(message.MessageID, out taskItem)??false)
                {
                    //If we got this response for a specific message, finish the task
                    if (message.Error != null)
                    {
                        taskItem.SetException(message.Error.GetException());
                    }
                    else
                    {
                        var result = message.GetSingleResult();

                        // A Remotable returned by the peer is bound to this transport so it can
                        // make its own calls.
                        if (result is Remotable)
                        {
                            ((Remotable)result).SetTransport(Transport);
                        }
                        else if (result is Array)
                        {
                            var arr = result as Array;
                            // An array counts as a Remotable array when its first element is one,
                            // and every element is then cast to Remotable.
                            if (arr.Length > 0 && arr.GetValue(0) is Remotable)
                            {
                                foreach (Remotable r in arr)
                                {
                                    r.SetTransport(Transport);
                                }
                            }
                        }

                        //spawn a new thread to try finish the task so we don't block the recv thread.
                        System.Threading.Tasks.Task.Run(() => taskItem.SetResult(result));
                    }
                }
                else
                {
                    HandleMissingRemoteMessage(message);
                }
            }
        }

        /// <summary>
        /// Default behavior is to
        /// throw an exception if a response arrives
        /// but we can't find a waiting message.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void HandleMissingRemoteMessage(Message message)
        {
            if (this.IsDisposed)
            {
                //Just ignore. We have to swallow this response because
                //it's possible we just disposed and it's a race condition
                return;
            }

            // This is thrown to the caller of ReceivedMessage. An error reply is attached as
            // InnerException.
            if (message.Error != null)
            {
                throw new Exception($"Exception from service in response to '{message.FunctionName}' on '{message.Contract}'", message.Error.GetException());
            }
            else
            {
                throw new Exception($"Could not find waitable message of ID {message.MessageID}, message function {message.FunctionName}, contract {message.Contract}");
            }
        }

        /// <summary>
        /// This sees all events, not just what we're registered for.
        /// </summary>
        private void OnConnectionChanged(IClientTransport transport, ConnectionState state)
        {
            // RemotableService drops a client's subscriptions when the client disconnects, so they
            // are sent again on every connect.
            if (transport.IsConnected)
            {
                ResubscribeEvents();
            }else if (state == ConnectionState.ForcefullyDisconnected)
                Dispose();
        }

        /// <summary>
        /// This only resubscribes events that have been registered locally.
        /// </summary>
        public void ResubscribeEvents()
        {
            CheckUsable();
            foreach (var pair in _eventHandlers)
            {
                // One subscribe message goes out per event name, however many local delegates it
                // has.
                var message = new Message(MessageType.EventSubscribe, ContractID, pair.Key);
                _transport.SendMessageAsync(message);
            }
        }


        /// <summary>
        /// See RemotableApi in TestApp for an example this:
        /// impossible to allow setting an event then sending the register (on-demand) because
        /// then immediate events will be missed (due to the async nature of sending the register)
        /// 
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="callback"></param>
        public void SubscribeEventFirstCalled(string eventName, Delegate callback)
        {
            CheckUsable();
            // The delegate is stored before the server subscription is sent, so events arriving
            // right after the subscribe find it. A null callback takes the unsubscribe path
            // instead.
            _eventHandlers.SetFirstCalled(eventName, callback);
            if (callback != null)
            {
                EnsureEventRegisteredOnServer(eventName);
            } else
            {
                UnregisterEventFromServerWhenNoEvents(eventName);
            }
        }

        public void SubscribeEvent(Delegate callback, [CallerMemberName] string eventName = null)
        {
            CheckUsable();
            // The handler is added before the server subscription, for the same reason as in
            // SubscribeEventFirstCalled.
            _eventHandlers.Add(eventName, callback);
            EnsureEventRegisteredOnServer(eventName);
        }

        private void EnsureEventRegisteredOnServer(string eventName)
        {
            if (_eventHandlers.TryGetValue(eventName, out var eventHandlers))
            {
                // The subscribe message goes out only when ShouldSubscribe allows it, and the
                // subscribed state is recorded before sending.
                if (eventHandlers.ShouldSubscribe())
                {
                    eventHandlers.SetSubscribed();
                    _transport.SendMessageAsync(new Message(MessageType.EventSubscribe, ContractID, eventName));
                }
            }
        }

        private void UnregisterEventFromServerWhenNoEvents(string eventName)
        {
            if (_eventHandlers.TryGetValue(eventName, out var eventHandlers))
            {
                if (eventHandlers.ShouldUnsubscribe())
                {
                    eventHandlers.SetUnsubscribed();
                    _transport.SendMessageAsync(
                        new Message(MessageType.EventUnscubscribe, ContractID, eventName));
                }
            }
        }

        /// <summary>
        /// Disposal is checked before connection. With throwExIfUnusable false, this returns false
        /// instead of throwing.
        /// </summary>
        protected bool CheckUsable(bool throwExIfUnusable=true)
        {
            if (IsDisposed)
            {
                if (throwExIfUnusable)
                    throw new OperationCanceledException($"{GetType().FullName} remotable service is disposed");
                else
                    return false;
            }
            if (!Transport.IsConnected)
            {
                if (throwExIfUnusable)
                    throw new OperationCanceledException($"{GetType().FullName} remotable service's transport is not connected");
                else
                    return false;
            }

            return true;
        }

        public void UnsubscribeEvent(Delegate callback, [CallerMemberName] string eventName = null)
        {
            if (IsDisposed)
                return;
            // The local handler is removed even when disconnected; the server is told only when
            // the remotable is usable.
            if (_eventHandlers.ContainsKey(eventName))
            {
                _eventHandlers.Remove(eventName, callback);
            }
            if (!CheckUsable(false))
                return;

            UnregisterEventFromServerWhenNoEvents(eventName);
        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                // Unregistering and detaching happen only on the first Dispose; base.Dispose is
                // guarded by IsDisposed.
                _transport?.UnregisterRemotable(this);
                if (_transport != null)
                {
                    _transport.ConnectionChangedEvent -= OnConnectionChanged;
                }
            }
            base.Dispose();
        }
    }
}
