/*
 * Tints text exposed through an ITextMeshProUGUI_Wrapper component with ColorBlock colors as the
 * parent forwards pointer events: highlighted on enter, normal on exit and pressed on down.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UISubAdvancedTextMeshProEntity : UISubAdvancedEntityBase
    {
        private ITextMeshProUGUI_Wrapper _text;

        [SerializeField]
        ColorBlock _colorBlock = ColorBlock.defaultColorBlock;

        internal override void Init()
        {
            base.Init();

            // Color changes go through the wrapper found on this object, not through the graphic
            // cached by the base Init.
            _text = transform.GetComponent<ITextMeshProUGUI_Wrapper>();
        }

        #region Pointer Events
        internal override void OnPointerEnter(PointerEventData ped)
        {
            _hasEntered = true;
            _hasExited = false;
            _text.color = _colorBlock.highlightedColor;
        }

        internal override void OnPointerExit(PointerEventData ped)
        {
            _hasEntered = false;
            _hasExited = true;
            _text.color = _colorBlock.normalColor;
        }

        internal override void OnMove(AxisEventData aed)
        {
        }


        internal override void OnPointerUp(PointerEventData ped)
        {
            // Restores the highlight on release only while the pointer is still over the entity.
            if(!_hasExited)
            {
                _text.color = _colorBlock.highlightedColor;
            }
        }

        internal override void OnPointerDown(PointerEventData ped)
        {
            _text.color = _colorBlock.pressedColor;
        }

        internal override void OnPointerClick(PointerEventData ped)
        {
        }
        #endregion
    }
}
