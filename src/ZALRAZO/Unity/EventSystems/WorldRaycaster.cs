using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.EventSystems
{
    /// <summary>
    /// Raycaster of a world-space canvas (the tablet's screen) for the hand controllers: the
    /// WorldInputModule gives it each controller's world ray (WorldEventData.ray); the ray is
    /// intersected with the canvas plane, and the top-most graphic under that point (the last
    /// drawn, so the last in hierarchy order) that is a raycast target is the hit. Other pointer
    /// data (the mouse on the operator's screen) hits nothing here.
    /// </summary>
    public class WorldRaycaster : BaseRaycaster
    {
        private Canvas _canvas;

        public override Camera eventCamera
        {
            get
            {
                if (_canvas == null)
                    _canvas = GetComponent<Canvas>();
                return _canvas != null ? _canvas.worldCamera : null;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            WorldEventData worldEventData = eventData as WorldEventData;
            if (worldEventData == null)
                return;

            float distance;
            Vector3 point;
            if (!IntersectCanvasPlane(worldEventData.ray, out distance, out point))
                return;

            Graphic graphic = GetTopGraphicAt(point);
            if (graphic == null)
                return;

            resultAppendList.Add(new RaycastResult
            {
                module = this,
                gameObject = graphic.gameObject,
                distance = distance
            });
        }

        /// <summary>
        /// Where the ray meets the plane of this canvas, in front of the ray's origin.
        /// </summary>
        public bool IntersectCanvasPlane(Ray ray, out float distance, out Vector3 point)
        {
            distance = 0f;
            point = Vector3.zero;

            Vector3 normal = transform.forward;
            float facing = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(facing) < 1e-6f)
                return false;

            distance = Vector3.Dot(transform.position - ray.origin, normal) / facing;
            if (distance < 0f)
                return false;

            point = ray.GetPoint(distance);
            return true;
        }

        /// <summary>
        /// The active graphic drawn on top at that world point, among those that are raycast
        /// targets; null when none covers it.
        /// </summary>
        public Graphic GetTopGraphicAt(Vector3 worldPoint)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.enabled || graphic.rectTransform == null)
                    continue;

                Vector3 local = graphic.rectTransform.InverseTransformPoint(worldPoint);
                if (graphic.rectTransform.rect.Contains(new Vector2(local.x, local.y)))
                    return graphic;
            }
            return null;
        }
    }
}
