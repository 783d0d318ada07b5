using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils;

namespace Remoting
{
    /// <summary>
    /// The subclass of your service should implement a client API interface
    /// and an implementation of the interface.
    /// 
    /// RemotableService provides a server API interface to a client.
    /// It contains logic and state for each connected client.
    /// This means it knows who last invoked a function.
    /// You can also use OnMessageReceived to send a message back to the client
    /// on any thread you want (non-blocking).
    /// Unlike Remotable the base class has no additional thread and doesn't
    /// need any special "SetTransport" method.
    /// </summary>
    public class RemotableService : RemotableBase
    {
        private IServerTransport _transport;

        private ClientInfo _lastInvoker;

        private ConcurrentDictionary<string, ClientSubscriptions> _eventSubscriptions = new ConcurrentDictionary<string, ClientSubscriptions>();

        public IServerTransport Transport
        {
            get
            {
                return _transport;
            }
        }

        public RemotableService(IServerTransport transport, string serviceContractTypeName, bool isSingletonService=false)
        {
            //This makes it possible to have multiple Services of the same Interface but
            //give them unique contract IDs (RemotableBase property).
            //Otherwise it would just be a static ID.
            ContractID = $"{serviceContractTypeName}-{Seldevel.Utils.GuidExtensions.ToBase62(Guid.NewGuid())}";
            _transport = transport;
            
            // With a null transport the service is not registered, receives no calls and its
            // interface events are not forwarded.
            if (transport != null) {
                if (isSingletonService)
                {
                    transport.RegisterAsServiceSingleton(serviceContractTypeName, this);
                }
                transport.RegisterRemotable(this);
                // Subscriptions of a disconnecting client are removed in OnClientDisconnect.
                _transport.ClientDisconnectedEvent += OnClientDisconnect;
                // Raising one of this service's interface events forwards it to subscribed clients
                // through FireEvent.
                InjectEventHandlers((eventName, args) =>
                {
                    FireEvent(eventName, args);
                });

            }



        }

        /// <summary>
        /// This is a server-to-client call. The response completes the waiter in OnMessageReceived
        /// with the single result.
        /// </summary>
        protected TaskCompletionSource<T> DoRemoteFunctionAsync<T>(int clientID, string functionName, params object[] args)
        {
            var message = new Message(MessageType.InvokeFunction, ContractID, functionName, args);
            message.Contract = ContractID;
            var taskItem = new WaitableMessage<T>(message.MessageID);
            taskItem.Signature = ContractID + functionName;
            taskItem.TimeStarted = DateTime.UtcNow;

            // A duplicate ID cancels the task and nothing is sent.
            if (!(_waitableMessages?.TryAdd(message.MessageID, taskItem)??false))
            {
                taskItem.SetCancelled();
            } else
            {
                _transport.SendMessageAsync(clientID, message);
            }

            return taskItem.TaskCompletionSource;
        }

        protected void FireEvent(string eventName, params object[] args)
        {
            // Events nobody has ever subscribed to are dropped without sending anything.
            if (_eventSubscriptions.TryGetValue(eventName, out var subs))
            {
                var clientIDs = subs.GetInvokeList(args);
                // One message object is built and sent to every client in the invoke list.
                var message = new Message(MessageType.InvokeEvent, ContractID, eventName, args);
                message.Contract = ContractID;
                message.Type = MessageType.InvokeEvent;
                foreach (var subscription in clientIDs)
                {
                    _transport.SendMessageAsync(subscription.ClientID, message);
                }
            }
        }

        void OnClientDisconnect(ClientInfo client)
        {
            // The keys are snapshotted so subscriptions can be added while the client is being
            // removed from each list.
            var keys = _eventSubscriptions.Keys.ToArray();
            foreach(var key in keys)
            {
                if (_eventSubscriptions.TryGetValue(key, out var subs))
                {
                    subs.Remove(client.ID);
                }
            }
        }

        /// <summary>
        /// Provided so a service type can keep track of "who is running what" on the server
        /// by maintaining a mapping from ClientID to Player ID (via a user-defined method)
        /// specific to a particular service type.
        /// </summary>
        public ClientInfo LastInvoker
        {
            get
            {
                return _lastInvoker;
            }
        }

        public int LastInvokerID
        {
            get
            {
                // Before any call has arrived, the ID reads as 0.
                if (_lastInvoker == null)
                {
                    return 0;
                }

                return _lastInvoker.ID;
            }
        }

