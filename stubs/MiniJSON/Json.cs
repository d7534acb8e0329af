// Stand-in for MiniJSON (MiniJSON.Json): hands on to System.Text.Json with MiniJSON's result types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	/// <summary>
	/// Converts between JSON text and plain objects through System.Text.Json: ToObject maps each
	/// parsed element to dictionaries, lists, longs, doubles, strings or bools, and Write recurses
	/// through the object graph, sending floating values through Fraction.
	/// </summary>
	public static class Json
	{
		// Objects -> Dictionary<string,object>, arrays -> List<object>, integers -> long, other numbers -> double,
		// strings, bools, null; invalid JSON -> null.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
				return d;
			case JsonValueKind.Array:
				List<object> l = new List<object>();
				foreach (JsonElement item in e.EnumerateArray()) l.Add(ToObject(item));
				return l;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				string raw = e.GetRawText();
				long n;
				if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out n)) return n;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		// IDictionary (keys ToString), IList, string, bool, null, integers, floats with a decimal point, char, enums as integers, else ToString().
		public static string Serialize(object obj)
		{
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true })) {
					Write(w, obj);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			if (v == null) w.WriteNullValue();
			else if (v is string) w.WriteStringValue((string)v);
			else if (v is bool) w.WriteBooleanValue((bool)v);
			else if (v is IDictionary) {
				w.WriteStartObject();
				foreach (DictionaryEntry kv in (IDictionary)v) {
					w.WritePropertyName(kv.Key.ToString());
					Write(w, kv.Value);
				}
				w.WriteEndObject();
			} else if (v is IList) {
				w.WriteStartArray();
				foreach (object item in (IList)v) Write(w, item);
				w.WriteEndArray();
			} else if (v is char) w.WriteStringValue(v.ToString());
			else if (v is Enum) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			else if (v is ulong) w.WriteNumberValue((ulong)v);
			else if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long)
				w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
			else if (v is float) w.WriteRawValue(Fraction((float)v, ((float)v).ToString("R", CultureInfo.InvariantCulture)), true);
			else if (v is double) w.WriteRawValue(Fraction((double)v, ((double)v).ToString("R", CultureInfo.InvariantCulture)), true);
			else if (v is decimal) w.WriteRawValue(Fraction(0, ((decimal)v).ToString(CultureInfo.InvariantCulture)), true);
			else w.WriteStringValue(v.ToString());
		}

		// 0 -> "0.0", 1.5 -> "1.5"; NaN and infinities -> "0.0".
		static string Fraction(double value, string s)
		{
			if (double.IsNaN(value) || double.IsInfinity(value)) return "0.0";
			// MiniJSON writes floats with the "R" format as they are, so 1f gives "1" there but
			// "1.0" here.
			if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0 && s.IndexOf('e') < 0) s += ".0";
			return s;
		}
	}
}
