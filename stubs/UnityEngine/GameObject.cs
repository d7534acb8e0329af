// Stand-in for the Unity engine (UnityEngine): GameObject, a node of the scene holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isTemplate;
		bool active = true;

		public int layer { get; set; }

		// An active object named "New Game Object" at the scene root, with a plain Transform.
		public GameObject() : this(false, false)
		{
		}

		// Templates (views loaded by Resources) are not part of the scene: no messages, not in the root list.
		internal GameObject(bool template, bool rect)
		{
			isTemplate = template;
			name = "New Game Object";
			Transform t = rect ? new RectTransform() : new Transform();
			t.go = this;
			components.Add(t);
			if (!template) Scene.AddObject(this);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				if (isTemplate || destroyed || !active) return false;
				Transform p = transform.parentT;
				return p == null || p.go.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			Scene.ActiveChanged(this, was);
		}

		internal void SetActiveRaw(bool value) { active = value; }

		public T GetComponent<T>()
		{
			for (int i = 0; i < components.Count; i++) {
				Component c = components[i];
				if (c is T && !c.destroyed) return (T)(object)c;
			}
			return default(T);
		}

		internal Component GetComponent(Type type)
		{
			for (int i = 0; i < components.Count; i++) {
				if (type.IsInstanceOfType(components[i]) && !components[i].destroyed) return components[i];
			}
			return null;
		}

		// Graphic types bring their RectTransform; AddComponent<RectTransform> replaces the Transform; Awake runs at once when active.
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T), true);
		}

		internal Component AddComponent(Type type, bool register)
		{
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type == typeof(RectTransform) && !(transform is RectTransform)) return ReplaceTransform();
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) {
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + ": it is abstract or not a component");
				return null;
			}
			if (type == typeof(Rigidbody2D) && GetComponent<Rigidbody2D>() != null) {
				Debug.LogError("Can't add component 'Rigidbody2D' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (req.type == null || req.type.IsAssignableFrom(type) || GetComponent(req.type) != null) continue;
				AddComponent(req.type, register);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (register) Scene.ComponentAdded(c);
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		// Swaps the plain Transform for a RectTransform, keeping hierarchy, position, rotation and scale.
		internal RectTransform ReplaceTransform()
		{
			Transform old = transform;
			RectTransform rt = new RectTransform();
			rt.go = this;
			rt.parentT = old.parentT;
			if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			rt.children.AddRange(old.children);
			foreach (Transform child in rt.children) child.parentT = rt;
			old.children.Clear();
			old.parentT = null;
			rt.localZ = old.localZ;
			rt.scale = old.scale;
			rt.SetLocal(old.GetLocal());
			components[0] = rt;
			old.destroyed = true;
			return rt;
		}
	}
}
