// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, an int/string store persisted as <dataPath>/playerprefs.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath { get { return Path.Combine(Headless.dataPath, "playerprefs.json"); } }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Prefs().TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Prefs().TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			// Each SetInt, SetString and DeleteKey rewrites the whole file at once, whereas Unity
			// keeps changes in memory until Save or application quit.
			Prefs()[key] = value;
			Write();
		}

		public static void SetString(string key, string value)
		{
			Prefs()[key] = value ?? "";
			Write();
		}

		public static void DeleteKey(string key)
		{
			Prefs().Remove(key);
			Write();
		}

		public static void Save() { Write(); }

		internal static void Forget() { prefs = null; }

		static Dictionary<string, object> Prefs()
		{
			if (prefs != null) return prefs;
			prefs = new Dictionary<string, object>();
			if (!File.Exists(FilePath)) return prefs;
			try {
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath))) {
					foreach (JsonProperty p in doc.RootElement.EnumerateObject()) {
						int i;
						if (p.Value.ValueKind == JsonValueKind.String) prefs[p.Name] = p.Value.GetString();
						else if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out i)) prefs[p.Name] = i;
					}
				}
			} catch (System.Exception e) {
				Debug.LogError("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
			}
			return prefs;
		}

		static void Write()
		{
			Dictionary<string, object> all = Prefs();
			Directory.CreateDirectory(Headless.dataPath);
			string tmp = FilePath + ".tmp";
			using (FileStream fs = File.Create(tmp))
			using (Utf8JsonWriter w = new Utf8JsonWriter(fs, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
				w.WriteStartObject();
				foreach (KeyValuePair<string, object> kv in all) {
					if (kv.Value is int) w.WriteNumber(kv.Key, (int)kv.Value);
					else w.WriteString(kv.Key, (string)kv.Value);
				}
				w.WriteEndObject();
			}
			File.Move(tmp, FilePath, true);
		}
	}
}
