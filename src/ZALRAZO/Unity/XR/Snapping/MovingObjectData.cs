/*
 * Holds the Inspector settings for how a snapping object moves, is grabbed and is released, plus
 * its sound data. The static IsReleaseDestroyAllowed reads these settings across an object's
 * hierarchy to decide whether destroying it on release may go ahead.
 */
using System;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [Serializable]
    public class MovingObjectData
    {
        // Movement options

        [Range(0f, 1.5f)]
        public float scaleFactor = 1f;

        [Range(0f, 5f)]
        public float handDistance = 2f;

        // Release

        [Range(0, 5f)]
        public float releaseTime = 1f;

        public bool grabbable = false;

        public bool canMove = true;

        public bool useRelease = true;

        public bool restoreTransformOnRelease = true;

        public bool destroyTransformOnRelease = false;

        public bool checkChildsBeforeDestroyTransformOnRelease = false;

        [SerializeField]
        private SnappingSoundData _soundData;

        [SerializeField]
        private bool _dontSnapThroughAnotherTarget = true;

        public bool dontSnapThroughAnotherTarget => _dontSnapThroughAnotherTarget;

        public bool canDelete = true;

        public bool useGhost = false;

        public SnappingSoundData soundData => this._soundData;

        /// <summary>
        /// Returns true unless checkChildsBeforeDestroyTransformOnRelease is set. In that case
        /// every component found by GetComponentsInChildren must have destroyTransformOnRelease on;
        /// that search includes the root's own component and, because of the true argument,
        /// inactive children. A single component with the flag off makes the result false.
        /// </summary>
        public static bool IsReleaseDestroyAllowed(ITargetMoveObject root)
        {
            var val = true;
            if (root.movingObjectData.checkChildsBeforeDestroyTransformOnRelease)
            {
                var childs = root.transform.GetComponentsInChildren<ITargetMoveObject>(true);

                foreach (var child in childs)
                {
                    if (!child.movingObjectData.destroyTransformOnRelease)
                    {
                        val = false;
                        break;
                    }
                }
            }

            return val;
        }
    }
}
