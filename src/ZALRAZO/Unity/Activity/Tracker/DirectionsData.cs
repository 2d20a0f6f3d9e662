/*
 * Holds one set of tutorial directions and shows them through UIDirections, attached to a UI
 * anchor, a transform or a world position.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    [System.Serializable]
    public class DirectionsData
    {
        public RichText baseDirections;
        public bool showDirections = true;

        /// <summary>
        /// A null array is ignored; otherwise the placeholders in the text are filled.
        /// </summary>
        public void UpdateArguments(params ArgumentTuple[] arguments)
        {
            if (arguments != null)
            {
                baseDirections.UpdateArguments(arguments);
            }
        }

        /// <summary>
        /// Does nothing while showDirections is false. An anchor with a transform takes precedence
        /// over a transform, which takes precedence over the bare position. With neither an anchor
        /// nor a transform, position must have a value.
        /// </summary>
        public void ShowDirections(UIAnchor anchor = null, Transform transform = null, Vector3? position = null)
        {
            if (showDirections)
            {
                if (anchor != null &&
                    anchor.transform != null)
                {
                    ShowDirectionsInternal(anchor);
                }
                else if (transform != null)
                {
                    ShowDirectionsInternal(transform, position);
                }
                else
                {
                    ShowDirectionsInternal(position.Value);
                }
            }
        }

        private void ShowDirectionsInternal(UIAnchor anchor)
        {
            UIDirections.Show(anchor, baseDirections);
        }

        private void ShowDirectionsInternal(Transform transform, Vector3? position = null)
        {
            UIDirections.Show(baseDirections, position, null, transform);
        }

        private void ShowDirectionsInternal(Vector3 position)
        {
            UIDirections.Show(baseDirections, position);
        }
    }
}
