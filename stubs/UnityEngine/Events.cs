// Stand-in for the Unity engine (UnityEngine.Events): UnityAction, UnityEventBase, UnityEvent with persistent (view-wired) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		// The component holding this event: persistent calls resolve from its node up the hierarchy.
		internal Component owner;
		internal readonly List<string[]> persistent = new List<string[]>();

		// Removes the runtime (script-added) listeners only; persistent ones stay.
		public void RemoveAllListeners() { ClearRuntime(); }

		internal abstract void ClearRuntime();

		// A view's `onClick=method` or `onClick=method(arg)`.
		internal void AddPersistent(string method, string arg) { persistent.Add(new string[] { method, arg }); }

		internal void CopyPersistent(UnityEventBase from)
		{
			persistent.Clear();
			persistent.AddRange(from.persistent);
		}

		// The public instance method of that name on the nearest component from the owner's node upward.
		internal void InvokePersistent(string[] call)
		{
			string method = call[0], arg = call[1];
			if (!Object.IsAlive(owner)) return;
			for (Transform t = owner.transform; t != null; t = t.parentT) {
				foreach (Component c in t.go.components.ToArray()) {
					MethodInfo m = FindHandler(c.GetType(), method, arg != null);
					if (m == null) continue;
					object[] args = null;
					if (arg != null) args = new object[] { ConvertArg(arg, m.GetParameters()[0].ParameterType) };
					try {
						m.Invoke(c, args);
					} catch (TargetInvocationException e) {
						ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
					}
					return;
				}
			}
			Debug.LogError("Persistent listener '" + method + "' of " + owner.name + ": no component up the hierarchy has that public method");
		}

		static MethodInfo FindHandler(Type type, string name, bool withArg)
		{
			for (Type t = type; t != null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (!withArg && ps.Length == 0) return m;
					if (withArg && ps.Length == 1 && IsArgType(ps[0].ParameterType)) return m;
				}
			}
			return null;
		}

		static bool IsArgType(Type t)
		{
			return t == typeof(int) || t == typeof(float) || t == typeof(string) || t == typeof(bool) || t.IsEnum;
		}

		static object ConvertArg(string s, Type t)
		{
			if (t == typeof(int)) return int.Parse(s, CultureInfo.InvariantCulture);
			if (t == typeof(float)) return float.Parse(s, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return bool.Parse(s);
			if (t.IsEnum) return Enum.Parse(t, s);
			return s;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();

		public UnityEvent()
		{
		}

		public void AddListener(UnityAction call) { calls.Add(call); }

		internal override void ClearRuntime() { calls.Clear(); }

		// Persistent listeners, then runtime ones; an exception is logged and ends the invocation (as Unity's event system does).
		public void Invoke()
		{
			try {
				foreach (string[] call in persistent.ToArray()) InvokePersistent(call);
				foreach (UnityAction a in calls.ToArray()) {
					if (a != null) a();
				}
			} catch (Exception e) {
				Debug.Exception(e, owner);
			}
		}
	}
}
