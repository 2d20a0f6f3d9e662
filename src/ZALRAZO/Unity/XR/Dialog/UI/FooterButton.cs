/*
 * Relays pointer enter, exit and click events on a footer button to the Panel found among its
 * parents, passing the button itself; events are dropped when no panel is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// A small button of a dialog panel's footer: pointer enter, exit and click go to the
    /// <see cref="Panel"/> it belongs to.
    /// </summary>
    public class FooterButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public enum Type
        {
            Validate,
            Cancel,
            Previous,
            Repeat,
            Right,
        }

        public Type type;

        private Panel _panel;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        private Panel panel
        {
            get
            {
                // The panel is looked up on first use and cached; a null result is tried again on
                // the next event, so a button placed under a panel later still finds it.
                if (_panel == null)
                    _panel = GetComponentInParent<Panel>();
                return _panel;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (panel != null)
                panel.ButtonEnter(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (panel != null)
                panel.ButtonExit(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (panel != null)
                panel.ButtonClick(this);
        }
    }
}
