// Stand-in for the Unity engine (UnityEngine): the loader of prefab views (Resources/<path>.prefab text files) into template GameObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine
{
	// One node a line, two spaces of indent per level: `name Component ... member=value ...`.
	internal static class ViewLoader
	{
		sealed class Node
		{
			public GameObject go;
			public int indent;
			public int line;
			public List<string> members = new List<string>();
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static bool gameLoaded;
		static string where;

		internal static GameObject Load(string file, string path)
		{
			List<Node> nodes = new List<Node>();
			List<Node> stack = new List<Node>();
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++) {
				string raw = lines[i].TrimEnd();
				string trimmed = raw.TrimStart(' ');
				if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
				where = path + ".prefab:" + (i + 1);
				int spaces = raw.Length - trimmed.Length;
				if (spaces % 2 != 0) Error("odd indent");
				List<string> tokens = Tokenize(trimmed);
				Node node = new Node();
				node.indent = spaces / 2;
				node.line = i + 1;
				node.go = new GameObject(true, true);
				node.go.name = tokens[0];
				if (nodes.Count == 0) {
					if (node.indent != 0) Error("the first node must not be indented");
					node.indent = 0;
				} else {
					while (stack.Count > 0 && stack[stack.Count - 1].indent >= node.indent) stack.RemoveAt(stack.Count - 1);
					if (stack.Count == 0) {
						Error("a second root node; put under the first");
						stack.Add(nodes[0]);
					}
					Node parent = stack[stack.Count - 1];
					if (node.indent > parent.indent + 1) Error("indent jumps more than one level");
					node.go.transform.AttachRaw(parent.go.transform);
				}
				for (int t = 1; t < tokens.Count; t++) {
					if (tokens[t].IndexOf('=') > 0) {
						node.members.Add(tokens[t]);
						continue;
					}
					Type type = FindType(tokens[t]);
					if (type == null) Error("unknown component " + tokens[t]);
					else if (!typeof(Transform).IsAssignableFrom(type)) node.go.AddComponent(type, false);
				}
				nodes.Add(node);
				stack.Add(node);
			}
			if (nodes.Count == 0) {
				where = path + ".prefab";
				Error("empty view");
				return null;
			}
			GameObject root = nodes[0].go;
			foreach (Node node in nodes) {
				where = path + ".prefab:" + node.line;
				foreach (string m in node.members) {
					int eq = m.IndexOf('=');
					try {
						SetMember(node.go, m.Substring(0, eq), m.Substring(eq + 1), root);
					} catch (Exception e) {
						Error(m + ": " + e.Message);
					}
				}
			}
			where = path + ".prefab";
			foreach (Node node in nodes) Bind(node.go, root);
			return root;
		}

		static void Error(string msg) { Debug.LogError("View " + where + ": " + msg); }

		// Spaces separate tokens; double quotes hold spaces (\" and \\ inside, \n for a line break).
		static List<string> Tokenize(string line)
		{
			List<string> tokens = new List<string>();
			StringBuilder sb = new StringBuilder();
			bool quoted = false, any = false;
			for (int i = 0; i < line.Length; i++) {
				char c = line[i];
				if (quoted && c == '\\' && i + 1 < line.Length) {
					char n = line[++i];
					sb.Append(n == 'n' ? '\n' : n);
				} else if (c == '"') {
					quoted = !quoted;
					any = true;
				} else if (c == ' ' && !quoted) {
					if (any || sb.Length > 0) tokens.Add(sb.ToString());
					sb.Clear();
					any = false;
				} else {
					sb.Append(c);
				}
			}
			if (any || sb.Length > 0) tokens.Add(sb.ToString());
			return tokens;
		}

		// Engine or game component type by simple class name; the game's own types win.
		static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			if (!gameLoaded) {
				gameLoaded = true;
				try { System.Reflection.Assembly.Load("Bomboom"); } catch (Exception) { }
			}
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				string an = asm.GetName().Name;
				if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib") continue;
				Type[] all;
				try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
				foreach (Type t in all) {
					if (t == null || t.Name != name || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
					if (found == null || (found.Assembly == typeof(Object).Assembly && t.Assembly != found.Assembly)) found = t;
				}
			}
			if (found != null) types[name] = found;
			return found;
		}

		// active=..., onClick=handler(arg), or a public field/property of the first component on the node that has it.
		static void SetMember(GameObject go, string member, string value, GameObject root)
		{
			if (member == "active") {
				go.SetActiveRaw(bool.Parse(value));
				return;
			}
			foreach (Component c in go.components) {
				MemberInfo m = FindMember(c.GetType(), member);
				if (m == null) continue;
				FieldInfo f = m as FieldInfo;
				PropertyInfo p = m as PropertyInfo;
				Type type = f != null ? f.FieldType : p.PropertyType;
				if (typeof(UnityEventBase).IsAssignableFrom(type)) {
					UnityEventBase ev = (UnityEventBase)(f != null ? f.GetValue(c) : p.GetValue(c));
					int open = value.IndexOf('(');
					if (open < 0) ev.AddPersistent(value, null);
					else ev.AddPersistent(value.Substring(0, open), value.Substring(open + 1).TrimEnd(')'));
					return;
				}
				object v = Parse(value, type, root);
				if (f != null) f.SetValue(c, v);
				else if (p.CanWrite && p.GetSetMethod() != null) p.SetValue(c, v);
				else Error(member + " is read-only");
				return;
			}
			Error("no component on " + go.name + " has a public member " + member);
		}

		static MemberInfo FindMember(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType) {
				BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				FieldInfo f = t.GetField(name, flags);
				if (f != null && !f.IsInitOnly) return f;
				foreach (PropertyInfo p in t.GetProperties(flags)) {
					if (p.Name == name && p.GetIndexParameters().Length == 0) return p;
				}
			}
			return null;
		}

		static object Parse(string s, Type type, GameObject root)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) return s;
			if (type == typeof(bool)) return bool.Parse(s);
			if (type == typeof(int)) return int.Parse(s, inv);
			if (type == typeof(float)) return float.Parse(s, inv);
			if (type == typeof(double)) return double.Parse(s, inv);
			if (type == typeof(long)) return long.Parse(s, inv);
			if (type.IsEnum) return Enum.Parse(type, s);
			if (type == typeof(Sprite)) return Sprite.Blank(s);
			if (type == typeof(Font)) return Font.Blank(s);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				Object o = Lookup(root, s, type);
				if ((object)o == null) Error("no node " + s + (type == typeof(GameObject) ? "" : " with a " + type.Name));
				return o;
			}
			if (type.IsArray && (typeof(Object).IsAssignableFrom(type.GetElementType()))) {
				string[] parts = s.Length == 0 ? new string[0] : s.Split(',');
				Array arr = Array.CreateInstance(type.GetElementType(), parts.Length);
				for (int i = 0; i < parts.Length; i++) arr.SetValue(Parse(parts[i].Trim(), type.GetElementType(), root), i);
				return arr;
			}
			string[] n = s.Split(',');
			float[] v = new float[n.Length];
			for (int i = 0; i < n.Length; i++) v[i] = float.Parse(n[i].Trim(), inv);
			if (type == typeof(Vector2) && v.Length == 2) return new Vector2(v[0], v[1]);
			if (type == typeof(Vector3) && v.Length == 3) return new Vector3(v[0], v[1], v[2]);
			if (type == typeof(Color) && (v.Length == 3 || v.Length == 4)) return new Color(v[0], v[1], v[2], v.Length == 4 ? v[3] : 1f);
			if (type == typeof(Color32) && v.Length == 4) return new Color32((byte)v[0], (byte)v[1], (byte)v[2], (byte)v[3]);
			throw new FormatException("cannot read '" + s + "' as " + type.Name);
		}

		// `a/b/c` from the root's children, or a node name anywhere (depth-first, root included) that has the wanted component.
		static Object Lookup(GameObject root, string path, Type type)
		{
			if (path.IndexOf('/') >= 0) {
				Transform t = root.transform.Find(path);
				return t == null ? null : Pick(t.go, type);
			}
			return Search(root, path, type);
		}

		/// <summary>
		/// Duplicate node names resolve to the first depth-first match, root before children, so a
		/// reference can land on the wrong node of the same name; a Unity prefab refers to objects
		/// by file ID, so names never redirect a reference there.
		/// </summary>
		static Object Search(GameObject go, string name, Type type)
		{
			if (go.name == name) {
				Object o = Pick(go, type);
				if ((object)o != null) return o;
			}
			foreach (Transform child in go.transform.children) {
				Object o = Search(child.go, name, type);
				if ((object)o != null) return o;
			}
			return null;
		}

		static Object Pick(GameObject go, Type type)
		{
			if (type == typeof(GameObject)) return go;
			return go.GetComponent(type);
		}

		// Unset public engine-object fields of game components bind to the node of the same name (arrays to name0, name1, ...);
		// Sprite/Font get a placeholder named after the field; other serialized fields get Unity's defaults ("" and empty lists).
		static void Bind(GameObject go, GameObject root)
		{
			foreach (Component c in go.components) {
				if (Cloner.IsEngineType(c.GetType())) continue;
				for (Type t = c.GetType(); t != null && !Cloner.IsEngineType(t); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (Cloner.IsSerialized(f) && f.GetValue(c) == null) BindField(c, f, root);
					}
				}
			}
		}

		static void BindField(Component c, FieldInfo f, GameObject root)
		{
			Type type = f.FieldType;
			if (type == typeof(string)) {
				f.SetValue(c, "");
				return;
			}
			if (f.IsPublic && IsReference(type)) {
				Object o = Search(root, f.Name, type);
				// Unity leaves an unassigned Sprite or Font field null; here, when no node of that
				// name exists, a placeholder named after the field is set, so game code reading it
				// does not meet null.
				if ((object)o == null && type == typeof(Sprite)) o = Sprite.Blank(f.Name);
				if ((object)o == null && type == typeof(Font)) o = Font.Blank(f.Name);
				if ((object)o != null) f.SetValue(c, o);
				return;
			}
			Type elem = Cloner.ElementType(type);
			if (elem == null || Cloner.ElementType(elem) != null || !Cloner.IsSerializableType(elem)) return;
			List<Object> found = new List<Object>();
			if (f.IsPublic && type.IsArray && IsReference(elem)) {
				// Unity gives an unassigned serialized array an empty one; here nodes named
				// field0, field1, ... fill it in order up to the first missing index, so nodes
				// field0 and field2 without field1 give an array of length 1.
				for (int i = 0; ; i++) {
					Object o = Search(root, f.Name + i, elem);
					if ((object)o == null) break;
					found.Add(o);
				}
			}
			IList list = type.IsArray ? (IList)Array.CreateInstance(elem, found.Count) : (IList)Activator.CreateInstance(type);
			for (int i = 0; i < found.Count; i++) list[i] = found[i];
			f.SetValue(c, list);
		}

		static bool IsReference(Type t)
		{
			return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(Font);
		}
	}
}
