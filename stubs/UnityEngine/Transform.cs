// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local/world position, z-rotation, scale) and RectTransform (anchor layout).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPos;
		internal float localZ;
		internal Vector3 scale = new Vector3(1f, 1f, 1f);

		internal Transform()
		{
		}

		public int childCount { get { return children.Count; } }

		public Transform parent
		{
			get { return parentT; }
			set { SetParent(value, true); }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
			return children[index];
		}

		// Direct child of that exact name (inactive included); "a/b" walks down.
		public Transform Find(string name)
		{
			if (name == null) return null;
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.children) {
					if (!c.destroyed && c.go.name == part) { found = c; break; }
				}
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public int GetSiblingIndex()
		{
			if (parentT != null) return parentT.children.IndexOf(this);
			return Scene.Roots().IndexOf(go);
		}

		public void SetSiblingIndex(int index)
		{
			// For a root object this does nothing, whereas Unity reorders the roots in the scene
			// hierarchy.
			if (parentT == null) return;
			List<Transform> list = parentT.children;
			list.Remove(this);
			if (index < 0) index = 0;
			if (index > list.Count) index = list.Count;
			list.Insert(index, this);
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentT)) return;
			for (Transform p = parent; p != null; p = p.parentT) {
				if (ReferenceEquals(p, this)) {
					Debug.LogError("Cannot set the parent of " + name + " to itself or one of its children");
					return;
				}
			}
			bool was = go.activeInHierarchy;
			Vector3 wp = worldPositionStays ? position : default(Vector3);
			float wz = WorldZ();
			Vector3 ws = LossyScale();
			if (parentT != null) parentT.children.Remove(this);
			parentT = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays) {
				Vector3 ps = parent != null ? parent.LossyScale() : new Vector3(1f, 1f, 1f);
				localZ = Normalize(wz - (parent != null ? parent.WorldZ() : 0f));
				scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				position = wp;
			}
			Scene.ActiveChanged(go, was);
		}

		internal void AttachRaw(Transform parent)
		{
			parentT = parent;
			parent.children.Add(this);
		}

		public Vector3 localPosition
		{
			get { return GetLocal(); }
			set { SetLocal(value); }
		}

		internal virtual Vector3 GetLocal() { return localPos; }

		internal virtual void SetLocal(Vector3 v) { localPos = v; }

		public Vector3 position
		{
			get
			{
				Vector3 lp = GetLocal();
				if (parentT == null) return lp;
				float a, b, c, d, tx, ty, tz;
				parentT.WorldMatrix(out a, out b, out c, out d, out tx, out ty, out tz);
				return new Vector3(a * lp.x + b * lp.y + tx, c * lp.x + d * lp.y + ty, lp.z + tz);
			}
			set
			{
				if (parentT == null) { SetLocal(value); return; }
				float a, b, c, d, tx, ty, tz;
				parentT.WorldMatrix(out a, out b, out c, out d, out tx, out ty, out tz);
				float det = a * d - b * c;
				Vector3 lp = GetLocal();
				if (Math.Abs(det) > 1e-12f) {
					float x = value.x - tx, y = value.y - ty;
					lp = new Vector3((d * x - b * y) / det, (a * y - c * x) / det, value.z - tz);
				}
				SetLocal(lp);
			}
		}

		public Vector3 localScale
		{
			get { return scale; }
			set { scale = value; }
		}

		public Quaternion localRotation
		{
			get { Quaternion q = new Quaternion(); q.eulerAngles = new Vector3(0f, 0f, localZ); return q; }
			// Any x or y rotation in the quaternion is dropped, whereas Unity keeps the full 3D
			// rotation.
			set { localZ = Normalize(value.eulerAngles.z); }
		}

		// World rotation; only the z angle is modelled, read back in [0,360).
		public Vector3 eulerAngles
		{
			get { return new Vector3(0f, 0f, Normalize(WorldZ())); }
			set { localZ = Normalize(value.z - (parentT != null ? parentT.WorldZ() : 0f)); }
		}

		/// <summary>
		/// xAngle and yAngle are ignored, whereas Unity rotates about all three axes.
		/// </summary>
		public void Rotate(float xAngle, float yAngle, float zAngle) { localZ = Normalize(localZ + zAngle); }

		internal float WorldZ() { return parentT == null ? localZ : parentT.WorldZ() + localZ; }

		internal Vector3 LossyScale()
		{
			if (parentT == null) return scale;
			Vector3 p = parentT.LossyScale();
			return new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z);
		}

		// 2D affine world matrix [a b; c d] + (tx, ty); z just adds up.
		internal void WorldMatrix(out float a, out float b, out float c, out float d, out float tx, out float ty, out float tz)
		{
			double rad = localZ * Math.PI / 180.0;
			float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
			float la = cos * scale.x, lb = -sin * scale.y, lc = sin * scale.x, ld = cos * scale.y;
			Vector3 lp = GetLocal();
			if (parentT == null) {
				a = la; b = lb; c = lc; d = ld; tx = lp.x; ty = lp.y; tz = lp.z;
				return;
			}
			float pa, pb, pc, pd, ptx, pty, ptz;
			parentT.WorldMatrix(out pa, out pb, out pc, out pd, out ptx, out pty, out ptz);
			a = pa * la + pb * lc;
			b = pa * lb + pb * ld;
			c = pc * la + pd * lc;
			d = pc * lb + pd * ld;
			tx = pa * lp.x + pb * lp.y + ptx;
			ty = pc * lp.x + pd * lp.y + pty;
			tz = ptz + lp.z;
		}

		internal static float Normalize(float deg)
		{
			float z = deg % 360f;
			if (z < 0f) z += 360f;
			if (z >= 360f) z = 0f;
			return z;
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			Transform t = (Transform)from;
			localPos = t.localPos;
			localZ = t.localZ;
			scale = t.scale;
		}
	}

	// Unity's layout: rect size = parent size * (anchorMax - anchorMin) + sizeDelta; anchoredPosition is the stored state.
	public sealed class RectTransform : Transform
	{
		Vector2 aMin = new Vector2(0.5f, 0.5f);
		Vector2 aMax = new Vector2(0.5f, 0.5f);
		Vector2 piv = new Vector2(0.5f, 0.5f);
		Vector2 size = new Vector2(100f, 100f);
		Vector2 anchored;

		internal RectTransform()
		{
		}

		public Vector2 anchorMin { get { return aMin; } set { aMin = value; } }

		public Vector2 anchorMax { get { return aMax; } set { aMax = value; } }

		public Vector2 pivot { get { return piv; } set { piv = value; } }

		public Vector2 sizeDelta { get { return size; } set { size = value; } }

		public Vector2 anchoredPosition { get { return anchored; } set { anchored = value; } }

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect();
				float w = pr.width * (aMax.x - aMin.x) + size.x;
				float h = pr.height * (aMax.y - aMin.y) + size.y;
				return new Rect(-piv.x * w, -piv.y * h, w, h);
			}
		}

		Rect ParentRect()
		{
			RectTransform p = parentT as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		Vector2 ReferencePoint()
		{
			Rect pr = ParentRect();
			return new Vector2(pr.x + pr.width * (aMin.x + (aMax.x - aMin.x) * piv.x),
				pr.y + pr.height * (aMin.y + (aMax.y - aMin.y) * piv.y));
		}

		internal override Vector3 GetLocal()
		{
			Vector2 r = ReferencePoint();
			return new Vector3(r.x + anchored.x, r.y + anchored.y, localPos.z);
		}

		internal override void SetLocal(Vector3 v)
		{
			Vector2 r = ReferencePoint();
			anchored = new Vector2(v.x - r.x, v.y - r.y);
			localPos = new Vector3(0f, 0f, v.z);
		}

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			RectTransform t = from as RectTransform;
			if (t == null) return;
			aMin = t.aMin; aMax = t.aMax; piv = t.piv; size = t.size; anchored = t.anchored;
		}
	}
}
