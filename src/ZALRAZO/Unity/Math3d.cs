using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Geometry helpers on points, lines, segments, planes and quaternions.
    /// </summary>
    public static class Math3d
    {
        /// <summary>
        /// Squared distance under which two points count as equal.
        /// </summary>
        public const double DEFAULT_SQR_PRECISION = 0.0000001;

        /// <summary>
        /// Tolerance of <see cref="Approximately"/>.
        /// </summary>
        public const float EPSILON = 0.0001f;

        public static bool V3Equal(Vector3 a, Vector3 b)
        {
            return V3Equal(a, b, DEFAULT_SQR_PRECISION);
        }

        public static bool V3Equal(Vector3 a, Vector3 b, double sqrPrecision)
        {
            return Vector3.SqrMagnitude(a - b) < sqrPrecision;
        }

        public static bool V2Equal(Vector2 a, Vector2 b)
        {
            return (a - b).sqrMagnitude < DEFAULT_SQR_PRECISION;
        }

        public static bool Approximately(float a, float b)
        {
            return Mathf.Abs(a - b) < EPSILON;
        }

        public static Vector3 GetMiddlePoint(Vector3 a, Vector3 b)
        {
            return (a + b) * 0.5f;
        }

        /// <summary>
        /// The largest component of <paramref name="v"/>.
        /// </summary>
        public static float MaxAxis(Vector3 v)
        {
            return v[GetMaxAxis(v)];
        }

        /// <summary>
        /// The index (0 = x, 1 = y, 2 = z) of the largest component of <paramref name="v"/>.
        /// </summary>
        public static int GetMaxAxis(Vector3 v)
        {
            if (v.x >= v.y && v.x >= v.z)
                return 0;
            return (v.y >= v.z) ? 1 : 2;
        }

        /// <summary>
        /// <paramref name="q"/> scaled to unit length (identity for a zero quaternion).
        /// </summary>
        public static Quaternion GetNormalized(Quaternion q)
        {
            float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (length < Mathf.Epsilon)
                return Quaternion.identity;
            float inv = 1f / length;
            return new Quaternion(q.x * inv, q.y * inv, q.z * inv, q.w * inv);
        }

        /// <summary>
        /// The point of the infinite line (point, direction) closest to <paramref name="point"/>.
        /// </summary>
        public static Vector3 ProjectPointOnLine(Vector3 linePoint, Vector3 lineVec, Vector3 point)
        {
            Vector3 direction = lineVec.normalized;
            return linePoint + direction * Vector3.Dot(point - linePoint, direction);
        }

        /// <summary>
        /// The orthogonal projection of <paramref name="point"/> on the plane (normal, point).
        /// </summary>
        public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
        {
            Vector3 normal = planeNormal.normalized;
            return point - normal * Vector3.Dot(point - planePoint, normal);
        }

        /// <summary>
        /// The 2D coordinates, along <paramref name="right"/> and <paramref name="up"/> from
        /// <paramref name="origin"/>, of <paramref name="point"/> projected on the plane through
        /// origin with normal <paramref name="planeNormal"/>.
        /// </summary>
        public static Vector2 ProjectPointToPlane(Vector3 point, Vector3 origin, Vector3 planeNormal, Vector3 right, Vector3 up)
        {
            Vector3 offset = ProjectPointOnPlane(planeNormal, origin, point) - origin;
            return new Vector2(Vector3.Dot(offset, right.normalized), Vector3.Dot(offset, up.normalized));
        }

        /// <summary>
        /// Where the line (point, direction) meets the plane (normal, point); false (and zero) when
        /// they are parallel.
        /// </summary>
        public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
        {
            intersection = Vector3.zero;
            float denominator = Vector3.Dot(lineVec, planeNormal);
            if (Mathf.Abs(denominator) < Mathf.Epsilon)
                return false;
            float length = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
            intersection = linePoint + lineVec * length;
            return true;
        }

        /// <summary>
        /// Where the segment [a, b] meets the plane (normal, point); false (result unchanged) when
        /// the segment does not reach the plane.
        /// </summary>
        public static bool PlaneSegmentIntersection(ref Vector3 result, Vector3 a, Vector3 b, Vector3 planeNormal, Vector3 planePoint)
        {
            float da = Vector3.Dot(a - planePoint, planeNormal);
            float db = Vector3.Dot(b - planePoint, planeNormal);
            if ((da > 0f && db > 0f) || (da < 0f && db < 0f) || da == db)
                return false;
            result = a + (b - a) * (da / (da - db));
            return true;
        }

        /// <summary>
        /// Where two coplanar lines (point, direction) cross; false (and zero) when they are
        /// parallel or not coplanar.
        /// </summary>
        public static bool LineLineIntersection(out Vector3 intersection, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
        {
            intersection = Vector3.zero;
            Vector3 lineVec3 = linePoint2 - linePoint1;
            Vector3 cross12 = Vector3.Cross(lineVec1, lineVec2);
            Vector3 cross32 = Vector3.Cross(lineVec3, lineVec2);

            float planarFactor = Vector3.Dot(lineVec3, cross12);
            if (Mathf.Abs(planarFactor) >= EPSILON || cross12.sqrMagnitude <= EPSILON * EPSILON)
                return false;

            float s = Vector3.Dot(cross32, cross12) / cross12.sqrMagnitude;
            intersection = linePoint1 + lineVec1 * s;
            return true;
        }

        /// <summary>
        /// True when the segments [a1, a2] and [b1, b2] (taken in the plane they share) cross, ends
        /// included.
        /// </summary>
        public static bool AreLineSegmentsCrossing(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
        {
            Vector3 intersection;
            if (!LineLineIntersection(out intersection, a1, a2 - a1, b1, b2 - b1))
                return false;
            return IsOnSegment(intersection, a1, a2) && IsOnSegment(intersection, b1, b2);
        }

        static bool IsOnSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 segment = b - a;
            float sqrLength = segment.sqrMagnitude;
            if (sqrLength < Mathf.Epsilon)
                return V3Equal(point, a);
            float t = Vector3.Dot(point - a, segment) / sqrLength;
            return t >= -EPSILON && t <= 1f + EPSILON;
        }

        /// <summary>
        /// The points where the segment [a, b] crosses the sphere (center, radius), nearest to a
        /// first; false when it does not.
        /// </summary>
        public static bool LineCircleIntersection(Vector3 center, float radius, Vector3 a, Vector3 b, out Vector3[] intersections)
        {
            Vector3 d = b - a;
            Vector3 f = a - center;
            float qa = Vector3.Dot(d, d);
            float qb = 2f * Vector3.Dot(f, d);
            float qc = Vector3.Dot(f, f) - radius * radius;
            float discriminant = qb * qb - 4f * qa * qc;

            intersections = new Vector3[0];
            if (qa < Mathf.Epsilon || discriminant < 0f || float.IsInfinity(discriminant) || float.IsNaN(discriminant))
                return false;

            float root = Mathf.Sqrt(discriminant);
            float t1 = (-qb - root) / (2f * qa);
            float t2 = (-qb + root) / (2f * qa);

            var hits = new System.Collections.Generic.List<Vector3>(2);
            if (t1 >= 0f && t1 <= 1f)
                hits.Add(a + d * t1);
            if (t2 >= 0f && t2 <= 1f && t2 != t1)
                hits.Add(a + d * t2);
            intersections = hits.ToArray();
            return intersections.Length > 0;
        }
    }

    /// <summary>
    /// A segment between two points.
    /// </summary>
    public class Edge
    {
        public Vector3 a, b;

        public Edge(Vector3 a, Vector3 b)
        {
            this.a = a;
            this.b = b;
        }
    }
}
