// Stand-in for the Unity engine (UnityEngine): Physics queries of the enabled colliders of active objects, with layer
// masks and triggers as asked: rays and sphere casts against each collider's cast box (a box collider's box as turned),
// overlaps against the world bounds; RaycastHit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2,
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider => m_Collider;
		/// <summary>
		/// Always the collider's transform here, whereas Unity gives the attached rigidbody's
		/// transform when the collider has one.
		/// </summary>
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		// The colliders a query may touch.
		static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
		{
			bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			return Object.s_Live.OfType<Collider>().Where(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy
				&& (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger)).ToArray();
		}

		// A ray (swept by a sphere of that radius) against one collider's cast box, in the box's own axes; a ray starting
		// inside misses, as in PhysX.
		internal static bool RaycastCollider(Collider collider, Ray ray, float radius, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			// Sphere, capsule and mesh colliders are tested as the axis-aligned world box around
			// them, not as their real shape as in Unity, so a ray can hit beside a sphere's
			// surface.
			collider.CastBox(out Vector3 position, out Quaternion rotation, out Vector3 size);
			Quaternion toBox = Quaternion.Inverse(rotation);
			Ray local = new Ray(toBox * (ray.origin - position), toBox * ray.direction);
			Bounds bounds = new Bounds(Vector3.zero, size);
			Bounds swept = bounds;
			swept.Expand(radius * 2f);
			if (swept.Contains(local.origin) || !swept.IntersectRay(local, out float distance) || distance > maxDistance)
				return false;
			Vector3 center = local.GetPoint(distance);
			Vector3 normal = FaceNormal(swept, center);
			hit.m_Collider = collider;
			hit.distance = distance;
			hit.normal = rotation * normal;
			hit.point = position + rotation * (radius > 0f ? bounds.ClosestPoint(center) : center);
			return true;
		}

		// The outward normal of the box face the point lies on.
		static Vector3 FaceNormal(Bounds b, Vector3 p)
		{
			Vector3 local = p - b.center, e = b.extents;
			int axis = 0;
			float best = -1f;
			for (int i = 0; i < 3; i++)
			{
				float closeness = e[i] > 0f ? Math.Abs(local[i]) / e[i] : 1f;
				if (closeness > best)
				{
					best = closeness;
					axis = i;
				}
			}
			Vector3 n = Vector3.zero;
			n[axis] = local[axis] >= 0f ? 1f : -1f;
			return n;
		}

		static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Candidates(layerMask, triggers))
				if (RaycastCollider(c, ray, radius, maxDistance, out RaycastHit hit))
					hits.Add(hit);
			// Hits come sorted nearest first here; Unity's RaycastAll and SphereCastAll give them
			// in no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		static bool CastNearest(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
		{
			RaycastHit[] hits = Cast(ray, radius, maxDistance, layerMask, triggers);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastNearest(ray, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction);

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastNearest(ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(ray, radius, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
			int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Cast(new Ray(origin, direction), radius, maxDistance, layerMask, queryTriggerInteraction);

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Candidates(layerMask, queryTriggerInteraction).Any(c => c.bounds.SqrDistance(position) <= radius * radius);

		// The colliders whose bounds meet the box (its bounds, when rotated).
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
			QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Bounds box = new Bounds(center, Vector3.zero);
			for (int i = 0; i < 8; i++)
				box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x,
					(i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
			return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
		}

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);
	}
}
