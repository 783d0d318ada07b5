/*
 * Holds the state shared by both ends of a remoting link: the contract ID, a map of local event
 * callbacks, and a thread-safe table of calls awaiting replies, keyed by message ID. Process-wide
 * delegates turn exceptions into JSON and back so RemoteError can carry them. Dispose marks the
 * object disposed, clears the callbacks and cancels every pending call that has not completed; the
 * finalizer runs the same path. InjectEventHandlers wires each event of the implemented interfaces
 * to a single callback that receives the event name and arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Remoting
{
    /// <summary>
    /// Gives you the ability to format exceptions to JSON
    /// so that they can be passed through the C# remoting library.
    /// </summary>
    /// <param name="exception"></param>
    /// <returns></returns>
    public delegate string FormatExceptionToJSON(Exception exception);

    /// <summary>
    /// Give you the ability to unformat an exception
    /// after they have been passed through the C# remoting library.
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    public delegate Exception FormatJsonToException(string json);

    /// <summary>
    /// Either the client or server.
    /// </summary>
    public abstract class RemotableBase : IDisposable
    {
        /// <summary>
        /// Static, so one formatter serves every instance in the process; RemoteError's exception
        /// constructor calls it directly.
        /// </summary>
        static public FormatExceptionToJSON ServerExceptionFormatter { get; set; }

        /// <summary>
        /// Read by RemoteError.GetException. While it is null, that method throws with the raw
        /// JSON.
        /// </summary>
        static public FormatJsonToException ServerExceptionUnformatter { get; set; }

        public string ContractID { get; set; }

        protected EventCallbackMap _eventHandlers;

        /// <summary>
        /// MessageIDs come from Message's process-wide counter, so a response finds its waiter by
        /// ID alone.
        /// </summary>
        protected ConcurrentDictionary<int, WaitableMessageBase> _waitableMessages;

        public bool IsDisposed { get; private set; }

        public int WaitingMessageCount
        {
            get
            {
                return _waitableMessages.Count;
            }
        }

        public RemotableBase()
        {
            _eventHandlers = new EventCallbackMap();
            _waitableMessages = new ConcurrentDictionary<int, WaitableMessageBase>();
        }

        /// <summary>
        /// Returns the calling member's name through CallerMemberName; called inside a method Foo,
        /// it returns "Foo".
        /// </summary>
        public string GetMemberName([CallerMemberName] string memberName = null)
        {
            return memberName;
        }

        /// <summary>
        /// Running Dispose here cancels pending calls even when Dispose was never called
        /// explicitly.
        /// </summary>
        ~RemotableBase()
        {
            Dispose();
        }

        /// <summary>
        /// Control the behavior you always want on your service.
        /// </summary>
        public virtual void Dispose()
        {
            // The flag makes repeated calls, including the finalizer after an explicit Dispose, do
            // nothing further.
            if (!IsDisposed)
            {
                IsDisposed = true;
                _eventHandlers.Clear();

                // Iterates a snapshot so other threads may add or remove entries meanwhile. Each
                // entry is looked up again, and only unfinished waits are cancelled.
                foreach (var pair in _waitableMessages.ToArray())
                {
                    if (_waitableMessages.TryGetValue(pair.Key, out var wait) && !wait.IsComplete)
                    {
                        wait.SetCancelled();
                    }
                }
            }
        }

        protected void InjectEventHandlers(EventCallbackHandler eventCallback)
        {
            // Only events declared on implemented interfaces are wired; events declared only on
            // the class are skipped.
            var events =
                GetType().GetInterfaces().SelectMany(t => t.GetEvents()).ToArray();

            foreach (var e in events)
            {
                // Creates one expression parameter per parameter of the delegate's Invoke method,
                // for example two for EventHandler<T> (sender and args).
                var parameters =
                    e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(parameter =>
                    {
                        var type = parameter.ParameterType;
                        var parameterExpression = Expression.Parameter(type);
                        return parameterExpression;
                    }).ToArray();
                var c = new EventCallbackHelper(e.Name, eventCallback);

                // Takes the first public helper method whose name starts with Args and whose
                // parameter count matches the event delegate.
                var callback_of_args =
                             c
                             .GetType().GetMethods().FirstOrDefault(mi => mi.Name.StartsWith("Args", StringComparison.Ordinal)
                                                 && mi.GetParameters().Length == parameters.Length);
                if (null == callback_of_args) {
                    throw new Exception("Add a delegate that supports " + parameters.Length + " parameters!");
                }

                // Compiles a delegate of the exact event type that forwards its parameters to the
                // chosen helper method on its own helper instance, which is bound to this event's
                // name. Expression.Call throws if the parameter types cannot be passed to that
                // method.
                var ev_lambda = Expression.Lambda(
                                        e.EventHandlerType,
                                        Expression.Call(
                                            Expression.Constant(c),
                                            callback_of_args,
                                            parameters),
                                        parameters).Compile();
                // Attaches the compiled delegate to this instance, so raising the event inside the
                // class reaches the callback with the event name.
                e.AddEventHandler(this, ev_lambda);
            }
        }

    }
}
