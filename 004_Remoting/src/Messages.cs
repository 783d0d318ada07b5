/*
 * Defines the protobuf envelope for every remote call, reply and event, plus the types it carries.
 * A Message keeps its arguments twice: as live objects in Args, and as SerializedArg entries
 * holding a type name and bytes, which are the only form that reaches the wire. Serialize first
 * fills each entry's bytes through the supplied Serializer and then encodes the envelope.
 * Deserialize decodes the envelope, then rebuilds Args and records an unknown argument type as an
 * Error. Exceptions travel as RemoteError JSON through the static formatter delegates on
 * RemotableBase. OutboxItem and InboxItem are plain byte holders.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Remoting
{
    /// <summary>
    /// The exception constructor fills only ExceptionBundleJson; ExceptionType and Message stay
    /// null unless set by other code.
    /// </summary>
    [ProtoContract]
    public class RemoteError
    {
        [ProtoMember(1)]
        public string ExceptionType;

        [ProtoMember(2)]
        public string Message;

        [ProtoMember(3)]
        public string ExceptionBundleJson;

        public RemoteError()
        { }

        public RemoteError(Exception e)
        {
            // The static formatter is invoked without a null check, so constructing from an
            // exception with no formatter installed throws NullReferenceException.
            ExceptionBundleJson = RemotableBase.ServerExceptionFormatter(e);
        }

        /// <summary>
        /// RemotableBase.ServerExceptionUnformatter better be set!
        /// </summary>
        /// <returns></returns>
        public Exception GetException()
        {
            // A missing unformatter and one that returns null both lead to the throw below, which
            // embeds the raw JSON.
            var ex = RemotableBase.ServerExceptionUnformatter?.Invoke(ExceptionBundleJson);
            if (ex == null) throw new Exception("No server exception unfomatter installed. Server error: " + ExceptionBundleJson);
            return ex;
        }
    }

    [ProtoContract]
    public class Message
    {
        /// <summary>
        /// This counter is shared by every Message in the process. Interlocked.Increment returns
        /// the new value, so the first message gets ID 2, and IDs stay distinct across threads
        /// until the int wraps.
        /// </summary>
        static int NextMessageID = 1;

        [ProtoMember(2)]
        public int MessageID;

        [ProtoMember(3, IsRequired = true)]
        public MessageType Type;

        [ProtoMember(4)]
        public string Contract;

        [ProtoMember(5)]
        public string FunctionName;

        /// <summary>
        /// Private and the only argument data on the wire; Args has no ProtoMember, so it is never
        /// encoded.
        /// </summary>
        [ProtoMember(6)]
        List<SerializedArg> SerializedArgs;

        [ProtoMember(7)]
        public RemoteError Error;

        /// <summary>
        /// Live argument objects: set directly by the constructor when sending, and rebuilt from
        /// SerializedArgs by Deserialize when receiving.
        /// </summary>
        public object[] Args;

        public string GetTraceDescription()
        {
            // Each argument shows as [type:X, size:N]. The size is 0 while Bytes is null, for
            // example before Serialize has run.
            var argDesc = SerializedArgs == null ? "" :
                string.Join(", ", SerializedArgs.Select(s => string.Format("[type:{0}, size:{1}]", s.TypeName, s.Bytes?.Length ?? 0)));
            return string.Format("MsgID: {0}; Type: {1}; Contract: {2}; FunctionName: {3}; Args: {4}",
                MessageID, Type, Contract, FunctionName, argDesc);
        }

        public Message(MessageType type, string contract, string functionName, params object[] args)
        {
            Type = type;
            Contract = contract;
            FunctionName = functionName;
            MessageID = Interlocked.Increment(ref NextMessageID);
            // Calling with no arguments yields an empty array here, giving empty Args and an empty
            // list. Only an explicit null leaves both null.
            if (args != null)
            {
                Args = args;

                SerializedArgs = new List<SerializedArg>();

                foreach (var a in args)
                {
                    SerializedArgs.Add(new SerializedArg(a));
                }
            }
        }

        public Message()
        {
            // Pre-creates the list so CreateResponse can add to it directly.
            SerializedArgs = new List<SerializedArg>();
        }

        /// <summary>
        /// This will only work with a single arg.
        /// </summary>
        /// <returns></returns>
        public object GetSingleResult()
        {
            // Returns the argument only when there is exactly one; zero or several yield null.
            if (Args.Length == 1)
            {
                return Args[0];
            }

            return null;
        }

        /// <summary>
        /// This will only work with a single arg.
        /// </summary>
        /// <returns></returns>
        public T GetSingleResult<T>()
        {
            // Unlike the non-generic version, this takes the first of several arguments. A
            // mismatched type makes the cast throw InvalidCastException.
            if (Args.Length >= 1)
            {
                return (T)Args[0];
            }

            return default(T);
        }

        public byte[] Serialize(Serializer serializer)
        {
            // Arguments must be turned into bytes before the envelope is encoded, because only
            // TypeName and Bytes are written.
            if (SerializedArgs != null)
            {
                foreach (var sa in SerializedArgs)
                {
                    sa.Serialize(serializer);
                }
            }

            return serializer.Serialize(this);
        }

        public static Message Deserialize(Serializer serializer, byte[] bytes)
        {
            var message = (Message)serializer.Deserialize(typeof(Message), bytes);

            var properArgs = new List<object>();

            try
            {
                // Decoding stops at the first unknown type. Arguments decoded so far stay in Args,
                // and the error is stored on the message instead of thrown. Any other exception
                // propagates to the caller.
                foreach (var a in message.SerializedArgs)
                {
                    properArgs.Add(a.Deserialize(serializer));
                }
            }
            catch (TypeDeserializationException tde)
            {
                message.Error = new RemoteError(tde);
            }
            message.Args = properArgs.ToArray();
            return message;
        }

        public static Message CreateResponse(Message origMessage, object returnValue)
        {
            // Reuses the request's MessageID so the waiting side can match this reply to its
            // pending call.
            var message = new Message();
            message.Contract = origMessage.Contract;
            message.FunctionName = origMessage.FunctionName;
            message.Args = new object[] { returnValue };
            message.MessageID = origMessage.MessageID;
            message.Type = MessageType.Response;
            // A RemoteError is sent only as Error, with no serialized argument, though Args still
            // holds it locally. Any other value, null included, becomes exactly one serialized
            // argument.
            if (returnValue is RemoteError)
            {
                message.Error = (RemoteError)returnValue;
            }
            else
            {
                //Some responses won't have return values (void)
                message.SerializedArgs.Add(new SerializedArg(returnValue));
            }

            return message;
        }
    }

    [ProtoContract]
    public class SerializedArg
    {
        public object Arg;

        [ProtoMember(1)]
        public string TypeName;

        [ProtoMember(2)]
        public byte[] Bytes;

        /// <summary>
        /// Prefers the live Arg, which is present on locally built messages. A received instance
        /// falls back to decoding Bytes by TypeName, and if both are null the result is null.
        /// </summary>
        public object Deserialize(Serializer serializer)
        {
            object arg = null;

            if (Arg != null)
            {
                arg = Arg;
            }
            else if (Bytes != null)
            {
                arg = serializer.Deserialize(TypeName, Bytes);
            }

            return arg;
        }

        public void Serialize(Serializer serializer)
        {
            // The serializer reports the type name through the out parameter, so TypeName and
            // Bytes are always set together.
            Bytes = serializer.Serialize(Arg, out TypeName);
        }

        public SerializedArg(object arg)
        {
            Arg = arg;
        }

        public SerializedArg()
        { }
    }

    /// <summary>
    /// Pairs outgoing bytes with a transport directive; the constructor defaults the directive to
    /// Message.
    /// </summary>
    class OutboxItem
    {
        public TransportDirective Directive;

        public byte[] Bytes;

        public OutboxItem(byte[] bytes, TransportDirective directive = TransportDirective.Message)
        {
            Directive = directive;
            Bytes = bytes;
        }
    }

    class InboxItem
    {
        public byte[] Bytes;
    }
}
