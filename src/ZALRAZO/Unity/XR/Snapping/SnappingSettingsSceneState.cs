/*
 * Records a transform's original parent and local position, Euler rotation and scale so it can
 * later be put back, reactivating its game object first when it is restored from the stored
 * reference.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    public class SnappingSettingsSceneState
    {
        public bool hasMoved = false;
        public string replayId;
        public Transform transform;
        public Transform initialParent;
        public Vector3 initialLocalPosition;
        public Vector3 initialLocalRotation;
        public Vector3 initialLocalScale;

        /// <summary>
        /// Applies the recorded parent and local pose to the given transform and returns true only
        /// when a parent was recorded, otherwise it leaves the transform alone and returns false.
        /// </summary>
        public bool RestoreTransform(Transform source)
        {
            var restored = false;

            if (initialParent != null && !ReferenceEquals(initialParent, null))
            {
                restored = true;

                // The parent is set before the local values because the one-argument SetParent
                // keeps the world pose by rewriting local values, which the next three lines then
                // overwrite.
                source.SetParent(initialParent);
                source.localPosition = initialLocalPosition;
                source.localEulerAngles = initialLocalRotation;
                source.localScale = initialLocalScale;
            }

            return restored;
        }

        public void RestoreDestroyedTransform()
        {
            if (transform != null)
            {
                // The object is reactivated first. The result of RestoreTransform is ignored, so a
                // missing parent leaves the object active but not moved.
                transform.gameObject.SetActive(true);
                RestoreTransform(transform);
            }
        }
    }
}
