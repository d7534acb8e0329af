// Stand-in for the Unity engine (UnityEngine): the headless scene and player loop behind Headless (objects, messages, coroutines, invokes, deferred destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Scene
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<WWW> wwws = new List<WWW>();
		static readonly List<Action> nextFrame = new List<Action>();
		internal static double time;
		internal static int frameCount;
		static long invokeSeq;

		sealed class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public long seq;
		}

		internal static void AddObject(GameObject go) { objects.Add(go); }

		internal static List<GameObject> Roots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in objects) {
				if (!go.destroyed && go.transform.parentT == null) roots.Add(go);
			}
			return roots;
		}

		// A component added to a scene object: registered; Awake at once when its object is active.
		internal static void ComponentAdded(Component c)
		{
			if (c.go.isTemplate) return;
			Register(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && c.go.activeInHierarchy) Awake(mb);
		}

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			else if (c is Rigidbody2D) bodies.Add((Rigidbody2D)c);
		}

		static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed) return;
			mb.awoken = true;
			Messages.Call(mb, "Awake", null);
		}

		// Awake for never-awakened behaviours of the now active part of this subtree.
		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && go.activeInHierarchy) Awake(mb);
			}
			foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.go);
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			if (go.isTemplate) return;
			// Only coroutines are stopped or Awake sent here, whereas Unity also sends OnDisable
			// and OnEnable when an object's active state changes.
			bool now = go.activeInHierarchy;
			if (was && !now) StopCoroutinesUnder(go);
			else if (!was && now) AwakeTree(go);
		}

		static bool IsUnder(GameObject go, GameObject root)
		{
			for (Transform t = go.transform; t != null; t = t.parentT) {
				if (ReferenceEquals(t.go, root)) return true;
			}
			return false;
		}

		static void StopCoroutinesUnder(GameObject root)
		{
			foreach (Coroutine c in coroutines) {
				if (!c.done && Object.IsAlive(c.owner) && IsUnder(c.owner.go, root)) c.stopped = true;
			}
		}

		// ---- destroy ----

		internal static void Destroy(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if ((go != null && go.isTemplate) || (comp != null && comp.go.isTemplate) || (go == null && comp == null)) {
				Debug.LogError("Destroying assets is not permitted to avoid data loss (" + obj.name + ")");
				return;
			}
			if (comp is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + comp.name + "' instead");
				return;
			}
			if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				Transform t = go.transform;
				if (t.parentT != null) t.parentT.children.Remove(t);
				t.parentT = null;
				MarkDestroyed(go);
				return;
			}
			Component c = (Component)obj;
			c.go.components.Remove(c);
			c.destroyed = true;
			ForgetBehaviour(c as MonoBehaviour);
		}

		/// <summary>
		/// No OnDisable or OnDestroy message is sent here, whereas Unity calls OnDestroy on the
		/// awakened behaviours it destroys.
		/// </summary>
		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) {
				c.destroyed = true;
				ForgetBehaviour(c as MonoBehaviour);
			}
			foreach (Transform child in go.transform.children) MarkDestroyed(child.go);
		}

		static void ForgetBehaviour(MonoBehaviour mb)
		{
			if (mb == null) return;
			foreach (Coroutine c in coroutines) {
				if (ReferenceEquals(c.owner, mb)) c.stopped = true;
			}
			invokes.RemoveAll(e => ReferenceEquals(e.target, mb));
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = mb;
			co.routine = routine;
			if (routine == null) {
				Debug.LogError("StartCoroutine: routine is null");
				co.done = true;
				return co;
			}
			if (!Object.IsAlive(mb) || !mb.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (Object.IsAlive(mb) ? mb.name : "?") + "' is inactive!");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (true) {
				bool more;
				try {
					more = co.routine.MoveNext();
				} catch (Exception e) {
					Debug.Exception(e, co.owner);
					more = false;
				}
				if (co.stopped) return;
				if (!more) {
					co.done = true;
					return;
				}
				object y = co.routine.Current;
				Coroutine inner = y as Coroutine;
				if (inner != null && inner.done) continue;
				co.wait = y;
				co.waitFrame = frameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) co.waitUntil = time + w.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			Coroutine inner = co.wait as Coroutine;
			if (inner != null) return inner.done;
			if (frameCount <= co.waitFrame) return false;
			if (co.wait is WaitForSeconds) return time >= co.waitUntil - 1e-6;
			WWW www = co.wait as WWW;
			if (www != null) return www.isDone;
			return true;
		}

		static void ResumeCoroutines()
		{
			for (int pass = 0; pass < 1000; pass++) {
				bool any = false;
				foreach (Coroutine co in coroutines.ToArray()) {
					if (co.done || co.stopped || !Ready(co)) continue;
					Step(co);
					any = true;
				}
				if (!any) break;
			}
			coroutines.RemoveAll(co => co.done || co.stopped);
		}

		// ---- invokes ----

		internal static void AddInvoke(MonoBehaviour mb, string method, float delay)
		{
			if (!Object.IsAlive(mb)) return;
			InvokeEntry e = new InvokeEntry();
			e.target = mb;
			e.method = method;
			e.due = time + Math.Max(0f, delay);
			e.seq = invokeSeq++;
			invokes.Add(e);
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due = new List<InvokeEntry>();
			foreach (InvokeEntry e in invokes) {
				if (e.due <= time + 1e-6) due.Add(e);
			}
			if (due.Count == 0) return;
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
			foreach (InvokeEntry e in due) invokes.Remove(e);
			foreach (InvokeEntry e in due) {
				if (Object.IsAlive(e.target)) Messages.Invoke(e.target, e.method);
			}
		}

		// ---- web and next-frame callbacks ----

		internal static void AddWWW(WWW www) { wwws.Add(www); }

		internal static void NextFrame(Action a) { nextFrame.Add(a); }

		// ---- the frame ----

		internal static void Frame()
		{
			frameCount++;
			time += Headless.frameStep;
			foreach (WWW www in wwws.ToArray()) {
				if (www.Poll()) wwws.Remove(www);
			}
			Action[] actions = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action a in actions) {
				try {
					a();
				} catch (Exception e) {
					Debug.Exception(e, null);
				}
			}
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.started || !mb.awoken || mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy) continue;
				mb.started = true;
				Messages.Call(mb, "Start", null);
			}
			// Each frame here sends only Start and Update, whereas Unity's player loop also sends
			// FixedUpdate and LateUpdate.
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (!mb.started || mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy) continue;
				Messages.Call(mb, "Update", null);
			}
			RunInvokes();
			ResumeCoroutines();
			foreach (Rigidbody2D rb in bodies.ToArray()) {
				if (!rb.destroyed && rb.go.activeInHierarchy) rb.Step(Headless.frameStep);
			}
			for (int i = 0; i < pendingDestroy.Count; i++) DestroyNow(pendingDestroy[i]);
			pendingDestroy.Clear();
			behaviours.RemoveAll(b => b.destroyed);
			bodies.RemoveAll(b => b.destroyed);
			objects.RemoveAll(o => o.destroyed);
		}

		internal static void SendMessageToAll(string method, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.destroyed || !mb.enabled || !mb.go.activeInHierarchy) continue;
				Messages.Call(mb, method, arg);
			}
		}

		internal static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) {
				if (!go.destroyed && go.transform.parentT == null) DestroyNow(go);
			}
			foreach (GameObject go in objects) go.destroyed = true;
			foreach (Coroutine c in coroutines) c.stopped = true;
			objects.Clear();
			behaviours.Clear();
			bodies.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			wwws.Clear();
			nextFrame.Clear();
			time = 0;
			frameCount = 0;
		}
	}

	// Unity messages by name: the first declaration found from the most-derived type upward, any access.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static MethodInfo Find(Type type, string name)
		{
			MethodInfo found;
			if (cache.TryGetValue((type, name), out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(Flags)) {
					if (m.Name != name) continue;
					if (found == null || m.GetParameters().Length < found.GetParameters().Length) found = m;
				}
			}
			cache[(type, name)] = found;
			return found;
		}

		// Calls the message if the behaviour has it (the argument only if the method takes one); exceptions are logged.
		internal static bool Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length > 1) return false;
			if (ps.Length == 1 && arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
			Run(mb, m, ps.Length == 0 ? null : new object[] { arg });
			return true;
		}

		// SendMessage-style: a method taking the value, or no parameter.
		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			for (Type t = mb.GetType(); t != null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(Flags)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) {
						Run(mb, m, new object[] { value });
						return true;
					}
					if (ps.Length == 0) {
						Run(mb, m, null);
						return true;
					}
				}
			}
			return false;
		}

		// Invoke(name, t): only a parameterless method can be called.
		internal static void Invoke(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null || m.GetParameters().Length != 0) {
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			Run(mb, m, null);
		}

		static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try {
				m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				Debug.Exception(e.InnerException ?? e, mb);
			} catch (Exception e) {
				Debug.Exception(e, mb);
			}
		}
	}
}
