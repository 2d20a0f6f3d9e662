/*
 * Casts a grid of parallel rays from this transform along its forward axis and keeps only the hits
 * on one target collider. UpdateRayCast builds columnCount times rowCount points centred on the
 * local origin in the local XY plane and sorts them into reading order. It then casts a ray of
 * length distance from each, enabling the target collider only for the duration of the casts. The
 * origins, rays and hits stay in lists that callers read and that the editor gizmos draw.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
	public class GridRaycast : MonoBehaviour
	{
		/// <summary>
		/// Orders points by y descending, then x ascending; mirrorY reverses the y order and
		/// mirrorX the x order. Equal coordinates compare exactly, as floats.
		/// </summary>
		public class CompareOrigin : IComparer<Vector3>
		{
			bool mirrorX;
			bool mirrorY;

			public CompareOrigin(bool mirrorX, bool mirrorY)
			{
				this.mirrorX = mirrorX;
				this.mirrorY = mirrorY;
			}

			public int Compare(Vector3 a, Vector3 b)
			{
				if (a.y < b.y)
				{
					if (mirrorY) return -1;
					else return 1;
				}
				else if (a.y > b.y)
				{
					if (mirrorY) return 1;
					else return -1;
				}
				if (a.x > b.x)
				{
					if (mirrorX) return -1;
					else return 1;
				}
				else if (a.x < b.x)
				{
					if (mirrorX) return 1;
					else return -1;
				}
				return 0;
			}
		}

		public float distance = 4;
		public int columnCount = 4;
		public int rowCount = 4;
		public float spaceX = 0.1f;
		public float spaceY = 0.1f;
		public float previewSize = 0.05f;
		public Collider target;
		public Color gridPreviewColor;
		public Color hitPreviewColor;

		public List<Vector3> origins { get { return _origins; } }
		public List<Ray> rays { get { return _rays; } }
		public List<RaycastHit> hits { get { return _hits; } }

		List<Vector3> _origins = new List<Vector3>();
		List<Ray> _rays = new List<Ray>();
		List<RaycastHit> _hits = new List<RaycastHit>();

		void Start()
		{

		}

		void Reset()
		{
			target = GetComponentInParent<Collider>();
			gridPreviewColor = Color.blue;
			gridPreviewColor.a = 0.5f;
			hitPreviewColor = Color.red;
			hitPreviewColor.a = 0.5f;
		}

		public void UpdateRayCast()
		{
			if (target)
			{
				target.enabled = true;
				_origins.Clear();
				// Offsets are centred on the origin: 4 columns spaced 0.1 give maxX 0.3 and x
				// positions -0.15, -0.05, 0.05, 0.15.
				float maxX = (columnCount - 1) * spaceX;
				float maxY = (rowCount - 1) * spaceY;
				for (int x = 0; x < columnCount; x++)
				{
					float riX = -(maxX / 2) + x * spaceX;
					for (int y = 0; y < rowCount; y++)
					{
						float riY = -(maxY / 2) + y * spaceY;
						_origins.Add(new Vector3(riX, riY));
					}
				}
				// With mirrorX set and mirrorY not, the top row comes first and each row runs from
				// largest x to smallest.
				_origins.Sort(new CompareOrigin(true, false));
				_rays.Clear();
				_hits.Clear();
				foreach (Vector3 o in _origins)
				{
					// Points pass through the full transform, so its scale also scales the grid
					// spacing in world space, while the ray direction is just forward.
					Vector3 p = transform.TransformPoint(o);
					Vector3 fw = transform.forward;
					Ray r = new Ray(p, fw);
					_rays.Add(r);
					// Hits on any other collider are dropped, and a ray that misses the target
					// adds nothing.
					var hitAll = Physics.RaycastAll(r, distance);
					foreach (RaycastHit hit in hitAll)
					{
						if (hit.collider == target)
							_hits.Add(hit);
					}
				}
				// Outside this method the target stays disabled, so other physics queries do not
				// hit it.
				target.enabled = false;
			}
		}
		void OnDrawGizmosSelected()
		{
			Vector3 cubeSize = Vector3.one * previewSize;
			Gizmos.color = gridPreviewColor;
			// Origins are local, so the gizmo matrix is swapped while drawing them and restored
			// before rays and hits, which are in world space.
			var save = Gizmos.matrix;
			Gizmos.matrix = transform.localToWorldMatrix;
			foreach (Vector3 o in _origins)
				Gizmos.DrawCube(o, cubeSize);
			Gizmos.matrix = save;
			foreach (Ray r in _rays)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawSphere(r.origin, previewSize * 0.1f);
				Gizmos.DrawRay(r.origin, r.direction * distance);
			}
			foreach (RaycastHit h in _hits)
			{
				Gizmos.color = hitPreviewColor;
				Gizmos.DrawSphere(h.point, previewSize);
				Gizmos.color = Color.blue;
				Gizmos.DrawRay(h.point, h.normal * 0.1f);
			}
		}
	}
}
