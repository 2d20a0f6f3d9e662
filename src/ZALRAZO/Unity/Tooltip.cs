using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// The text bubble of the pooled "Tooltip" prefab. The label shows the text, and the alpha of
    /// the bubble's canvas group shows the bubble: it is shown while the component is enabled.
    /// Its anchor is the bubble itself until MakeAnchor gives it an anchor of its own; the bubble
    /// then follows that anchor, offset above it.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class Tooltip : MonoBehaviour, ITooltip
    {
        [Validator.Optional]
        public Text label;

        /// <summary>
        /// Where the bubble stands from an anchor of its own, in world space.
        /// </summary>
        public Vector3 offset = new Vector3(0f, 0.15f, 0f);

        /// <summary>
        /// The time of a delayed show or hide, in seconds.
        /// </summary>
        public float fadeTime = 0.3f;

        private CanvasGroup _group;
        private Transform _anchor;
        private string _text = string.Empty;

        public Transform anchor
        {
            get { return _anchor != null ? _anchor : transform; }
        }

        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (label != null)
                {
                    label.text = value;
                }
            }
        }

        void Awake()
        {
            _group = GetComponent<CanvasGroup>();
            // A bubble starts hidden.
            Hide();
        }

        public void Show(bool delayed = false)
        {
            enabled = true;
            Fade(1f, delayed);
        }

        public void Hide(bool delayed = false)
        {
            enabled = false;
            Fade(0f, delayed);
        }

        private void Fade(float alpha, bool delayed)
        {
            _group.DOKill();
            if (delayed)
            {
                _group.DOFade(alpha, fadeTime);
            }
            else
            {
                _group.alpha = alpha;
            }
        }

        public void MakeAnchor()
        {
            if (_anchor == null)
            {
                _anchor = new GameObject("TooltipAnchor").transform;
                _anchor.SetParent(transform.parent, false);
                _anchor.position = transform.position;
            }
        }

        void LateUpdate()
        {
            if (_anchor != null)
            {
                transform.position = _anchor.position + offset;
            }
        }
    }
}
