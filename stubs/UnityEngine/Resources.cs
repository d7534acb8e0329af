// Stand-in for the Unity engine (UnityEngine): Resources (views, text assets and sprite sheets from <app>/Resources), TextAsset, Sprite, Font, AsyncOperation.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		// <path>.prefab -> the view's template GameObject; <path>.json / .txt -> TextAsset; missing -> null.
		public static Object Load(string path)
		{
			if (path == null) return null;
			Object found;
			if (cache.TryGetValue(path, out found)) return found;
			string file;
			if ((file = Find(path, ".prefab")) != null) found = ViewLoader.Load(file, path);
			else if ((file = Find(path, ".json")) != null) found = new TextAsset(File.ReadAllText(file), Path.GetFileName(path));
			else if ((file = Find(path, ".txt")) != null) found = new TextAsset(File.ReadAllText(file), Path.GetFileName(path));
			if ((object)found != null) cache[path] = found;
			return found;
		}

		// Sprites: one per non-empty line of <path>.txt, or of every .txt sheet under the folder <path>.
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			// If T is not Sprite or a base type of Sprite, this gives an empty array, whereas
			// Unity returns every asset of that type at the path.
			if (path == null || !typeof(T).IsAssignableFrom(typeof(Sprite))) return list.ToArray();
			string file = Find(path, ".txt");
			if (file != null) {
				AddSheet(file, list);
			} else if ((file = Find(path, "")) != null && Directory.Exists(file)) {
				string[] sheets = Directory.GetFiles(file, "*.txt", SearchOption.AllDirectories);
				Array.Sort(sheets, StringComparer.Ordinal);
				foreach (string sheet in sheets) AddSheet(sheet, list);
			}
			return list.ToArray();
		}

		// Exact path first; else matched case-insensitively segment by segment (Unity's Resources ignore case).
		static string Find(string path, string ext)
		{
			string exact = Path.Combine(Root, path) + ext;
			if (File.Exists(exact) || (ext.Length == 0 && Directory.Exists(exact))) return exact;
			string dir = Root;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length; i++) {
				if (!Directory.Exists(dir)) return null;
				bool last = i == parts.Length - 1;
				string want = last ? parts[i] + ext : parts[i];
				string next = null;
				foreach (string e in Directory.GetFileSystemEntries(dir)) {
					if (string.Equals(Path.GetFileName(e), want, StringComparison.OrdinalIgnoreCase)) { next = e; break; }
				}
				if (next == null) return null;
				dir = next;
			}
			return dir;
		}

		static void AddSheet<T>(string file, List<T> list) where T : Object
		{
			foreach (string line in File.ReadAllLines(file)) {
				string n = line.Trim();
				if (n.Length > 0) list.Add((T)(Object)Sprite.Blank(n));
			}
		}

		/// <summary>
		/// Nothing is unloaded here, and the cache keeps every loaded asset, whereas Unity frees
		/// assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation
	{
		internal AsyncOperation()
		{
		}
	}

	public class TextAsset : Object
	{
		readonly string content;

		internal TextAsset(string text, string assetName)
		{
			content = text;
			name = assetName;
		}

		public string text { get { return content; } }
	}

	public sealed class Sprite : Object
	{
		static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
		Rect spriteRect = new Rect(0f, 0f, 100f, 100f);

		Sprite()
		{
		}

		public Rect rect { get { return spriteRect; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot argument is ignored here, whereas Unity keeps it on the sprite.
			Sprite s = new Sprite();
			s.name = texture.name;
			s.spriteRect = rect;
			return s;
		}

		// Non-Unity: the cached blank sprite of that name (100x100).
		internal static Sprite Blank(string name)
		{
			if (name == null) name = "";
			Sprite s;
			if (!sprites.TryGetValue(name, out s)) {
				s = new Sprite();
				s.name = name;
				sprites[name] = s;
			}
			return s;
		}
	}

	// an image's size; no pixels are kept
	public class Texture2D : Object
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int width { get; private set; }

		public int height { get; private set; }
	}

	public sealed class Font : Object
	{
		static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		Font()
		{
		}

		internal static Font Blank(string name)
		{
			if (name == null) name = "";
			Font f;
			if (!fonts.TryGetValue(name, out f)) {
				f = new Font();
				f.name = name;
				fonts[name] = f;
			}
			return f;
		}
	}
}
