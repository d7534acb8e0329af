// Stand-in for the Unity engine (UnityEngine): 2D physics components (inert colliders; Rigidbody2D velocity moves its object each frame) and Animator.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		// The Rigidbody2D on this object or its nearest ancestor.
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentT) {
					Rigidbody2D rb = t.go.GetComponent<Rigidbody2D>();
					if (rb != null) return rb;
				}
				return null;
			}
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			size = ((BoxCollider2D)from).size;
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			radius = ((CircleCollider2D)from).radius;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }

		public float gravityScale { get; set; } = 1f;

		public RigidbodyConstraints2D constraints { get; set; }

		// One frame of motion: velocity * deltaTime in world space, unless the position is frozen.
		internal void Step(float dt)
		{
			Vector2 v = velocity;
			bool fx = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
			bool fy = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0;
			if ((v.x == 0f || fx) && (v.y == 0f || fy)) return;
			Vector3 p = transform.position;
			if (!fx) p.x += v.x * dt;
			if (!fy) p.y += v.y * dt;
			transform.position = p;
		}

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			Rigidbody2D rb = (Rigidbody2D)from;
			gravityScale = rb.gravityScale;
			constraints = rb.constraints;
		}
	}

	[Flags]
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePositionX = 1,
		FreezePositionY = 2,
		FreezePosition = 3,
		FreezeRotation = 4,
		FreezeAll = 7
	}

	public class Animator : Behaviour
	{
		public void StopPlayback()
		{
		}
	}
}
