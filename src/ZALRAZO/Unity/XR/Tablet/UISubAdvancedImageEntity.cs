/*
 * Changes an Image's sprite or color to follow the pointer state forwarded by a parent
 * UIAdvancedBehaviour. _transition picks the effect: ColorTint applies the ColorBlock colors
 * directly, SpriteSwap uses the SpriteState sprites and a default sprite, and None or Animation
 * change nothing. SetSprites and SetColorBlock can replace the sprites and colors at runtime.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    [RequireComponent(typeof(Image))]
    public class UISubAdvancedImageEntity : UISubAdvancedEntityBase
    {
        [SerializeField] private SpriteState _spriteState = new SpriteState();
        private Sprite _defaultSprite = null;
        private Image _image = null;

        [SerializeField]
        Selectable.Transition _transition = Selectable.Transition.SpriteSwap;
        [SerializeField]
        ColorBlock _colorBlock = ColorBlock.defaultColorBlock;

        /// <summary>
        /// Remembers the image's starting sprite as the one restored on exit, unless SetSprites
        /// later replaces it.
        /// </summary>
        internal override void Init()
        {
            base.Init();

            _image = _graphics as Image;
            _defaultSprite = _image.sprite;
        }

        /// <summary>
        /// A null pressed sprite falls back to the normal sprite, so pressing then looks the same
        /// as idle.
        /// </summary>
        public void SetSprites(Sprite normal, Sprite highlight, Sprite pressed = null)
        {
            _spriteState.highlightedSprite = highlight;

            if(pressed == null)
            {
                _spriteState.pressedSprite = normal;
            }
            else
            {
                _spriteState.pressedSprite = pressed;
            }

            _defaultSprite = normal;
        }

        public void SetColorBlock(ColorBlock colorBlock)
        {
            _colorBlock = colorBlock;
        }

        #region Pointer Events
        internal override void OnPointerEnter(PointerEventData ped)
        {
            _hasEntered = true;
            _hasExited = false;
            // Entering sets the hover flags that OnPointerUp reads before the highlight is
            // applied.
            switch (_transition)
            {
                case Selectable.Transition.None:
                    break;
                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.highlightedColor;
                    break;

                case Selectable.Transition.SpriteSwap:
                    _image.sprite = _spriteState.highlightedSprite;
                    break;

                case Selectable.Transition.Animation:
                    break;
            }
        }

        internal override void OnPointerExit(PointerEventData ped)
        {
            _hasEntered = false;
            _hasExited = true;
            switch (_transition)
            {
                case Selectable.Transition.None:
                    break;

                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.normalColor;
                    break;

                case Selectable.Transition.SpriteSwap:
                    _image.sprite = _defaultSprite;
                    break;

                case Selectable.Transition.Animation:
                    break;
            }
        }

        internal override void OnMove(AxisEventData aed)
        {            
        }


        /// <summary>
        /// Releasing while still hovering re-runs the enter transition; after an exit, the exit
        /// state already applied is left as it is.
        /// </summary>
        internal override void OnPointerUp(PointerEventData ped)
        {
            if(!_hasExited)
            {
                OnPointerEnter(ped);
            }
        }

        /// <summary>
        /// Pressing does not touch the hover flags, so a release can still tell whether the pointer
        /// left.
        /// </summary>
        internal override void OnPointerDown(PointerEventData ped)
        {            
            switch (_transition)
            {
                case Selectable.Transition.None:
                    break;

                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.pressedColor;
                    break;

                case Selectable.Transition.SpriteSwap:
                    // The pressed sprite falls back to the highlighted one when it is unset, for
                    // example when SpriteState was never filled.
                    if(_spriteState.pressedSprite != null)
                    {
                        _image.sprite = _spriteState.pressedSprite;
                    }
                    else
                    {
                        _image.sprite = _spriteState.highlightedSprite;
                    }
                    break;

                case Selectable.Transition.Animation:
                    break;
            }            
        }

        internal override void OnPointerClick(PointerEventData ped)
        {
        }
        #endregion
    }
}
