using System;

namespace Remoting
{
    /// <summary>
    /// Which side constructs a [ConstructClass] type when one of its contracts is received.
    /// The sources name these values in several ways: ClientContext is the client's side (Client), Xamarin the
    /// engine service's side, and the object kinds the classes carry (Remotable … PerCall, and the bare cast 2)
    /// are constructed on every side (All).
    /// </summary>
    public enum ConstructType
    {
        Xamarin = 1,
        All = 2,
        Client = 3,
        ClientContext = Client,
        Remotable = All,
        LocalObject = All,
        PoolObject = All,
        CodeVariable = All,
        JSONDeserializeConstructor = All,
        BaseSettings = All,
        SharedSettings = All,
        SavedSquad = All,
        SingleInitInstance = All,
        CacheFromAnywhere = All,
        PerCall = All
    }

    public enum MessageType
    {
        None = 0,
        InvokeFunction,
        InvokeEvent,
        Response,
        EventSubscribe,
        EventUnscubscribe
    }

    public enum ConnectionState
    {
        Connected,
        Disconnected,
        Closed,
        ForcefullyDisconnected
    }

    public enum TransportDirective : byte
    {
        Message = 1,
        Handshake = 2
    }

    public delegate void EventCallbackHandler(string eventName, object[] args);

    public delegate void MessageReceivedHandler(Message message);

    public delegate void ConnectionChangedHandler(IClientTransport transport, ConnectionState state);

    /// <summary>
    /// The client side of a connection, as the Remotable proxies use it.
    /// </summary>
    public interface IClientTransport
    {
        bool IsConnected { get; }

        event ConnectionChangedHandler ConnectionChangedEvent;

        void SendMessageAsync(Message message);

        void DispatchAction(Action act);

        void RegisterRemotable(Remotable service);

        void UnregisterRemotable(Remotable service);
    }

    /// <summary>
    /// The server side of the connections, as the RemotableServices and the service host use it.
    /// </summary>
    public interface IServerTransport
    {
        event Action<ClientInfo> ClientConnectedEvent;

        event Action<ClientInfo> ClientDisconnectedEvent;

        event EventHandler<Exception> ContextExceptionEvent;

        event Action<Message> TraceMessage;

        void SendMessageAsync(int clientID, Message message);

        void RegisterAsServiceSingleton(string serviceName, RemotableService service);

        void RegisterRemotable(RemotableService service);

        void UnregisterRemotable(RemotableService service);

        void StopListeningForClients();
    }
}
