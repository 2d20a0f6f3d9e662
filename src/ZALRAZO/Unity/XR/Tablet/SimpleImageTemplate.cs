using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Validator;

    /// <summary>
    /// Template that shows one image, with an optional zoom slider; the zoom level of a document
    /// can be kept for the next time it is opened.
    /// </summary>
    public class SimpleImageTemplate : DocTemplate
    {
        [SerializeField, Optional]
        private TabletDocumentsApplication _targetApplication;

        [Required]
        public Image image;
        [Optional]
        public Slider zoomSlider;

        private readonly Dictionary<object, float> _savedZoomLevels = new Dictionary<object, float>();
        private object _document;
        private bool _saveZoomLevel;

        public float zoom { get; private set; } = 1f;

        public override IDocumentContainerApplication targetApplication
        {
            get
            {
                if (_targetApplication == null)
                    _targetApplication = GetComponentInParent<TabletDocumentsApplication>(true);
                return _targetApplication;
            }
        }

        /// <summary>
        /// Arguments: the sprite, whether zoom is offered, whether the zoom level is kept per
        /// document, the document.
        /// </summary>
        public override bool Refresh(params object[] arguments)
        {
            if (arguments == null || arguments.Length < 3 || !(arguments[1] is bool) || !(arguments[2] is bool))
                return false;

            image.sprite = arguments[0] as Sprite;
            image.preserveAspect = true;

            bool useZoom = (bool)arguments[1];
            _saveZoomLevel = (bool)arguments[2];
            _document = arguments.Length > 3 ? arguments[3] : null;

            float level = 1f;
            if (useZoom && _saveZoomLevel && _document != null && _savedZoomLevels.ContainsKey(_document))
                level = _savedZoomLevels[_document];

            if (zoomSlider != null)
            {
                zoomSlider.gameObject.SetActive(useZoom);
                zoomSlider.onValueChanged.RemoveListener(SetZoom);
                zoomSlider.value = level;
                zoomSlider.onValueChanged.AddListener(SetZoom);
            }

            SetZoom(level);
            return true;
        }

        /// <summary>
        /// Scales the image; the level is kept for the document when asked to.
        /// </summary>
        public void SetZoom(float level)
        {
            zoom = level;
            image.rectTransform.localScale = new Vector3(level, level, 1f);

            if (_saveZoomLevel && _document != null)
                _savedZoomLevels[_document] = level;
        }
    }
}
