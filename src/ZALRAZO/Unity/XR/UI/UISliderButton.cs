/*
 * Implements a two-state switch made of a background Image and its first child, a circle that
 * slides to one side. A true value moves the circle a quarter of the width right of center and
 * paints onColor; false moves it a quarter left and paints offColor. The change is either tweened
 * with DOTween or applied at once. Init runs lazily from Start or from the first call that needs
 * it. Disabling finishes any running tween and paints disabledColor, while a pointer press flips
 * the value and hover tints the circle, both only while interactable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    /**
     * @brief Slider With to states, using two colors
     */
    public class UISliderButton : MonoBehaviour,
        ISequence,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler
    {
        /// <summary>
        /// Used as the duration, in seconds, of the circle's move; the color tween uses 0.7
        /// seconds.
        /// </summary>
        private const float __ANIMATION_SPEED = 1f;
        public Color onColor = Color.green;
        public Color offColor = Color.grey;
        public Color highlightColor = new Color(0.25f, 0.25f, 0.25f, 1f);
        public Color disabledColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        public BoolEvent OnValueChanged;

        [SerializeField] private bool _value = false;

        /// <summary>
        /// The circle's color as captured in Init, restored when the pointer leaves.
        /// </summary>
        private Color _circleNormalColor;

        private RectTransform _rectTransform;
        private Image _image;

        private RectTransform _circle;
        private Image _circleImage;

        private Sequence _currentSequence = null;

        private bool _initDone = false;

        private bool _interactable = true;

        #region Public Methods
        public bool value
        {
            get { return _value; }
        }

        /// <summary>
        /// OnValueChanged runs before the field is updated and only for a real change, so a
        /// listener reading value still sees the old state. The animation runs even when the value
        /// is unchanged.
        /// </summary>
        public void SetValue(bool value, bool useDOTween = true, bool withCallbacks = true)
        {
            if (this._value != value && withCallbacks && OnValueChanged != null)
            {
                OnValueChanged(value);
            }
            this._value = value;
            Animate(useDOTween);
        }

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                _interactable = value;
                SetInteractable(value);
            }
        }
        #endregion

        #region Unity Callback
        void Start()
        {
            if (!_initDone)
            {
                Init();
            }
        }
        #endregion

        #region Behaviour
        void Init()
        {
            _rectTransform = transform as RectTransform;
            _image = GetComponent<Image>();

            // The circle must be the first child and must have an Image.
            _circle = transform.GetChild(0) as RectTransform;
            _circleImage = _circle.GetComponent<Image>();
            _circleNormalColor = _circleImage.color;

            _initDone = true;
            Animate(false);
        }

        void Animate(bool useDoTween = true)
        {
            if (!_initDone)
            {
                Init();
            }

            // Killing without completing lets the new tween start from wherever the previous one
            // stopped.
            Kill();

            // Positions derive from the switch's own width: with sizeDelta.x 200, the circle goes
            // to x 50 for true and -50 for false.
            Vector2 size = _rectTransform.sizeDelta;

            if (useDoTween)
            {
                var sequence = DOTween.Sequence();

                if (value)
                {
                    sequence.Append(_circle.DOAnchorPos(new Vector2(size.x / 4f, 0), __ANIMATION_SPEED).SetEase(Ease.OutExpo));

                    // While not interactable, only the circle moves, so the disabled color is
                    // kept.
                    if (_interactable)
                    {
                        sequence.Join(_image.DOColor(onColor, .7f).SetEase(Ease.OutExpo));
                    }
                }
                else
                {
                    sequence.Append(_circle.DOAnchorPos(new Vector2(-size.x / 4f, 0), __ANIMATION_SPEED).SetEase(Ease.OutExpo));

                    if (_interactable)
                    {
                        sequence.Join(_image.DOColor(offColor, .7f).SetEase(Ease.OutExpo));                        
                    }
                }

                // Clears the reference once the tween finishes, so Kill and Complete have nothing
                // left to act on.
                sequence.OnComplete(() =>
                {
                    _currentSequence = null;
                });
                _currentSequence = sequence;
            }
            else
            {
                if (value)
                {
                    _circle.anchoredPosition = new Vector2(size.x / 4f, 0);
                    if (_interactable)
                    {
                        _image.color = onColor;
                    }
                }
                else
                {
                    _circle.anchoredPosition = new Vector2(-size.x / 4f, 0);
                    if (_interactable)
                    {
                        _image.color = offColor;
                    }
                }
            }
        }

        private void SetInteractable(bool value)
        {
            if (!_initDone)
            {
                Init();
            }

            // Completing first jumps any running tween to its end, so its color change cannot
            // overwrite disabledColor afterwards.
            if (!value)
            {
                Complete();
                _image.color = disabledColor;
            }
            else
            {
                // Re-enabling animates back to the on or off color for the current value.
                Animate();
            }            
        }
        #endregion

        #region DOTween
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }

        /// <summary>
        /// Running callbacks also fires OnComplete, which clears the reference as well.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Each press flips the value, with animation and callbacks.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (interactable)
            {
                SetValue(!this.value);
            }
        }

        // Hightlight Entering
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (interactable)
            {
                _circleImage.color = highlightColor;
            }
        }

        // Remove Hightlight of Exiting
        public void OnPointerExit(PointerEventData eventData)
        {
            if (interactable)
            {
                _circleImage.color = _circleNormalColor;
            }
        }
        #endregion
    }
}
