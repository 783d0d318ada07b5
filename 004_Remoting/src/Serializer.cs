using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Remoting
{
    /// <summary>
    /// Serializes messages and their arguments for one API version onto a protobuf-net runtime model:
    /// a [Contract] interface is written by its [Member] properties, and read back as the [ConstructClass]
    /// type registered for it on this side.
    /// </summary>
    public class Serializer
    {
        readonly RuntimeTypeModel _model = RuntimeTypeModel.Create();
        readonly Dictionary<Type, Type> _subTypes;
        readonly Dictionary<string, Type> _registeredTypes;
        readonly Dictionary<Type, string> _contractNames = new Dictionary<Type, string>();
        readonly HashSet<Type> _prepared = new HashSet<Type>();
        const int RemotableContractIDMember = 10000;

        public Serializer(VersionInfo versionInfo, Dictionary<Type, Type> subTypes, Dictionary<string, Type> registeredTypes, List<Type> surrogateTypes)
        {
            _subTypes = subTypes ?? new Dictionary<Type, Type>();
            _registeredTypes = registeredTypes ?? new Dictionary<string, Type>();

            foreach (var registered in _registeredTypes.Where(r => versionInfo.Types.Contains(r.Value)))
            {
                _contractNames[registered.Value] = registered.Key;
            }

            _prepared.Add(typeof(IPAddress));
            _model.Add(typeof(IPAddress), false).SetSurrogate(typeof(IPAddressSurrogate));
            _prepared.Add(typeof(JObject));
            var json = _model.Add(typeof(JObject), false);
            json.IgnoreListHandling = true;
            json.SetSurrogate(typeof(JsonSurrogate<JObject>));
            foreach (var type in surrogateTypes ?? new List<Type>())
            {
                _prepared.Add(type);
                _model.Add(type, false).SetSurrogate(type.GetCustomAttribute<HasSurrogateType>().SurrogateType);
            }

            foreach (var type in versionInfo.Types)
            {
                Prepare(type);
            }
        }

        public byte[] Serialize(object value)
        {
            if (value is string text)
            {
                return Encoding.UTF8.GetBytes(text);
            }

            Prepare(value.GetType());
            using (var stream = new MemoryStream())
            {
                _model.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Serializes an argument and names the type the other side reads it as: the contract for a
        /// service object (the other side builds its own proxy), else the argument's own type.
        /// </summary>
        public byte[] Serialize(object arg, out string typeName)
        {
            if (arg == null)
            {
                typeName = null;
                return null;
            }

            var type = arg.GetType();
            var contract = FindContract(type);
            if (contract != null && (typeof(RemotableBase).IsAssignableFrom(type) || !type.IsVisible))
            {
                typeName = _contractNames[contract];
                return Serialize(arg);
            }

            while (!type.IsVisible && arg is not IEnumerable)
            {
                type = type.BaseType;
            }

            if (!type.IsVisible)
            {
                var itemType = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);
                var items = ((IEnumerable)arg).Cast<object>().ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                Array.Copy(items, array, items.Length);
                arg = array;
                type = array.GetType();
            }

            typeName = type.AssemblyQualifiedName;
            return Serialize(arg);
        }

        public object Deserialize(string typeName, byte[] bytes)
        {
            if (!_registeredTypes.TryGetValue(typeName, out var type))
            {
                type = Type.GetType(typeName, false);
            }

            if (type == null || (type.IsInterface && !_subTypes.ContainsKey(type)))
            {
                throw new TypeDeserializationException(typeName);
            }

            // A service object arrives as this side's proxy of its contract, built from its contract ID (see Prepare).
            type = _subTypes.TryGetValue(type, out var proxy) && typeof(Remotable).IsAssignableFrom(proxy) ? proxy : type;
            return Deserialize(type, bytes);
        }

        public object Deserialize(Type type, byte[] bytes)
        {
            if (type == typeof(string))
            {
                return Encoding.UTF8.GetString(bytes);
            }

            Prepare(type);
            using (var stream = new MemoryStream(bytes))
            {
                return _model.Deserialize(stream, null, type);
            }
        }

        Type FindContract(Type type)
        {
            if (_contractNames.ContainsKey(type))
            {
                return type;
            }

            return type.GetInterfaces().FirstOrDefault(i => _contractNames.ContainsKey(i));
        }

        /// <summary>
        /// Adds a type (and the types of its members) to the model: contracts and the classes that implement
        /// them by the contract's [Member] ids, other plain classes by their settable properties in name order.
        /// </summary>
        void Prepare(Type type)
        {
            lock (_prepared)
            {
                if (type == null || !_prepared.Add(type))
                {
                    return;
                }

                if (type.IsArray)
                {
                    Prepare(type.GetElementType());
                    return;
                }

                if (type.IsGenericType)
                {
                    foreach (var argument in type.GetGenericArguments())
                    {
                        Prepare(argument);
                    }
                }

                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type.IsGenericType && (typeof(IEnumerable).IsAssignableFrom(type) || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    || type.IsDefined(typeof(ProtoContractAttribute), false) || !(type.IsClass || type.IsInterface) || typeof(Delegate).IsAssignableFrom(type))
                {
                    return;
                }

                bool isSubType = IsSubType(type);
                if (isSubType)
                {
                    Prepare(type.BaseType);
                }

                var contract = FindContract(type);
                var members = contract != null
                    ? contract.GetInterfaces().Append(contract).SelectMany(i => i.GetProperties())
                        .Select(p => (Id: p.GetCustomAttribute<Member>()?.MemberID ?? 0, Property: p)).Where(m => m.Id > 0).ToList()
                    : type.GetProperties(BindingFlags.Public | BindingFlags.Instance | (isSubType ? BindingFlags.DeclaredOnly : 0)).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                        .OrderBy(p => p.Name, StringComparer.Ordinal).Select((p, i) => (Id: i + 1, Property: p)).ToList();

                var meta = _model.Add(type, false);
                foreach (var member in members)
                {
                    if (type.IsInterface || type.GetProperty(member.Property.Name)?.CanWrite == true)
                    {
                        meta.Add(member.Id, member.Property.Name);
                        Prepare(member.Property.PropertyType);
                    }
                }

                // A service object (and its proxy) travels as a reference: its contract ID, beside the contract's members.
                if (contract != null && typeof(RemotableBase).IsAssignableFrom(type) && members.All(m => m.Property.Name != nameof(RemotableBase.ContractID)))
                {
                    meta.Add(RemotableContractIDMember, nameof(RemotableBase.ContractID));
                }

                if (!type.IsInterface && type.GetConstructor(Type.EmptyTypes) == null)
                {
                    meta.UseConstructor = false;
                }

                if (type.IsInterface && (_subTypes.TryGetValue(type, out var concrete) || (concrete = ConstructClassOfAnotherSide(type)) != null))
                {
                    meta.ConstructType = concrete;
                    meta.UseConstructor = concrete.GetConstructor(Type.EmptyTypes) != null;
                }

                if (contract == null && type.IsClass)
                {
                    AddSubTypes(meta);
                }

                if (contract != null)
                {
                    var hooks = contract.GetMethods();
                    var before = hooks.FirstOrDefault(m => m.IsDefined(typeof(BeforeSerialize), false));
                    var after = hooks.FirstOrDefault(m => m.IsDefined(typeof(AfterDeserialize), false));
                    if (!type.IsInterface)
                    {
                        before = before == null ? null : type.GetMethod(before.Name, Type.EmptyTypes);
                        after = after == null ? null : type.GetMethod(after.Name, Type.EmptyTypes);
                    }
                    if (before != null || after != null)
                    {
                        meta.SetCallbacks(before, null, null, after);
                    }
                }
            }
        }

        /// <summary>
        /// The class another side constructs for a contract this side constructs none for: this side only sends them, and
        /// writes its instances as that class; or, where this side holds the contract's service objects, as those (a
        /// service object in a member, such as a summary-changed argument's summary, crosses by its contract's members).
        /// </summary>
        static Type ConstructClassOfAnotherSide(Type contract)
        {
            var classes = contract.Assembly.GetExportedTypes().Where(t => contract.IsAssignableFrom(t)).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            return classes.FirstOrDefault(t => typeof(RemotableService).IsAssignableFrom(t)) ?? classes.FirstOrDefault(t => t.IsDefined(typeof(ConstructClass), false));
        }

        /// <summary>
        /// A [ConstructClass] class derived from a plain class of its assembly (both without a contract) crosses as itself
        /// where that class is expected: a sub-type of it, numbered after its members, that adds its own members.
        /// </summary>
        bool IsSubType(Type type)
        {
            return type.IsClass && type.BaseType != typeof(object) && type.BaseType?.Assembly == type.Assembly && type.IsDefined(typeof(ConstructClass), false)
                && FindContract(type) == null && FindContract(type.BaseType) == null;
        }

        void AddSubTypes(MetaType meta)
        {
            var subTypes = meta.Type.Assembly.GetExportedTypes().Where(t => t.BaseType == meta.Type && IsSubType(t)).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            for (int i = 0; i < subTypes.Count; i++)
            {
                meta.AddSubType(SubTypeFieldNumber + i, subTypes[i]);
                Prepare(subTypes[i]);
            }
        }

        const int SubTypeFieldNumber = 1000;

        [ProtoContract]
        class IPAddressSurrogate
        {
            [ProtoMember(1)]
            public byte[] Bytes;

            public static implicit operator IPAddressSurrogate(IPAddress address) => address == null ? null : new IPAddressSurrogate { Bytes = address.GetAddressBytes() };

            public static implicit operator IPAddress(IPAddressSurrogate surrogate) => surrogate?.Bytes == null ? null : new IPAddress(surrogate.Bytes);
        }
    }
}
