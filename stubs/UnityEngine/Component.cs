// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour, Coroutine and WaitForSeconds.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }

		public Transform transform { get { return go.transform; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }

		internal override string GetName() { return go != null ? go.name : base.GetName(); }

		internal override void SetName(string value)
		{
			if (go != null) go.name = value;
			else base.SetName(value);
		}

		// Every method of that name on every enabled MonoBehaviour of this object and its active ancestors.
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = transform; t != null; t = t.parentT) {
				if (!t.go.activeInHierarchy) continue;
				foreach (Component c in t.go.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed || !mb.enabled) continue;
					if (Messages.Send(mb, methodName, value)) received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Copies the engine state of `from` (same type) into this clone; references are remapped through the clone map.
		internal virtual void CopyState(Component from, Dictionary<Object, Object> map)
		{
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			isEnabled = ((Behaviour)from).isEnabled;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public MonoBehaviour()
		{
		}

		// Runs synchronously to the first yield; dies with this behaviour or when its object is deactivated.
		public Coroutine StartCoroutine(IEnumerator routine) { return Scene.StartCoroutine(this, routine); }

		// Calls the parameterless method of that name after `time` scaled seconds.
		public void Invoke(string methodName, float time) { Scene.AddInvoke(this, methodName, time); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal bool stopped;
		internal object wait;
		internal int waitFrame;
		internal double waitUntil;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
