using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// A plane given by a point and a unit normal. Unlike UnityEngine.Plane it is a class, so an
    /// array of planes may hold nulls and a plane may be shared. Built from three points, the
    /// normal is Cross(b - a, c - a) normalised, so the winding of the points picks its side.
    /// </summary>
    [Serializable]
    public class Plane : ICloneable
    {
        public Vector3 planeNormal;
        public Vector3 planePoint;

        public Plane()
        {
        }

        public Plane(Vector3 normal, Vector3 point)
        {
            planeNormal = normal.normalized;
            planePoint = point;
        }

        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            planeNormal = Vector3.Cross(b - a, c - a).normalized;
            planePoint = a;
        }

        /// <summary>
        /// Signed distance from the plane, positive on the normal's side.
        /// </summary>
        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(planeNormal, point - planePoint);
        }

        /// <summary>
        /// True when the point lies on the normal's side or on the plane. The distance is rounded
        /// to 1/precision first (1000: to the millimetre), so a point on the plane that float
        /// error puts slightly behind it still counts as on it.
        /// </summary>
        public bool GetSide(Vector3 point, float precision)
        {
            return Mathf.Round(GetDistanceToPoint(point) * precision) >= 0;
        }

        public Vector3 ProjectPointOnPlane(Vector3 point)
        {
            return point - planeNormal * GetDistanceToPoint(point);
        }

        /// <summary>
        /// Gizmo of the normal: a line of length 1 from planePoint.
        /// </summary>
        public void DrawNormal()
        {
            Gizmos.DrawLine(planePoint, planePoint + planeNormal);
            Gizmos.DrawSphere(planePoint, 0.01f);
        }

        public object Clone()
        {
            return new Plane(planeNormal, planePoint);
        }
    }
}
