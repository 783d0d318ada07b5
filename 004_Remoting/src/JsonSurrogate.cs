using Newtonsoft.Json;
using ProtoBuf;

namespace Remoting
{
    /// <summary>
    /// A value that crosses as its JSON text (Newtonsoft), for what protobuf cannot carry, such as object-typed members and
    /// nested maps: a JObject, and a class marked [HasSurrogateType(typeof(JsonSurrogate&lt;T&gt;))]. Strings stay strings.
    /// </summary>
    [ProtoContract]
    public class JsonSurrogate<T> where T : class
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        [ProtoMember(1)]
        public string Json;

        public static implicit operator JsonSurrogate<T>(T value) => value == null ? null : new JsonSurrogate<T> { Json = JsonConvert.SerializeObject(value, Settings) };

        public static implicit operator T(JsonSurrogate<T> surrogate) => surrogate?.Json == null ? null : JsonConvert.DeserializeObject<T>(surrogate.Json, Settings);
    }
}
