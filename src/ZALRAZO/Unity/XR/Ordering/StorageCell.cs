/*
 * Holds what is known about one stored object and derives per-face sample points from its eight
 * corners. Shape3D fills target, position, initialTransform and points, then calls AddFaces with
 * its excluded faces. It reads points directly in GetSpawningPoint, and reads subPoints[face] in
 * GetSubSpawningPoint as candidate positions for the next object. AddFaces writes into faces and
 * subPoints, which the constructor creates, so a cell must be built through the constructor, or
 * have both dictionaries assigned, before AddFaces runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Ordering
{
    public class StorageCell
    {
        public ITargetOrderedObject target;
        public Vector3 position;
        public TransformData initialTransform;
        /// <summary>
        /// The eight corner points, indexed as in the diagram in AddFaces; AddFaces reads indices 0
        /// to 7, so this must hold at least eight entries before it is called.
        /// </summary>
        public Vector3[] points;

        /// <summary>
        /// Four corner points per face, in the order listed in AddFaces; an excluded face has no
        /// key here.
        /// </summary>
        internal Dictionary<Face, Vector3[]> faces;
        /// <summary>
        /// Five candidate points per face, built from that face's entry in faces; an excluded face
        /// has no key here either.
        /// </summary>
        internal Dictionary<Face, Vector3[]> subPoints;

        public StorageCell()
        {
            faces = new Dictionary<Face, Vector3[]>();
            subPoints = new Dictionary<Face, Vector3[]>();
        }

        /// <summary>
        /// Uses Dictionary.Add, so calling this again on the same dictionaries throws on the first
        /// face already present; Shape3D.Update assigns new dictionaries before calling it again.
        /// An empty exclusions array adds all six faces.
        /// </summary>
        internal void AddFaces(params Face[] exclusions)
        {
            Face cubeFace;

            //Filling to optimize raytracing
            //
            //     5 __________6
            //      /|        /|
            //    1/_|_______/2|
            //     | |       | |
            //     | |_ _ _ _| |
            //     | /4      | /7
            //     |/________|/
            //    0           3

            if (exclusions.Contains(Face.BACK) == false)
            {
                cubeFace = Face.BACK;
                faces.Add(cubeFace, new Vector3[] { points[4], points[5], points[6], points[7] });
                // The first four points come from consecutive pairs of the face's list (0-1, 1-2,
                // 2-3, 3-0) and the fifth from list positions 0 and 2; for BACK that is corner
                // pairs 4-5, 5-6, 6-7, 7-4 and 4-6.
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }

            if (exclusions.Contains(Face.DOWN) == false)
            {
                cubeFace = Face.DOWN;
                // The same five-point pattern is applied to each face's list, so the pairs follow
                // list order, not corner numbers: for DOWN the fifth point uses corners 0 and 6.
                faces.Add(cubeFace, new Vector3[] { points[0], points[1], points[6], points[7] });
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }

            if (exclusions.Contains(Face.FRONT) == false)
            {
                cubeFace = Face.FRONT;
                faces.Add(cubeFace, new Vector3[] { points[0], points[1], points[2], points[3] });
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }

            if (exclusions.Contains(Face.LEFT) == false)
            {
                cubeFace = Face.LEFT;
                // LEFT lists its corners as 0, 7, 4, 3, so its edge pairs are 0-7, 7-4, 4-3, 3-0
                // and its fifth pair is 0-4.
                faces.Add(cubeFace, new Vector3[] { points[0], points[7], points[4], points[3] });
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }

            if (exclusions.Contains(Face.RIGHT) == false)
            {
                cubeFace = Face.RIGHT;
                faces.Add(cubeFace, new Vector3[] { points[1], points[2], points[5], points[6] });
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }

            if (exclusions.Contains(Face.UP) == false)
            {
                cubeFace = Face.UP;
                faces.Add(cubeFace, new Vector3[] { points[2], points[3], points[4], points[5] });
                subPoints.Add(cubeFace, new Vector3[] {
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][1]),
                 Math3d.GetMiddlePoint(faces[cubeFace][1], faces[cubeFace][2]),
                 Math3d.GetMiddlePoint(faces[cubeFace][2], faces[cubeFace][3]),
                 Math3d.GetMiddlePoint(faces[cubeFace][3], faces[cubeFace][0]),
                 Math3d.GetMiddlePoint(faces[cubeFace][0], faces[cubeFace][2])
                });
            }
        }
    }
}
