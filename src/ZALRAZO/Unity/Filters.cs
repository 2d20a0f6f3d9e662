using UnityEngine;

namespace ZALRAZO.Unity
{
    #region POSITION
    /// <summary>
    /// Represent a position filter (apply a simple filter on top of the actual filter algorithm
    /// </summary>
    [System.Serializable]
    public class PositionFilter : IActivable
    {
        /// <summary>
        /// Actual filter
        /// </summary>
        private OneEuroFilter<Vector3> filter;
        /// <summary>
        /// State variable to disable/enable the filter
        /// </summary>
        [SerializeField] private bool _active=true;
        /// <summary>
        /// Num data per second (equal to 120 if 120 frame per seconds)
        /// </summary>
        public float frequency = 120;
        /// <summary>
        /// Filter params
        /// </summary>
        public float minCutoff = 1, beta, dcutoff = 1;
        /// <inheritdoc />
        public bool active { get { return _active; } set { _active = value; } }
        /// <summary>
        /// Main step for position resolution (update things and filtered the target if active)
        /// </summary>
        /// <param name="source">original transform</param>
        /// <param name="target">target</param>
        public void Update(Transform source, Transform target)
        {
            // When inactive the target copies the source exactly. The filter object is kept, not
            // recreated, so its state survives toggling.
            if (active)
            {
                // Created on the first active update, so it picks up the serialized values set in
                // the inspector.
                if (filter == null)
                    filter = new OneEuroFilter<Vector3>(frequency, minCutoff, beta, dcutoff);
                // Pushed every frame, so edits to frequency, cutoffs or beta take effect while
                // running. frequency should match the real sample rate, since the smoothing factor
                // is derived from it.
                filter.UpdateParams(frequency, minCutoff, beta, dcutoff);
                target.position = filter.Filter(source.position);
            }
            else
                target.position = source.position;
        }
    }
    #endregion
    #region ROTATION
    /// <summary>
    /// Represent a rotation filter (apply a simple filter on top of the actual filter algorithm
    /// </summary>
    [System.Serializable]
    public class RotationFilter : IActivable
    {
        /// <summary>
        /// Actual filter
        /// </summary>
        private OneEuroFilterQuaternion filter;
        /// <summary>
        /// State variable to disable/enable the filter
        /// </summary>
        [SerializeField] private bool _active = true;
        /// <summary>
        /// Number of quaternion computed in o second (professional camera has 120Hz refresh rate)
        /// </summary>
        public float frequency = 120;
        /// <summary>
        /// Filter params
        /// </summary>
        public float beta, minCutoff = 1, dcutoff = 1;
        /// <inheritdoc />
        public bool active { get { return _active; } set { _active = value; } }
        /// <summary>
        /// Main step for position resolution (update things and filtered the target if active)
        /// </summary>
        /// <param name="source">original transform</param>
        /// <param name="target">target</param>
        public void Update(Transform source, Transform target)
        {
            // Same flow as PositionFilter, applied to rotation through the quaternion filter.
            if (active)
            {
                if (filter == null)
                    filter = new OneEuroFilterQuaternion(frequency, minCutoff, beta, dcutoff);
                // Parameters are reapplied every frame, and the quaternion filter recomputes its
                // alphas from them on each sample.
                filter.UpdateParams(frequency, minCutoff, beta, dcutoff);
                target.rotation = filter.Filter(source.rotation);
            }
            else
                target.rotation = source.rotation;
        }
    }
    #endregion
}
