using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Spaces objects evenly between the first and the last of them.
    /// </summary>
    public static class Distribute
    {
        public enum SortAxis
        {
            None,
        }

        public struct Result
        {
            /// <summary>
            /// Position of the first object (start of the range)
            /// </summary>
            public Vector3 min;
            /// <summary>
            /// Position of the last object (end of the range)
            /// </summary>
            public Vector3 max;
            /// <summary>
            /// Step between two neighbours
            /// </summary>
            public Vector3 distanceBetween;
        }

        /// <summary>
        /// Moves <paramref name="objects"/> so they are evenly spaced from the first to the last,
        /// on the axes where <paramref name="axes"/> is not 0; positions are taken in the space of
        /// <paramref name="reference"/>'s parent, in the array order.
        /// </summary>
        public static Result Position(Transform reference, Transform[] objects, SortAxis sortAxis, Vector3 axes)
        {
            Result result = new Result();
            if (objects == null || objects.Length == 0)
                return result;

            Transform space = (reference != null) ? reference.parent : null;
            Transform[] ordered = objects;

            result.min = ToSpace(space, ordered[0].position);
            result.max = ToSpace(space, ordered[ordered.Length - 1].position);
            if (ordered.Length > 1)
                result.distanceBetween = (result.max - result.min) / (ordered.Length - 1);

            for (int i = 0; i < ordered.Length; i++)
            {
                Vector3 position = ToSpace(space, ordered[i].position);
                Vector3 target = result.min + result.distanceBetween * i;
                for (int axis = 0; axis < 3; axis++)
                {
                    if (axes[axis] != 0f)
                        position[axis] = target[axis];
                }
                ordered[i].position = (space != null) ? space.TransformPoint(position) : position;
            }
            return result;
        }

        static Vector3 ToSpace(Transform space, Vector3 position)
        {
            return (space != null) ? space.InverseTransformPoint(position) : position;
        }
    }
}
