// Stand-in for the Unity engine (UnityEngine): Object.Instantiate, a deep clone of a GameObject hierarchy with Unity's serialized-field copy and reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The clone is named "<name>(Clone)", sits at the scene root, keeps the original's local layout; Awake runs here, Start later.
		internal static T Instantiate<T>(T original) where T : Object
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			Component comp = original as Component;
			if (src == null && comp != null) src = comp.go;
			// Only GameObjects and components can be cloned in this stub; anything else, such as a
			// ScriptableObject or a material, throws here, unlike Unity, which clones any Object.
			if (src == null) throw new ArgumentException("Instantiate: only GameObjects and components can be cloned headless (" + original.name + ")");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> sources = new List<Component>();
			GameObject root = CloneTree(src, null, map, sources);
			root.name = src.name + "(Clone)";
			foreach (Component from in sources) {
				Component to = (Component)map[from];
				to.CopyState(from, map);
				CopyFields(from, to, map);
			}
			foreach (Component from in sources) Scene.Register((Component)map[from]);
			Scene.AwakeTree(root);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
		{
			GameObject go = new GameObject(false, src.transform is RectTransform);
			go.name = src.name;
			go.layer = src.layer;
			go.SetActiveRaw(src.activeSelf);
			if (parent != null) go.transform.AttachRaw(parent);
			map[src] = go;
			map[src.transform] = go.transform;
			sources.Add(src.transform);
			for (int i = 1; i < src.components.Count; i++) {
				Component c = src.components[i];
				if (c.destroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(copy);
				map[c] = copy;
				sources.Add(c);
			}
			foreach (Transform child in src.transform.children) {
				if (!child.destroyed) CloneTree(child.go, go.transform, map, sources);
			}
			return go;
		}

		internal static Object Remap(Object o, Dictionary<Object, Object> map)
		{
			Object clone;
			if ((object)o == null) return null;
			return map.TryGetValue(o, out clone) ? clone : o;
		}

		internal static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		}

		// Unity serializes public and [SerializeField] instance fields (not readonly, not [NonSerialized]).
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		// The game-declared serialized fields (engine state is copied by CopyState).
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && !IsEngineType(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Fields)) {
					object v;
					if (IsSerialized(f) && Convert(f.GetValue(from), f.FieldType, map, to, 0, out v)) f.SetValue(to, v);
				}
			}
		}

		static bool Convert(object value, Type type, Dictionary<Object, Object> map, Component owner, int depth, out object result)
		{
			result = value;
			if (depth > 7) return false;
			if (typeof(Object).IsAssignableFrom(type)) {
				result = Remap(value as Object, map);
				return true;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || (type.IsValueType && IsEngineType(type))) return true;
			if (typeof(UnityEventBase).IsAssignableFrom(type)) {
				if (value == null) return false;
				UnityEventBase ev = (UnityEventBase)Activator.CreateInstance(value.GetType(), true);
				ev.owner = owner;
				ev.CopyPersistent((UnityEventBase)value);
				result = ev;
				return true;
			}
			Type elem = ElementType(type);
			if (elem != null) {
				if (ElementType(elem) != null || !IsSerializableType(elem)) return false;
				// A null list or array stays null in the clone here, whereas Unity's serializer
				// turns it into an empty one.
				if (value == null) return true;
				IList src = (IList)value;
				IList dst = type.IsArray ? (IList)Array.CreateInstance(elem, src.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < src.Count; i++) {
					object e;
					Convert(src[i], elem, map, owner, depth + 1, out e);
					if (type.IsArray) dst[i] = e;
					else dst.Add(e);
				}
				result = dst;
				return true;
			}
			if (!IsSerializableClass(type)) return false;
			// A null field of a [Serializable] class stays null in the clone here, unlike Unity,
			// whose serializer gives it a new default instance.
			if (value == null) return true;
			object copy = type.IsValueType ? value : Create(type);
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Fields)) {
					object v;
					if (IsSerialized(f) && Convert(f.GetValue(value), f.FieldType, map, owner, depth + 1, out v)) f.SetValue(copy, v);
				}
			}
			result = copy;
			return true;
		}

		// T[] or List<T> -> T; else null.
		internal static Type ElementType(Type type)
		{
			if (type.IsArray && type.GetArrayRank() == 1) return type.GetElementType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return type.GetGenericArguments()[0];
			return null;
		}

		internal static bool IsSerializableType(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)
				|| (t.IsValueType && IsEngineType(t)) || IsSerializableClass(t);
		}

		// A game's [Serializable] class or struct (not the framework's own serializable types).
		static bool IsSerializableClass(Type t)
		{
			if (!t.IsDefined(typeof(SerializableAttribute), false) || t.IsAbstract || t.IsGenericType || t.IsPrimitive || t.IsEnum || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
			return !IsEngineType(t);
		}

		static object Create(Type t)
		{
			try {
				return Activator.CreateInstance(t, true);
			} catch (MissingMethodException) {
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
