using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Helpers over the meshes of a hierarchy: world-space vertices, nearest vertex, bounds, and
    /// the triangulation and area of a flat polygon.
    /// </summary>
    public static class MeshTools
    {
        /// <summary>
        /// A vertex picked near a point.
        /// </summary>
        public class Anchor
        {
            public Vector3 position;
            public int index;
            public float distance;
        }

        /// <summary>
        /// The vertices of the MeshFilters of transform (and of its children when includeChildren
        /// is set, inactive ones too when includeInactive is set), in world space.
        /// </summary>
        public static List<Vector3> GetAllVertex(Transform transform, bool includeChildren = true, bool includeInactive = false)
        {
            List<Vector3> result = new List<Vector3>();

            if (transform == null)
                return result;

            MeshFilter[] filters = includeChildren ? transform.GetComponentsInChildren<MeshFilter>(includeInactive) : transform.GetComponents<MeshFilter>();

            for (int i = 0; i < filters.Length; i++)
            {
                Mesh mesh = filters[i].sharedMesh;

                if (mesh == null)
                    continue;

                Vector3[] vertices = mesh.vertices;

                for (int j = 0; j < vertices.Length; j++)
                {
                    result.Add(filters[i].transform.TransformPoint(vertices[j]));
                }
            }

            return result;
        }

        /// <summary>
        /// The first mesh found on transform or, failing that, on its children (depth first);
        /// meshTransform is the transform that holds it, or transform when there is none.
        /// </summary>
        public static Mesh FindMesh(Transform transform, out Transform meshTransform)
        {
            meshTransform = transform;

            if (transform == null)
                return null;

            MeshFilter[] filters = transform.GetComponentsInChildren<MeshFilter>(true);

            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i].sharedMesh != null)
                {
                    meshTransform = filters[i].transform;
                    return filters[i].sharedMesh;
                }
            }

            return null;
        }

        /// <summary>
        /// The vertex nearest to point, or null when none lies within radius.
        /// </summary>
        public static Anchor GetClosestVertex(List<Vector3> vertices, Vector3 point, float radius)
        {
            Anchor anchor = null;

            if (vertices == null)
                return null;

            for (int i = 0; i < vertices.Count; i++)
            {
                float distance = Vector3.Distance(vertices[i], point);

                if (distance <= radius && (anchor == null || distance < anchor.distance))
                {
                    if (anchor == null)
                        anchor = new Anchor();

                    anchor.position = vertices[i];
                    anchor.index = i;
                    anchor.distance = distance;
                }
            }

            return anchor;
        }

        public static List<Vector3> GetAllVerticesInRange(List<Vector3> vertices, Vector3 point, float radius)
        {
            List<Vector3> result = new List<Vector3>();

            if (vertices == null)
                return result;

            for (int i = 0; i < vertices.Count; i++)
            {
                if (Vector3.Distance(vertices[i], point) <= radius)
                    result.Add(vertices[i]);
            }

            return result;
        }

        /// <summary>
        /// Bounds of the hierarchy's vertices in world space; centerOffset goes from the
        /// transform's position to the bounds' centre. With no vertex the bounds are empty at the
        /// transform's position.
        /// </summary>
        public static EncapsulatedBounds GetEncapsulatedBounds(Transform transform)
        {
            EncapsulatedBounds encapsulatedBounds = new EncapsulatedBounds();
            List<Vector3> points = GetAllVertex(transform, true, true);

            encapsulatedBounds.bounds = new Bounds(points.Count > 0 ? points[0] : transform.position, Vector3.zero);

            for (int i = 1; i < points.Count; i++)
            {
                encapsulatedBounds.bounds.Encapsulate(points[i]);
            }

            encapsulatedBounds.centerOffset = encapsulatedBounds.bounds.center - transform.position;

            return encapsulatedBounds;
        }

        /// <summary>
        /// Adds the world bounds of every Renderer of the hierarchy to boundsList, or those of
        /// its Colliders when it has no Renderer.
        /// </summary>
        public static void GetAllBounds(List<Bounds> boundsList, Transform transform)
        {
            if (transform == null)
                return;

            Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
            {
                boundsList.Add(renderers[i].bounds);
            }

            if (renderers.Length > 0)
                return;

            Collider[] colliders = transform.GetComponentsInChildren<Collider>();

            for (int i = 0; i < colliders.Length; i++)
            {
                boundsList.Add(colliders[i].bounds);
            }
        }

        /// <summary>
        /// Turns the mesh inside out: reverses the winding of every triangle and the normals, so
        /// its back faces show.
        /// </summary>
        public static void ReverseMesh(Mesh mesh)
        {
            if (mesh == null)
                return;

            Vector3[] normals = mesh.normals;

            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
            }

            mesh.normals = normals;

            for (int m = 0; m < mesh.subMeshCount; m++)
            {
                int[] triangles = mesh.GetTriangles(m);

                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    int temp = triangles[i];
                    triangles[i] = triangles[i + 1];
                    triangles[i + 1] = temp;
                }

                mesh.SetTriangles(triangles, m);
            }
        }

        /// <summary>
        /// Signed area of the polygon (shoelace formula): positive when its points run
        /// counter-clockwise.
        /// </summary>
        public static float Area(Vector2[] points)
        {
            float area = 0;

            for (int p = points.Length - 1, q = 0; q < points.Length; p = q++)
            {
                area += points[p].x * points[q].y - points[q].x * points[p].y;
            }

            return area * 0.5f;
        }

        /// <summary>
        /// Triangulates a simple polygon by ear clipping. The indices of the triangles, wound as
        /// the polygon is, are added to indices, which is returned as an array.
        /// </summary>
        public static int[] GetTriangles(Vector2[] points, List<int> indices)
        {
            int n = points.Length;

            if (n < 3)
                return indices.ToArray();

            List<int> polygon = new List<int>(n);
            bool counterClockwise = Area(points) > 0;

            for (int i = 0; i < n; i++)
            {
                polygon.Add(counterClockwise ? i : n - 1 - i);
            }

            // Each pass removes one ear; a polygon that is not simple may have none, and the
            // guard then stops the loop.
            int guard = 2 * n;

            while (polygon.Count > 2 && guard-- > 0)
            {
                int count = polygon.Count;

                for (int i = 0; i < count; i++)
                {
                    int a = polygon[(i + count - 1) % count];
                    int b = polygon[i];
                    int c = polygon[(i + 1) % count];

                    if (IsEar(points, polygon, a, b, c))
                    {
                        if (counterClockwise)
                        {
                            indices.Add(a);
                            indices.Add(b);
                            indices.Add(c);
                        }
                        else
                        {
                            indices.Add(c);
                            indices.Add(b);
                            indices.Add(a);
                        }

                        polygon.RemoveAt(i);
                        guard = 2 * n;
                        break;
                    }
                }
            }

            return indices.ToArray();
        }

        private static bool IsEar(Vector2[] points, List<int> polygon, int a, int b, int c)
        {
            // The corner must be convex in a counter-clockwise polygon.
            if (Cross(points[a], points[b], points[c]) <= Mathf.Epsilon)
                return false;

            for (int i = 0; i < polygon.Count; i++)
            {
                int p = polygon[i];

                if (p == a || p == b || p == c)
                    continue;

                if (InTriangle(points[p], points[a], points[b], points[c]))
                    return false;
            }

            return true;
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }
    }
}
