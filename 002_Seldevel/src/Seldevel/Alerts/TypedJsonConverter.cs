using System;
using Newtonsoft.Json;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Reads a value declared as an interface as the concrete type <typeparamref name="T"/>.
    /// </summary>
    public class TypedJsonConverter<T> : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsAssignableFrom(typeof(T));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
