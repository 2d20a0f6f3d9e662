/*
 * Settings for pointing at a snapping surface in a tutorial step.
 */
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    [System.Serializable]
    public class SnappingSurfaceTuto
    {
        public SnappingSurface snappingSurface;
        public bool highlightSurface = true;
        public bool showAnimatedArrow;
        public GameObject animatedArrowPrefab;
        public Vector3 anchorLocalPosition;

        private UIAnimatedArrow _arrow;

        /// <summary>
        /// Spawns the arrow as a child of the surface at anchorLocalPosition, only when the arrow
        /// is wanted and both the prefab and the surface are set. The prefab must carry a
        /// UIAnimatedArrow.
        /// </summary>
        public void Init()
        {
            if(showAnimatedArrow && animatedArrowPrefab != null && snappingSurface != null)
            {
                _arrow = Object.Instantiate(animatedArrowPrefab, snappingSurface.transform).GetComponent<UIAnimatedArrow>();
                _arrow.transform.localPosition = anchorLocalPosition;
            }
        }
    }
}
