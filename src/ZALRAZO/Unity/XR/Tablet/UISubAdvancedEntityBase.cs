/*
 * Base for child graphics driven by UIAdvancedBehaviour: Init, called from that class's Start,
 * caches the MaskableGraphic, and the parent forwards its pointer handlers here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public abstract class UISubAdvancedEntityBase : MonoBehaviour
    {
        protected MaskableGraphic _graphics;
        /// <summary>
        /// Hover flags; OnPointerUp in the subclasses restores the highlight only while _hasExited
        /// is false.
        /// </summary>
        protected bool _hasEntered = false;
        protected bool _hasExited = true;

        internal virtual void Init()
        {
            _graphics = GetComponent<MaskableGraphic>();
        }

        internal abstract void OnPointerEnter(PointerEventData ped);
        internal abstract void OnMove(AxisEventData aed);
        internal abstract void OnPointerExit(PointerEventData ped);
        internal abstract void OnPointerUp(PointerEventData ped);
        internal abstract void OnPointerDown(PointerEventData ped);
        internal abstract void OnPointerClick(PointerEventData ped);
    }
}
