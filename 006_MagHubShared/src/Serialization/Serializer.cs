/*
 * Wraps MessagePack-CSharp's MessagePackSerializer behind ISerializer, with one shared Instance
 * that holds no state. Both Pack overloads turn a null item into null, and Unpack<T>(byte[]) turns
 * a null buffer into default(T). The Type and Stream Unpack overloads pass their input straight to
 * the library.
 */
using System;
using System.IO;
using MessagePack;
using MessagePack.Resolvers;

namespace MagHubShared.Serialization
{
    public class Serializer : ISerializer
    {
        public static readonly ISerializer Instance = new Serializer();

        public byte[] Pack(object item)
        {
            if (item == null) {
                return null;
            }
            
            // Uses the runtime type, so a derived object is packed with its own layout rather than
            // a base type's.
            return MessagePackSerializer.Serialize(item.GetType(), item);
        }

        public byte[] Pack(Type type, object item)
        {
            if (item == null)
            {
                return null;
            }

            return MessagePackSerializer.Serialize(type, item);
        }

        public T Unpack<T>(byte[] buffer)
        {
            if (buffer == null) {
                return default(T);
            }

            return MessagePackSerializer.Deserialize<T>(buffer);
        }

        
        public object Unpack(Type t, byte[] data)
        {
            return MessagePackSerializer.Deserialize(t, data);
        }

        public T Unpack<T>(Stream stream)
        {
            return MessagePackSerializer.Deserialize<T>(stream);
        }
    }
}
