/*
 * Wraps a UI Slider with a hover preview marker and gated value-change events. While the pointer
 * is over the slider, the marker follows it along the track and OnPreview receives its position as
 * a fraction from 0 to 1. Slider changes reach OnValueChanged only while the pointer is down, and
 * the value setter is ignored during that time. The overridden enter, exit, down and up handlers
 * do not call the base versions, so child entities receive only move and click events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIAdvancedSlider : UIAdvancedBehaviour
    {
        public delegate void UIAdvancedSliderPreviewEvent(Text text, float percentage);

        public EmptyEvent OnValueChanged;

        [SerializeField] private Slider _slider = null;
        [SerializeField] private Transform _previewObject = null;
        [SerializeField] private Text _previewText = null;
        [SerializeField] private Camera _eventUICamera = null;
        [SerializeField] private RectTransform _handle = null;

        public UIAdvancedSliderPreviewEvent OnPreview; // Percentage

        private bool _isSelected = false;
        private int _valueChangedFrame = 0;
        /// <summary>
        /// Camera distance of the last pointer hit, reused as the depth for mouse positions in
        /// Update.
        /// </summary>
        private float _lastHitDistance;


        public bool isSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public float value
        {
            get { return _slider.value;}
            set
            {
                if (!_isSelected)
                {
                    _slider.value = value;
                }
            }
        }

        private void Start()
        {
            _slider.onValueChanged.AddListener((value) => OnSliderValueChanged());
            _previewObject.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (_previewObject.gameObject.activeInHierarchy && _eventUICamera != null)
            {
                var position = Input.mousePosition;
                position.z = _lastHitDistance;
                UpdatePreviewObject(position);
            }
        }

        /// <summary>
        /// Over the handle, the marker snaps to it and reports the slider's own normalized value.
        /// Elsewhere it is placed under the pointer, and its anchored x is divided by the slider's
        /// width; for example, x 75 on a slider 300 wide gives 0.25, which is then clamped to 0..1.
        /// </summary>
        private void UpdatePreviewObject(Vector3 screenPosition)
        {
            float percentage = 0;

            if (RectTransformUtility.RectangleContainsScreenPoint(_handle, Input.mousePosition, _eventUICamera))
            {
                _previewObject.position = _handle.position;
                // Only the local x is kept, so the marker stays on the track line.
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);
                percentage = _slider.normalizedValue;
            }
            else
            {
                // ScreenToWorldPoint treats z as the distance from the camera, which is why the
                // hit distance is stored in z.
                _previewObject.position = _eventUICamera.ScreenToWorldPoint(screenPosition);
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);

                percentage = (_previewObject as RectTransform).anchoredPosition.x / (_slider.transform as RectTransform).sizeDelta.x;

                if (percentage < 0)
                {
                    percentage = 0;
                }
                if (percentage > 1)
                {
                    percentage = 1;
                }
            }
            

            OnPreview?.Invoke(_previewText, percentage);
        }

        #region Pointer Events
        public override void OnPointerEnter(PointerEventData ped)
        {
            _previewObject.gameObject.SetActive(true);

            if (_eventUICamera != null)
            {
                Vector3 position = ped.pointerCurrentRaycast.screenPosition;
                position.z = ped.pointerCurrentRaycast.distance;
                _lastHitDistance = position.z;

                UpdatePreviewObject(position);
            }

            if (OnEnter != null)
                OnEnter();
        }

        public override void OnPointerExit(PointerEventData ped)
        {
            _previewObject.gameObject.SetActive(false);
            if (OnExit != null)
                OnExit();
        }

        public override void OnPointerDown(PointerEventData ped)
        {
            isSelected = true;

            // If the slider changed earlier in this frame while not selected, the change was
            // recorded but not forwarded; replaying it now that isSelected is true forwards it.
            if (_valueChangedFrame == Time.frameCount)
            {
                OnSliderValueChanged();
            }

            if (OnDown != null)
                OnDown();
        }

        public override void OnPointerUp(PointerEventData ped)
        {
            isSelected = false;
            // Clears the recorded frame so that a later press cannot match a stale change.
            _valueChangedFrame = 0;
            if (OnUp != null)
                OnUp();
        }

        /// <summary>
        /// Changes made while not selected, such as through the value setter, only record the
        /// frame. Clearing the frame when forwarding stops OnPointerDown from sending the same
        /// change twice.
        /// </summary>
        private void OnSliderValueChanged()
        {
            _valueChangedFrame = Time.frameCount;
            if (OnValueChanged != null && _isSelected)
            {
                _valueChangedFrame = 0;
                OnValueChanged();
            }  
        }
        #endregion
    }
}
