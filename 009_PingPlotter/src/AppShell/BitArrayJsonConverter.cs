/*
 * Turns a BitArray into one JSON string and back. Writing joins each bit's bool text with a
 * separator taken from the string table. Reading splits the string on commas and parses every
 * piece with bool.Parse.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;

namespace AppShell {
	public class BitArrayJsonConverter : JsonConverter {
		public override bool CanConvert (Type objectType) {
			return objectType == typeof(BitArray);
		}

		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer) {
			var bits = (BitArray)value;
			var values = (from bool b in bits select b.ToString ()).ToArray ();
			var joined = string.Join (App.Platform.StringTable.u (), values);
			writer.WriteValue (joined);
		}

		public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			var text = (string)reader.Value;
			// A piece that is not a boolean name throws FormatException. An empty string gives one
			// empty piece, so it throws as well.
			var flags = (from value in text.Split (',')
				select bool.Parse (value)).ToArray ();
			var result = new BitArray (flags);
			return result;
		}
	}
}
