/*
 * Keeps the follow-camera state for the userTPS view: two rotation angles, set by Rotate and not
 * serialized, and a serialized orbit distance held between 0.5 and 10.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public sealed partial class CollaborativeUser {
        #region CLASSES
        [Serializable]
        public class FollowSettings {
            const float MIN_DISTANCE = 0.5f;
            const float MAX_DISTANCE = 10f;

            [NonSerialized]
            public float angleX = 0f;
            [NonSerialized]
            public float angleY = 0f;

            [SerializeField]
            private float _distance = 10f;

            public float distance {
                get { return _distance; }
                // Out-of-range writes are clamped, e.g. 25 becomes 10 and 0.2 becomes 0.5.
                set { _distance = Mathf.Clamp(value, MIN_DISTANCE, MAX_DISTANCE); }
            }

            public void Rotate(float angleX, float angleY) {
                this.angleX = angleX;
                this.angleY = angleY;
            }
        }
        #endregion
    }
}
