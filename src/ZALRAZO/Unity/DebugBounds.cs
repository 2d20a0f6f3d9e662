/*
 * Draws the twelve edges of an axis-aligned Bounds box as debug lines in one static call, which is
 * compiled only into editor builds. The caller passes a world-space Bounds and a color, and
 * nothing is kept between calls.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity
{
    public class DebugBounds
    {
        /// <summary>
        /// Because of the Conditional attribute, calls to Draw, including evaluation of their
        /// arguments, are removed wherever UNITY_EDITOR is not defined. Debug.DrawLine with no
        /// duration lasts a single frame, so callers must call Draw every frame to keep the box
        /// visible.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Draw(Bounds bounds, Color lineColor)
        {
            Vector3 v3Center = bounds.center;
            Vector3 v3Extents = bounds.extents;

            // Each corner takes the center minus or plus the extents on each axis; e.g. center
            // (0,0,0) and extents (1,2,3) give (-1,-2,-3) for this corner and (1,2,3) for the last
            // one.
            Vector3 v3FrontTopLeft = new Vector3(v3Center.x - v3Extents.x, v3Center.y - v3Extents.y, v3Center.z - v3Extents.z); // Front top left corner
            Vector3 v3FrontTopRight = new Vector3(v3Center.x + v3Extents.x, v3Center.y - v3Extents.y, v3Center.z - v3Extents.z); // Front top right corner
            Vector3 v3FrontBottomLeft = new Vector3(v3Center.x - v3Extents.x, v3Center.y - v3Extents.y, v3Center.z + v3Extents.z); // Front bottom left corner
            Vector3 v3FrontBottomRight = new Vector3(v3Center.x + v3Extents.x, v3Center.y - v3Extents.y, v3Center.z + v3Extents.z); // Front bottom right corner
            Vector3 v3BackTopLeft = new Vector3(v3Center.x - v3Extents.x, v3Center.y + v3Extents.y, v3Center.z - v3Extents.z); // Back top left corner
            Vector3 v3BackTopRight = new Vector3(v3Center.x + v3Extents.x, v3Center.y + v3Extents.y, v3Center.z - v3Extents.z); // Back top right corner
            Vector3 v3BackBottomLeft = new Vector3(v3Center.x - v3Extents.x, v3Center.y + v3Extents.y, v3Center.z + v3Extents.z); // Back bottom left corner
            Vector3 v3BackBottomRight = new Vector3(v3Center.x + v3Extents.x, v3Center.y + v3Extents.y, v3Center.z + v3Extents.z); // Back bottom right corner
            // These four lines outline the face at center.y + extents.y, the next four outline the
            // face at center.y - extents.y, and the last four join matching corners of the two
            // faces.
            Debug.DrawLine(v3BackBottomRight, v3BackTopRight, lineColor);
            Debug.DrawLine(v3BackTopRight, v3BackTopLeft, lineColor);
            Debug.DrawLine(v3BackTopLeft, v3BackBottomLeft, lineColor);
            Debug.DrawLine(v3BackBottomLeft, v3BackBottomRight, lineColor);

            Debug.DrawLine(v3FrontBottomLeft, v3FrontBottomRight, lineColor);
            Debug.DrawLine(v3FrontBottomRight, v3FrontTopRight, lineColor);
            Debug.DrawLine(v3FrontTopRight, v3FrontTopLeft, lineColor);
            Debug.DrawLine(v3FrontTopLeft, v3FrontBottomLeft, lineColor);

            Debug.DrawLine(v3BackTopLeft, v3FrontTopLeft, lineColor);
            Debug.DrawLine(v3BackTopRight, v3FrontTopRight, lineColor);
            Debug.DrawLine(v3BackBottomLeft, v3FrontBottomLeft, lineColor);
            Debug.DrawLine(v3BackBottomRight, v3FrontBottomRight, lineColor);
        }
    }
}
