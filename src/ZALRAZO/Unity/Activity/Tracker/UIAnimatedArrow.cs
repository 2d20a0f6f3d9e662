using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Arrow of a tutorial that points at something: it bobs up and down around the local
    /// position it has when it starts.
    /// </summary>
    public class UIAnimatedArrow : MonoBehaviour
    {
        public float amplitude = 0.05f;
        public float period = 1f;

        private Vector3 _origin;

        void Start()
        {
            _origin = transform.localPosition;
        }

        void Update()
        {
            float phase = period > 0f ? Time.time * 2f * Mathf.PI / period : 0f;
            transform.localPosition = _origin + Vector3.up * (amplitude * Mathf.Sin(phase));
        }
    }
}
