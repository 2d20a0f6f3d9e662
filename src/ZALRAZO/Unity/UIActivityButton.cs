/*
 * Forwards pointer enter, exit and click on a button to the nearest UIActivity up the hierarchy,
 * which scales the button and handles Play.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity
{
    public class UIActivityButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public enum Type
        {
            Play,
            [System.Obsolete("Help button removed from activity screen")]
            Help
        }

        /// <summary>
        /// Only Play starts the launch in UIActivity.ButtonClick; every type is still reported to
        /// the launcher.
        /// </summary>
        public Type type;

        UIActivity activity;

        void Start()
        {
            // Resolved in Start, so the button needs a UIActivity parent before it receives any
            // pointer events.
            activity = GetComponentInParent<UIActivity>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            activity.ButtonEnter(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            activity.ButtonExit(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            activity.ButtonClick(this);
        }
    }
}
