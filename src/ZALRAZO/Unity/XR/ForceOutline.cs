/*
 * Each frame, applies or removes an outline on this GameObject through NotifyManager.highlight,
 * using the colour, mode and width set in the inspector.
 */
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ForceOutline : MonoBehaviour
    {
        public bool active;
        public Outline.Mode mode;
        public Color color = Color.white;
        [Range(1, 20)] public float lineWidth = 10.0f;

        void Update()
        {
            if (active)
                NotifyManager.highlight.OnOutline(gameObject, color, mode, lineWidth);
            else
                NotifyManager.highlight.Off(gameObject);
        }
    }
}
