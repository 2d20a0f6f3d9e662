using UnityEngine;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// The directions panel of the current step, in the scene: placed at a position, on an
    /// anchor, or on a transform (then it follows it). While lookAtUser is set it turns to the
    /// user's head each frame, keeping upVector up. Made on first use; Hide also resets the
    /// placement options, which a step sets after each Show.
    /// </summary>
    public class UIDirections : MonoBehaviour
    {
        public static Vector3 upVector = Vector3.up;
        public static bool lookAtUser = false;

        private static UIDirections _instance;

        private RichText _directions;
        private Sprite _sprite;

        private static UIDirections instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("__DYNAMIC_UIDirections", typeof(UIDirections)).GetComponent<UIDirections>();
                }
                return _instance;
            }
        }

        public static void Show(UIAnchor anchor, RichText directions)
        {
            Show(directions, Vector3.zero, null, anchor.transform);
        }

        public static void Show(RichText directions, Vector3 position)
        {
            Show(directions, position, null, null);
        }

        /// <summary>
        /// With a parent, position is local to it (its origin when null); without one, it is the
        /// world position.
        /// </summary>
        public static void Show(RichText directions, Vector3? position, Sprite sprite, Transform parent)
        {
            UIDirections panel = instance;
            panel._directions = directions;
            panel._sprite = sprite;

            if (parent != null)
            {
                panel.transform.SetParent(parent, false);
                panel.transform.localPosition = position ?? Vector3.zero;
                panel.transform.localRotation = Quaternion.identity;
            }
            else
            {
                panel.transform.SetParent(null, false);
                panel.transform.position = position ?? Vector3.zero;
            }

            panel.gameObject.SetActive(true);
            panel.Orient();
        }

        public static void Hide()
        {
            if (_instance != null)
            {
                _instance._directions = null;
                _instance._sprite = null;
                _instance.gameObject.SetActive(false);
            }
            upVector = Vector3.up;
            lookAtUser = false;
        }

        void LateUpdate()
        {
            Orient();
        }

        private void Orient()
        {
            if (!lookAtUser || NotifyManager.instance == null || NotifyManager.instance.activeUser == null || NotifyManager.instance.activeUser.head == null)
            {
                return;
            }

            Vector3 forward = transform.position - NotifyManager.instance.activeUser.head.transform.position;
            if (forward.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(forward, upVector);
            }
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
