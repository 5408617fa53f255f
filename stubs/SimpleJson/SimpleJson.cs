// Stand-in for the SimpleJson plug-in: JSON text to and from JsonObject / JsonArray, on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString() => SimpleJson.Serialize(this);
	}

	public class JsonArray : List<object>
	{
		public override string ToString() => SimpleJson.Serialize(this);
	}

	public static class SimpleJson
	{
		/// <summary>
		/// Only casts what was parsed (JsonObject, JsonArray, string, long, double, bool or null)
		/// to T, so any other T throws; the real SimpleJson also maps JSON onto the members of
		/// other classes.
		/// </summary>
		public static T DeserializeObject<T>(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return (T)Read(doc.RootElement);
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JsonObject o = new JsonObject();
					foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = Read(p.Value);
					return o;
				case JsonValueKind.Array:
					JsonArray a = new JsonArray();
					foreach (JsonElement x in e.EnumerateArray()) a.Add(Read(x));
					return a;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		internal static string Serialize(object value)
		{
			MemoryStream ms = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms)) Write(w, value);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case IDictionary<string, object> d:
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> p in d) { w.WritePropertyName(p.Key); Write(w, p.Value); }
					w.WriteEndObject();
					break;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (object x in list) Write(w, x);
					w.WriteEndArray();
					break;
				default: w.WriteNumberValue(Convert.ToDecimal(v, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
