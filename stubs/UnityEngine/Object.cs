// Stand-in for the Unity engine (UnityEngine): Object, the root of every engine object (Unity's null semantics), and the attribute classes.
using System;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		// Deferred to the end of the frame (Unity). Null and already destroyed objects are ignored.
		public static void Destroy(Object obj) { Scene.Destroy(obj); }

		public static void DestroyObject(Object obj) { Scene.Destroy(obj); }

		public static T Instantiate<T>(T original) where T : Object { return Cloner.Instantiate(original); }

		internal static bool IsAlive(Object o) { return (object)o != null && !o.destroyed; }

		// Unity's CompareBaseObjects: a destroyed object equals null; two live objects compare by reference.
		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) return true;
			if (rhsNull) return lhs.destroyed;
			if (lhsNull) return rhs.destroyed;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }

		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, o);
		}

		public override int GetHashCode() { return base.GetHashCode(); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : Attribute
	{
		/// <summary>
		/// The tooltip text is dropped here, unlike Unity, whose TooltipAttribute keeps it in a
		/// public tooltip field.
		/// </summary>
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// min and max are dropped here, unlike Unity, whose RangeAttribute keeps them in public
		/// min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}
}
