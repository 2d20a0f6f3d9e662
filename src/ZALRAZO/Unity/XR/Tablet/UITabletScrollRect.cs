/*
 * Shows a vertical and a horizontal indicator sprite at the pointer while a tablet pointer drags a
 * ScrollRect. OnBeginDrag picks the left or right pointer whose press lies inside this ScrollRect.
 * StartDrag records the press point and a distance threshold, Update moves or hides each indicator
 * every frame, and pointer up or the end of the drag hides them. Pointer data is read through
 * uiTablet, which UITablet.Start assigns, so it must be set before any drag begins.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UITabletScrollRect : MonoBehaviour,
            IBeginDragHandler,
            IPointerUpHandler,
            IEndDragHandler
    {
        [Validator.Required, SerializeField]
        public ScrollRect _scrollRect;
        [Validator.Required, SerializeField]
        public Sprite _verticalSprite;
        [Validator.Required, SerializeField]
        public Sprite _horizontalSprite;

        public UITablet uiTablet { get; set; }
        private RectTransform _verticalScrollImageRect;
        private RectTransform _horizontalScrollImageRect;
        private bool _dragInProgress = false;
        private Vector2 _initialPos = Vector2.zero;

        /// <summary>
        /// -1 means no tablet pointer owns the drag; any other value is a key into
        /// uiTablet.worldEventDatas.
        /// </summary>
        private int _currentInputId = -1;
        /// <summary>
        /// Per-axis distance from the press point below which an indicator stays hidden; replaced
        /// on each StartDrag.
        /// </summary>
        private float _dragTriggerDelta = 1.0f;

        private void Start()
        {
            // Both indicators are created once for the lifetime of this component and start
            // hidden.
            _verticalScrollImageRect = CreateImage("verticalScrollImage", _verticalSprite);
            _horizontalScrollImageRect = CreateImage("horizontalScrollImage", _horizontalSprite);

            _verticalScrollImageRect.gameObject.SetActive(false);
            _horizontalScrollImageRect.gameObject.SetActive(false);
        }
        private RectTransform CreateImage(string name, Sprite sprite)
        {
            RectTransform imageInstance = new GameObject(
                name, typeof(Image), typeof(LayoutElement)
                ).transform as RectTransform;
            // Created as a sibling rather than a child, so the indicator is not part of this
            // object's own hierarchy.
            imageInstance.SetParent(transform.parent);

            // Transform setup
            imageInstance.localPosition = Vector3.zero;
            imageInstance.localScale = Vector3.one;
            imageInstance.localRotation = Quaternion.identity;
            // Keeps any layout group on the parent from placing or sizing the indicator.
            imageInstance.GetComponent<LayoutElement>().ignoreLayout = true;
            // A left-middle pivot puts the sprite's left edge at the pointer point.
            imageInstance.pivot = new Vector2(0.0f, 0.5f);

            // The image is also made a non-raycast target so that it never blocks the pointer over
            // the scroll view.
            Image image = imageInstance.GetComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;

            // Raycast target removal
            image.raycastTarget = false;

            return imageInstance;
        }
        private void Update()
        {
            // Runs only between StartDrag and StopDrag, and only while a pointer has been chosen.
            if(_currentInputId != -1 && _dragInProgress)
            {
                RaycastResult raycastResult = uiTablet.worldEventDatas[_currentInputId].pointerCurrentRaycast;
                Vector2 pos;
                 RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    transform as RectTransform,
                    uiTablet.worldEventDatas[_currentInputId].position,
                    uiTablet.worldEventDatas[_currentInputId].pressEventCamera,
                    out pos
                );
                // Offset of the current point from the press point, both expressed in this
                // object's local rect space.
                Vector2 difference = _initialPos - pos;

                // Example: a press at (0,0) and a first drag point at (0,10) give a threshold of
                // 5. A later point at (0,3) hides the vertical indicator, and one at (0,20) shows
                // it at (0,20).
                if (_scrollRect.vertical)
                {
                    if (Mathf.Abs(difference.y) < _dragTriggerDelta)
                    {
                        _verticalScrollImageRect.gameObject.SetActive(false);
                    }
                    else
                    {
                        _verticalScrollImageRect.gameObject.SetActive(true);
                        _verticalScrollImageRect.anchoredPosition = pos;
                    }
                }

                // The axes are tested independently, so both indicators can be visible on a
                // two-way ScrollRect.
                if (_scrollRect.horizontal)
                {
                    if (Mathf.Abs(difference.x) < _dragTriggerDelta)
                    {
                        _horizontalScrollImageRect.gameObject.SetActive(false);
                    }
                    else
                    {
                        _horizontalScrollImageRect.gameObject.SetActive(true);
                        _horizontalScrollImageRect.anchoredPosition = pos;
                    }
                }
            }
        }
        private void StartDrag()
        {
            _dragInProgress = true;

            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
               transform as RectTransform,
               uiTablet.worldEventDatas[_currentInputId].position,
               uiTablet.worldEventDatas[_currentInputId].pressEventCamera,
               out pos
           );
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
               transform as RectTransform,
               uiTablet.worldEventDatas[_currentInputId].pressPosition,
               uiTablet.worldEventDatas[_currentInputId].pressEventCamera,
               out _initialPos
           );

            // The threshold is half the distance the pointer moved before the drag was recognised.
            // If that distance is zero the threshold is zero, and an enabled axis always shows its
            // indicator because no absolute value is below zero.
            _dragTriggerDelta = Vector2.Distance(_initialPos, pos) / 2.0f;

            // Indicators appear at once for enabled axes; Update may hide them on the next frame.
            _verticalScrollImageRect.gameObject.SetActive(_scrollRect.vertical);
            _horizontalScrollImageRect.gameObject.SetActive(_scrollRect.horizontal);
        }
        private void StopDrag()
        {
            _dragInProgress = false;

            _verticalScrollImageRect.gameObject.SetActive(false);
            _horizontalScrollImageRect.gameObject.SetActive(false);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The left pointer is checked first, and the right one only when the left has no
            // pressed object at all. A left press elsewhere therefore keeps a right-hand drag from
            // being tracked here.
            _currentInputId = -1;
            if (uiTablet.worldEventDatas[uiTablet.leftInputId].pointerPress != null)
            {
                if (uiTablet.worldEventDatas[uiTablet.leftInputId].pointerPress.GetComponentInParent<ScrollRect>() == _scrollRect)
                    _currentInputId = uiTablet.leftInputId;
            }
            else if (uiTablet.worldEventDatas[uiTablet.rightInputId].pointerPress != null)
            {
                if (uiTablet.worldEventDatas[uiTablet.rightInputId].pointerPress.GetComponentInParent<ScrollRect>() == _scrollRect)
                    _currentInputId = uiTablet.rightInputId;
            }

            // A drag not owned by a tablet pointer pressing inside this ScrollRect only hides the
            // indicators.
            if (_currentInputId == -1)
                StopDrag();
            else
                StartDrag();
        }

        /// <summary>
        /// Either pointer up or end of drag stops the display; _currentInputId is kept but ignored
        /// while no drag is in progress.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            StopDrag();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            StopDrag();
        }
    }
}
