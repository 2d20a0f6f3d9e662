/*
 * Models a box-shaped ordering volume in world space. It rebuilds eight corner vertices and six
 * face planes from the transform, a center and a size. When three cutting-plane points are
 * assigned, it can add a seventh plane built from them. Awake and ForceShapeUpdate call
 * UpdateCube, and CheckIfOutOfBounds and the gizmo drawing read the vertices and planes that call
 * leaves behind. SwitchSpawn moves spawnOrigin through the box corners in turn, and two static
 * helpers compute corner and face points for any transform.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.XR.Ordering;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Ordering
{
	[System.Serializable]
	public class Cube : Shape3D
	{
		public override OrderingType type { get { return OrderingType.cube; } }
		/// <summary>
		/// Corner that the next SwitchSpawn call will use; it starts at the default 0 and cycles
		/// from 0 to 7.
		/// </summary>
		private int _spawnIndex;
		/// <summary>
		/// Refreshes size from the collider's world-space bounds, then sets spawnOrigin to the
		/// corner chosen by _spawnIndex and advances it, so eight calls in a row visit all eight
		/// corners.
		/// </summary>
		public override void SwitchSpawn()
		{
			Collider collider = GetComponent<Collider>();
			if (collider != null)
			{
				size = collider.bounds.size;
			}

			// Each index picks a sign per axis: indices 0 to 3 have negative y and 4 to 7 positive
			// y, e.g. index 2 gives (1, -1, 1) before Multiply with halfSize.
			switch (_spawnIndex)
			{
				case 0:
					spawnOrigin = (-Vector3.one).Multiply(halfSize);
					break;
				case 1:
					spawnOrigin = new Vector3(1, -1, -1).Multiply(halfSize);
					break;
				case 2:
					spawnOrigin = new Vector3(1, -1, 1).Multiply(halfSize);
					break;
				case 3:
					spawnOrigin = new Vector3(-1, -1, 1).Multiply(halfSize);
					break;
				case 4:
					spawnOrigin = new Vector3(-1, 1, -1).Multiply(halfSize);
					break;
				case 5:
					spawnOrigin = new Vector3(1, 1, -1).Multiply(halfSize);
					break;
				case 6:
					spawnOrigin = (Vector3.one).Multiply(halfSize);
					break;
				case 7:
					spawnOrigin = new Vector3(-1, 1, 1).Multiply(halfSize);
					break;
				default:
					spawnOrigin = Vector3.zero;
					break;
			}

			// Wrap after 7 so the ninth call starts again at corner 0 and the default case is not
			// reached.
			_spawnIndex++;
			if (_spawnIndex > 7)
			{
				_spawnIndex = 0;
			}

			// Offsets the corner by the collider's center converted to local space instead of
			// using the pivot; without a collider the corner stays around the local origin.
			if (collider != null)
			{
				spawnOrigin += transform.InverseTransformPoint(collider.bounds.center);
			}
		}
		/// <summary>
		/// The cutting plane is built only when CuttingPlanePointsContainsNull reports all three
		/// points present, and a BoxCollider's local size replaces the serialized size.
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			Plane cuttingPlane = null;

			if (CuttingPlanePointsContainsNull() == false)
			{
				cuttingPlane = new Plane(cuttingPlanePoints[0].transform.position, cuttingPlanePoints[1].transform.position, cuttingPlanePoints[2].transform.position);
			}

			BoxCollider collider = GetComponent<BoxCollider>();
			if (collider != null)
			{
				size = collider.size;
			}
			UpdateCube(size, cuttingPlane);
		}

		/// <summary>
		/// Builds world-space corners from the transform axes and the center passed through
		/// TransformPoint. The axes are unit vectors, so size is applied in world units and the
		/// transform's scale does not affect it.
		/// </summary>
		public void UpdateCube(Vector3 size, Plane cuttingPlane)
		{
			if (planes != null && useCuttingPlane && planes.Length == 6 && cuttingPlane != null)
			{
				Plane[] oldPlanes = planes;
				planes = new Plane[7];
				oldPlanes.CopyTo(planes, 0);
			}
			else if (planes != null && !useCuttingPlane && planes.Length == 7)
			{
				//remove last plane
				Plane[] oldPlanes = planes;
				planes = new Plane[6];
				for (int i = 0; i < 6; i++)
				{
					planes[i] = oldPlanes[i];
				}
			}

			// A negative extent is treated as its absolute value, e.g. (-2, 3, 4) builds the same
			// box as (2, 3, 4).
			if (size.x < 0)
				size.x = Mathf.Abs(size.x);

			if (size.y < 0)
				size.y = Mathf.Abs(size.y);

			if (size.z < 0)
				size.z = Mathf.Abs(size.z);

			Vector3 halfSize = size / 2;
			Vector3 right = transform.right;
			Vector3 up = transform.up;
			Vector3 forward = transform.forward;

			Vector3 centerPos = transform.TransformPoint(center);

			// Corners 0 to 3 lie on the back face (minus forward) in the order bottom-left,
			// bottom-right, top-right, top-left; 4 to 7 lie on the front face in the order
			// top-left, top-right, bottom-right, bottom-left. Volume, the planes and DrawWired all
			// index this order.
			vertices = new Vector3[] {
				centerPos - (forward * halfSize.z) - (right * halfSize.x) - (up * halfSize.y),
				centerPos - (forward * halfSize.z) + (right * halfSize.x) - (up * halfSize.y),
	            centerPos - (forward * halfSize.z) + (right * halfSize.x) + (up * halfSize.y),
	            centerPos - (forward * halfSize.z) - (right * halfSize.x) + (up * halfSize.y),
	            centerPos + (forward * halfSize.z) - (right * halfSize.x) + (up * halfSize.y),
	            centerPos + (forward * halfSize.z) + (right * halfSize.x) + (up * halfSize.y),
	            centerPos + (forward * halfSize.z) + (right * halfSize.x) - (up * halfSize.y),
	            centerPos + (forward * halfSize.z) - (right * halfSize.x) - (up * halfSize.y) };

			// Builds one plane for each face from three of its corners, in the order bottom, top,
			// back, right, front, left.
			planes = new Plane[] {
				new Plane(vertices[0], vertices[6], vertices[1]),
	            new Plane(vertices[3], vertices[2], vertices[5]),
	            new Plane(vertices[0], vertices[1], vertices[2]),
	            new Plane(vertices[1], vertices[6], vertices[5]),
	            new Plane(vertices[6], vertices[4], vertices[5]),
	            new Plane(vertices[7], vertices[3], vertices[4]) };

			// The cutting plane goes at index 6, where DrawWiredSegment reads it; if
			// useCuttingPlane is set but there is no plane, the array keeps six entries.
			if (useCuttingPlane && cuttingPlane != null)
			{
				{ Plane[] resized = planes; System.Array.Resize(ref resized, 7); planes = resized; }
				planes[6] = cuttingPlane;
			}
		}


		/// <summary>
		/// Multiplies the edge lengths along right, up and forward, e.g. size (2, 3, 4) gives 24; a
		/// cutting plane does not change the result.
		/// </summary>
		public override float Volume()
		{
			return Vector3.Distance(vertices[0], vertices[1]) * Vector3.Distance(vertices[1], vertices[2]) * Vector3.Distance(vertices[2], vertices[5]);
		}

		/// <summary>
		/// A point is out of bounds as soon as any plane, including the cutting plane, reports it
		/// on the false side.
		/// </summary>
		public override bool CheckIfOutOfBounds(Vector3 point)
		{
			bool isOutOfBounds = false;

			for (int i = 0; i < planes.Length; i++)
			{
				if (planes[i].GetSide(point, 1000.0f) == false)
				{
					isOutOfBounds = true;
					break;
				}
			}

			return isOutOfBounds;
		}

		public override void ForceShapeUpdate()
		{
			Plane cuttingPlane = null;

			if (CuttingPlanePointsContainsNull() == false)
			{
				cuttingPlane = new Plane(cuttingPlanePoints[0].transform.position, cuttingPlanePoints[1].transform.position, cuttingPlanePoints[2].transform.position);
			}

			BoxCollider collider = GetComponent<BoxCollider>();
			if (collider != null)
			{
				size = collider.size;
			}
			UpdateCube(size, cuttingPlane);
		}
		public override void DrawPoints()
		{
			Gizmos.color = Color.yellow;
			for (int i = 0; i < vertices.Length; i++)
			{
				Gizmos.DrawSphere(vertices[i], 0.1f);
			}

			Gizmos.DrawSphere(transform.TransformPoint(center), 0.05f);
		}
		/// <summary>
		/// Clips one edge against plane 6. If only one end is on the false side, it draws the part
		/// on the true side and records the crossing point; if both ends are on the false side, it
		/// draws nothing. It needs planes to have seven entries whenever useCuttingPlane is set.
		/// </summary>
		private void DrawWiredSegment(Vector3 start, Vector3 end, List<Vector3> newPoints)
		{
			if (useCuttingPlane == true)
			{
				if ((planes[6].GetSide(start, 1000.0f) == false || planes[6].GetSide(end, 1000.0f) == false))
				{
					if (planes[6].GetSide(start, 1000.0f) == false && planes[6].GetSide(end, 1000.0f) == true)
					{
						Vector3 intersect;
						Unity.Math3d.LinePlaneIntersection(out intersect, start, (end - start).normalized, planes[6].planeNormal, planes[6].planePoint);

						newPoints.Add(intersect);
						Gizmos.DrawSphere(intersect, 0.01f);
						Gizmos.DrawLine(intersect, end);
					}
					else if (planes[6].GetSide(start, 1000.0f) == true && planes[6].GetSide(end, 1000.0f) == false)
					{
						Vector3 intersect;
						Unity.Math3d.LinePlaneIntersection(out intersect, start, (end - start).normalized, planes[6].planeNormal, planes[6].planePoint);

						newPoints.Add(intersect);
						Gizmos.DrawSphere(intersect, 0.01f);
						Gizmos.DrawLine(start, intersect);
					}

					return;
				}
			}

			Gizmos.DrawLine(start, end);
		}

		/// <summary>
		/// Draws the twelve edges, then joins every pair of crossing points so the cut outline
		/// shows; four crossings give six lines, diagonals included.
		/// </summary>
		public override void DrawWired()
		{
			Gizmos.color = Color.cyan;
			List<Vector3> newPoints = new List<Vector3>();

			DrawWiredSegment(vertices[0], vertices[1], newPoints);
			DrawWiredSegment(vertices[1], vertices[2], newPoints);
			DrawWiredSegment(vertices[2], vertices[3], newPoints);
			DrawWiredSegment(vertices[3], vertices[0], newPoints);

			DrawWiredSegment(vertices[3], vertices[4], newPoints);
			DrawWiredSegment(vertices[4], vertices[5], newPoints);
			DrawWiredSegment(vertices[5], vertices[2], newPoints);

			DrawWiredSegment(vertices[6], vertices[5], newPoints);
			DrawWiredSegment(vertices[6], vertices[1], newPoints);
			DrawWiredSegment(vertices[6], vertices[7], newPoints);

			DrawWiredSegment(vertices[7], vertices[0], newPoints);
			DrawWiredSegment(vertices[7], vertices[4], newPoints);

			for (int i = 0; i < newPoints.Count; i++)
			{
				for (int j = i + 1; j < newPoints.Count; j++)
				{
					Gizmos.DrawLine(newPoints[i], newPoints[j]);
				}
			}
		}
		public override void DrawPlanes()
		{
			for (int i = 0; i < planes.Length; i++)
			{
				planes[i].DrawNormal();
			}
		}

		public override void GL_DrawWired()
		{
		}

		/// <summary>
		/// Unity calls this while the object is selected. In edit mode it recenters on the collider
		/// bounds and rebuilds the box with the serialized size on every draw; in play mode it
		/// draws what Awake or ForceShapeUpdate last built.
		/// </summary>
		public void OnDrawGizmosSelected()
		{
			Plane cuttingPlane = null;

			if (CuttingPlanePointsContainsNull() == false)
			{
				cuttingPlane = new Plane(cuttingPlanePoints[0].transform.position, cuttingPlanePoints[1].transform.position, cuttingPlanePoints[2].transform.position);
			}

			if (Application.isPlaying == false)
			{
				Collider collider = GetComponent<Collider>();
				if (collider != null)
				{
					center = transform.InverseTransformPoint(collider.bounds.center);
				}
				else
				{
					center = Vector3.zero;
				}
				UpdateCube(size, cuttingPlane);
			}

			if (drawCells)
				DrawCells();

			if (drawPoints)
				DrawPoints();

			if (drawWired)
			{
				DrawWired();

				if (cuttingPlanePoints != null && cuttingPlanePoints.Length == 3 && cuttingPlanePoints[0] != null && cuttingPlanePoints[1] != null && cuttingPlanePoints[2] != null)
				{
					Gizmos.color = Color.red;
					Gizmos.DrawLine(cuttingPlanePoints[0].transform.position, cuttingPlanePoints[1].transform.position);
					Gizmos.DrawLine(cuttingPlanePoints[0].transform.position, cuttingPlanePoints[2].transform.position);
					Gizmos.DrawLine(cuttingPlanePoints[2].transform.position, cuttingPlanePoints[1].transform.position);
				}
			}

			if (drawPlanes)
			{
				DrawPlanes();
			}
		}

		/// <summary>
		/// Returns corners in the same order as UpdateCube, using center as a world-space point.
		/// With centerIsP0, center becomes corner 0 and the box extends by the full size along each
		/// axis; e.g. size (2, 2, 2) on an unrotated transform at the origin puts corner 6 at (2,
		/// 0, 2), compared with (1, -1, 1) when centered.
		/// </summary>
		internal static Vector3[] GetCornersPoints(Transform transform, Vector3 size, Vector3 center, bool centerIsP0 = false)
		{
			Vector3 right = transform.right;
			Vector3 up = transform.up;
			Vector3 forward = transform.forward;
			if (centerIsP0 == true)
			{
				return new Vector3[] {
					center,
					center + (right * size.x),
		            center + (right * size.x) + (up * size.y),
		            center + (up * size.y),
		            center + (forward * size.z) + (up * size.y),
		            center + (forward * size.z) + (right * size.x) + (up * size.y),
		            center + (forward * size.z) + (right * size.x),
		            center + (forward * size.z) };
			}
			else
			{
				Vector3 halfSize = size / 2;

				return new Vector3[] {
					center - (forward * halfSize.z) - (right * halfSize.x) - (up * halfSize.y),
					center - (forward * halfSize.z) + (right * halfSize.x) - (up * halfSize.y),
		            center - (forward * halfSize.z) + (right * halfSize.x) + (up * halfSize.y),
		            center - (forward * halfSize.z) - (right * halfSize.x) + (up * halfSize.y),
		            center + (forward * halfSize.z) - (right * halfSize.x) + (up * halfSize.y),
		            center + (forward * halfSize.z) + (right * halfSize.x) + (up * halfSize.y),
		            center + (forward * halfSize.z) + (right * halfSize.x) - (up * halfSize.y),
		            center + (forward * halfSize.z) - (right * halfSize.x) - (up * halfSize.y) };
			}
		}

		/// <summary>
		/// Returns origin, origin plus the first axis, origin plus the second axis and the far
		/// corner, in grid order rather than around the edge. LEFT and RIGHT use forward and up,
		/// DOWN and UP use right and forward, BACK and FRONT use right and up. Opposite faces
		/// differ only by origin, and NONE gives null.
		/// </summary>
		internal static Vector3[] GetFacePoints(Face face, Vector3 origin, Transform parent, Vector3 targetSize)
		{
			switch (face)
			{
				case Face.NONE: break;
				case Face.LEFT:
					return new Vector3[]{
					origin, origin + parent.forward * targetSize.z,
					origin + parent.up * targetSize.y, origin + parent.forward * targetSize.z + parent.up * targetSize.y };
				case Face.RIGHT:
					return new Vector3[]{
					origin, origin + parent.forward*targetSize.z, 
					origin + parent.up * targetSize.y, origin + parent.forward*targetSize.z + parent.up*targetSize.y };
				case Face.DOWN:
					return new Vector3[]{
					origin, origin + parent.right * targetSize.x,
					origin + parent.forward * targetSize.z, origin + parent.right * targetSize.x + parent.forward * targetSize.z };
				case Face.UP:
					return new Vector3[]{
					origin, origin + parent.right*targetSize.x,
					origin + parent.forward * targetSize.z, origin + parent.right*targetSize.x + parent.forward*targetSize.z };
				case Face.BACK:
					return new Vector3[]{
					origin, origin + parent.right * targetSize.x,
					origin + parent.up * targetSize.y, origin + parent.right * targetSize.x + parent.up * targetSize.y };
				case Face.FRONT:
					return new Vector3[]{
					origin, origin + parent.right * targetSize.x,
					origin + parent.up * targetSize.y, origin + parent.right * targetSize.x + parent.up * targetSize.y };
			}
			return null;
		}
	}
}