        /// <summary>
        /// This will be called by the transport for each message received.
        /// If it's a method call, it will invoke it. 
        /// The return value will then be sent back to the client.
        /// If it's an event subscription request, it will subscribe the client
        /// to the requested event.
        /// It could be specialized by a service API to break up individual functions by class.
        /// </summary>
        /// <param name="client">Identifies who requested invocation.</param>
        /// <param name="message"></param>
        public async Task OnMessageReceived(ClientInfo client, Message message)
        {
            if (message.Type == MessageType.InvokeFunction
                && !String.IsNullOrEmpty(message.FunctionName))
            {
                object returnValue = null;
                var type = GetType();

                try { 
                    MethodInfo methodInfo = type.GetTypeInfo().GetMethod(message.FunctionName);
                    if (methodInfo != null && !IsBaseLibraryMethod(methodInfo))
                    {
                        // This holds only the client of the most recent call; a later call from
                        // another client replaces it.
                        _lastInvoker = client;
                        object[] invArgs;
                        invArgs = message.Args;

                        var methodParams = methodInfo.GetParameters();

                        // append default arguments if given method has more params than the method call
                        while (methodParams.Length > invArgs.Length && methodParams[invArgs.Length].IsOptional) {
                            Array.Resize(ref invArgs, invArgs.Length + 1);
                            invArgs[invArgs.Length - 1] = methodParams[invArgs.Length - 1].DefaultValue;
                        }

                        // truncate method args if it has less params than the method call;
                        if (methodParams.Length < invArgs.Length) {
                            Array.Resize(ref invArgs, methodParams.Length);
                        }

                        // Task<T> derives from Task, so this branch handles methods returning
                        // Task<T>; a plain Task is not its own subclass and falls to the next
                        // branch.
                        if (methodInfo.ReturnType.GetTypeInfo().IsSubclassOf(typeof(Task)))
                        {
                            Task t = (Task)methodInfo.Invoke(this, invArgs);
                            await t;
                            returnValue = t.GetResult();
                        }
                        else if (methodInfo.ReturnType == typeof(Task))
                        {
                            await (Task)methodInfo.Invoke(this, invArgs);
                            returnValue = null;
                        }
                        else
                        {
                            returnValue = methodInfo.Invoke(this, invArgs);
                        }
                    }
                    else
                    {
                        // A missing or base-library method is reported through the catch, so the
                        // caller still gets a response.
                        throw new Exception($"Method [{message.FunctionName}]: could not be found.");
                    }
                }
                catch (Exception ex)
                {
                    // Reflection wraps the callee's exception and a faulted task may wrap it
                    // again. Unwrapping lets the client see the method's own exception.
                    if (ex is TargetInvocationException && ex.InnerException != null)
                        ex = ex.InnerException;
                    if (ex is AggregateException)
                        ex = (ex as AggregateException).InnerException;
                    returnValue = new RemoteError(ex);
                }

                // Every InvokeFunction message gets exactly one response carrying the request's
                // MessageID, even on failure.
                var returnMessage = Message.CreateResponse(message, returnValue);
                _transport.SendMessageAsync(client.ID, returnMessage);
            }
            else if (message.Type == MessageType.InvokeEvent)
            {
                //Hmm, the server received an event message..
                _eventHandlers.Invoke(message.FunctionName, message.Args);
            }
            else if (message.Type == MessageType.Response)
            {
                WaitableMessageBase taskItem = null;
                // Unlike the client, a response with no matching waiter is silently ignored.
                if (_waitableMessages?.TryRemove(message.MessageID, out taskItem)??false)
                {
                    taskItem.SetResult(message.GetSingleResult());
                }
            }
            else if (message.Type == MessageType.EventSubscribe)
            {
                // Subscribe and unsubscribe messages carry the event name in FunctionName.
                SubscribeClient(message.FunctionName, client.ID);
            }
            else if (message.Type == MessageType.EventUnscubscribe)
            {
                UnsubscribeEvent(message.FunctionName, client.ID);
            }
        }

        private static bool IsBaseLibraryMethod(MethodInfo methodInfo)
        {
            var declaringType = methodInfo.GetBaseDefinition().DeclaringType;
            // This is true for methods whose base definition is on RemotableService, RemotableBase
            // or object, overrides included.
            return declaringType == null || declaringType.IsAssignableFrom(typeof(RemotableService));
        }

        private void UnsubscribeEvent(string eventName, int clientID)
        {
            if (_eventSubscriptions.TryGetValue(eventName, out var subs))
            {
                subs.Remove(clientID);
            }
        }

        protected void SubscribeClient(string eventName, int clientID)
        {
            // A new ClientSubscriptions is constructed on every call, but only the stored instance
            // is used.
            var subs = _eventSubscriptions.GetOrAdd(eventName, new ClientSubscriptions(eventName));
            if (subs == null)
            {
                throw new Exception($"null subscriptions for {eventName}, {clientID}");
            }
            if (subs == null) return;
            subs.Add(clientID);
        }

        public override void Dispose()
        {
            if (!IsDisposed)
            {
                // The transport registration is undone only on the first Dispose.
                _transport?.UnregisterRemotable(this);
            }
            base.Dispose();
        }
    }
}
