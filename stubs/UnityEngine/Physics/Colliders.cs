// Stand-in for the Unity engine (UnityEngine): the colliders; each gives its world bounds (the box around its shape
// placed by the transform), which the physics queries test, and the box the ray and sphere casts test: a box collider's
// own box turned with its transform, the world bounds for the others.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);

		// The world box around the shape; zero-sized at the position when the object is inactive or the collider off.
		public Bounds bounds => enabled && gameObject.activeInHierarchy ? WorldBounds() : new Bounds(transform.position, Vector3.zero);

		internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

		// The box the casts test: its world centre, its turn and its size along its own axes.
		internal virtual void CastBox(out Vector3 position, out Quaternion rotation, out Vector3 size)
		{
			Bounds b = bounds;
			position = b.center;
			rotation = Quaternion.identity;
			size = b.size;
		}

		// The world box around a local box placed by the transform.
		internal Bounds WorldBoundsOfLocalBox(Vector3 center, Vector3 size)
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 e = size * 0.5f;
			Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds WorldBounds() => WorldBoundsOfLocalBox(center, size);

		internal override void CastBox(out Vector3 position, out Quaternion rotation, out Vector3 size)
		{
			Vector3 s = transform.lossyScale;
			position = transform.TransformPoint(center);
			rotation = transform.rotation;
			size = new Vector3(Math.Abs(this.size.x * s.x), Math.Abs(this.size.y * s.y), Math.Abs(this.size.z * s.z));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			Vector3 s = transform.lossyScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// The axis of the capsule: 0 = X, 1 = Y, 2 = Z.
		public int direction { get; set; } = 1;

		internal override Bounds WorldBounds()
		{
			Vector3 size = Vector3.one * (2f * radius);
			size[direction] = Math.Max(height, 2f * radius);
			return WorldBoundsOfLocalBox(center, size);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override Bounds WorldBounds() =>
			sharedMesh == null ? base.WorldBounds() : WorldBoundsOfLocalBox(sharedMesh.bounds.center, sharedMesh.bounds.size);
	}
}
