/*
 * Defines three exception types: a call aimed at an unregistered contract, an error reported from
 * the remote side, and an argument whose type name could not be resolved.
 */
using System;

namespace Remoting
{
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(Message message) : base(
            $"Attempted to \"{message.Type}: {message.FunctionName}\" on a missing contract {message.Contract}")
        {
        }
    }

    public class RemoteException : Exception
    {
        public RemoteException(string message) : base(message) { }
    }

    public class TypeDeserializationException : Exception
    {
        public string UnknownTypeName { private set; get; }
        /// <summary>
        /// The unresolved name is kept apart from the message text, so handlers can read it without
        /// parsing.
        /// </summary>
        public TypeDeserializationException(string typeName) : base("Could not deserialize into unknown type " + typeName)
        {
            UnknownTypeName = typeName;
        }
    }
}
