/*
 * Copies world position, world rotation and local scale from a source Transform onto a target
 * Transform; each of the three groups, and each axis inside a group, can be switched on or off.
 * Update, LateUpdate and FixedUpdate each run the copy only when the update field names them,
 * while ManualUpdate runs it whenever it is called. Every path ends in ExecuteCopy, which acts
 * only when the edit-mode or play-mode flag matches Application.isPlaying and both transforms are
 * set and differ. The class attribute lets these callbacks run in the editor, so edit-mode copying
 * shows at design time.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// This class should be added without components that need to be freeze when the original change the transform.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("ZALRAZO/Copy Transform")]
    public class CopyTransform : MonoBehaviour
    {
        /// <summary>
        /// Which Update frame will execute the copy.
        /// </summary>
        public enum UpdateRoutine
        {
            /// <summary>
            /// ManualUpdate makes all three Unity callbacks skip the copy, which then happens only
            /// through calls to the public ManualUpdate method.
            /// </summary>
            Update,
            LateUpdate,
            FixedUpdate,
            ManualUpdate
        }

        /// <summary>
        /// Transform origin
        /// </summary>
        [Tooltip("Transform origin")]
        public Transform source;

        /// <summary>
        /// Transform that will copy origin transform
        /// </summary>
        [Tooltip("Transform that will copy origin transform")]
        public Transform target;

        /// <summary>
        /// Select when copy is applied
        /// </summary>
        [Tooltip("Select when copy is applied")]
        public UpdateRoutine update = UpdateRoutine.Update;

        /// <summary>
        /// Execution in editor does not require playmode. This allow see the change at design
        /// </summary>
        [Tooltip("Execute in Editor when play if Off")]
        public bool ExecuteInEditMode = false;

        /// <summary>
        /// Override target position
        /// </summary>
        [Tooltip("Override target position")]
        public bool position = true;
        /// <summary>
        /// Per-axis position flags are read only when position is true; with all three set, the
        /// whole vector is assigned at once.
        /// </summary>
        public bool positionX = true;
        public bool positionY = true;
        public bool positionZ = true;

        /// <summary>
        /// Override target rotation
        /// </summary>
        [Tooltip("Override target rotation")]
        public bool rotation = true;
        /// <summary>
        /// Per-axis rotation flags work on Euler angles and are used only when rotation is true and
        /// at least one of them is false.
        /// </summary>
        public bool rotationX = true;
        public bool rotationY = true;
        public bool rotationZ = true;

        /// <summary>
        /// Override scale rotation
        /// </summary>
        [Tooltip("Override scale rotation")]
        public bool scale = true;
        public bool scaleX = true;
        public bool scaleY = true;
        public bool scaleZ = true;

        /// <summary>
        /// If this is active, it will be executed during play mode and will record changes
        /// </summary>
        [Tooltip("Execute when play if active")]
        public bool ExecuteInPlayMode = true;

        /// <summary>
        /// Reset runs when the component is added or reset in the inspector, so by default the
        /// object copies onto its own transform and only source needs setting.
        /// </summary>
        private void Reset()
        {
            this.target = gameObject.transform;
        }

        private void ExecuteCopy()
        {
            // Edit-mode copying needs ExecuteInEditMode and play-mode copying needs
            // ExecuteInPlayMode; with both false nothing is ever copied.
            if ((ExecuteInEditMode && (!Application.isPlaying)) ||
                 (ExecuteInPlayMode && (Application.isPlaying)))
            {
                // Unity's implicit bool is false for unassigned or destroyed transforms, and
                // copying a transform onto itself is skipped.
                if ((source) && (target) && (source != target))
                {
                    if (position)
                    {
                        if (positionX && positionY && positionZ)
                        {
                            target.transform.position = source.transform.position;
                        }
                        else
                        {
                            // A partial copy starts from the target's own world position and
                            // overwrites only the chosen axes; e.g. source (1,2,3) and target
                            // (7,8,9) with only positionX set give (1,8,9).
                            Vector3 pos = target.transform.position;
                            if (positionX)
                                pos.x = source.transform.position.x;
                            if (positionY)
                                pos.y = source.transform.position.y;
                            if (positionZ)
                                pos.z = source.transform.position.z;
                            target.transform.position = pos;
                        }
                    }

                    if (rotation)
                    {
                        if (rotationX && rotationY && rotationZ)
                        {
                            target.transform.rotation = source.transform.rotation;
                        }
                        else
                        {
                            // A partial rotation goes through Euler angles and rebuilds the
                            // rotation from the mixed angles, while the full copy assigns the
                            // quaternion directly.
                            Vector3 angle = target.transform.eulerAngles;
                            if (rotationX)
                                angle.x = source.transform.eulerAngles.x;
                            if (rotationY)
                                angle.y = source.transform.eulerAngles.y;
                            if (rotationZ)
                                angle.z = source.transform.eulerAngles.z;
                            target.transform.eulerAngles = angle;
                        }
                    }

                    if (scale)
                    {
                        // Scale uses localScale on both sides, so the target gets the source's own
                        // scale factor, not its size in the world when the two have differently
                        // scaled parents.
                        if (scaleX && scaleY && scaleZ)
                        {
                            target.transform.localScale = source.transform.localScale;
                        }
                        else
                        {
                            Vector3 s = target.transform.localScale;
                            if (scaleX)
                                s.x = source.transform.localScale.x;
                            if (scaleY)
                                s.y = source.transform.localScale.y;
                            if (scaleZ)
                                s.z = source.transform.localScale.z;
                            target.transform.localScale = s;
                        }
                    }
                }
            }
        }

        private void Update()
        {
            if (update == UpdateRoutine.Update)
            {
                ExecuteCopy();
            }
        }

        private void LateUpdate()
        {
            if (update == UpdateRoutine.LateUpdate)
            {
                ExecuteCopy();
            }
        }

        private void FixedUpdate()
        {
            if (update == UpdateRoutine.FixedUpdate)
            {
                ExecuteCopy();
            }
        }

        /// <summary>
        /// This is still subject to the mode flags and transform checks in ExecuteCopy. It runs
        /// whatever routine is selected, so with update set to Update a call here can copy twice in
        /// one frame.
        /// </summary>
        public void ManualUpdate()
        {
            ExecuteCopy();
        }
    }
}
