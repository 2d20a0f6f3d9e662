using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Base of the tablet's popups (held by UITopUIs): initialised once through
    /// <see cref="Init"/> (which ends with <see cref="PostInit"/>), shown with an optional event
    /// called when it is hidden again.
    /// </summary>
    public abstract class UIPopup : MonoBehaviour, IPopup
    {
        [SerializeField]
        protected UIPopupData _data = new UIPopupData();

        private EmptyEvent _hideEvent;

        public UIPopupData data
        {
            get { return _data; }
        }

        public abstract void Init();

        /// <summary>
        /// Marks the initialisation as done.
        /// </summary>
        protected void PostInit()
        {
            _data.initDone = true;
        }

        /// <summary>
        /// Shows the popup; <paramref name="hideEvent"/> is called when it is hidden with
        /// callEvent. False when it was already shown.
        /// </summary>
        public virtual bool Show(EmptyEvent hideEvent = null)
        {
            _hideEvent = hideEvent;
            bool wasShown = gameObject.activeSelf;
            gameObject.SetActive(true);
            return !wasShown;
        }

        /// <summary>
        /// Hides the popup and, with <paramref name="callEvent"/>, calls (once) the event given to
        /// Show.
        /// </summary>
        public virtual void Hide(bool callEvent = true)
        {
            gameObject.SetActive(false);
            EmptyEvent hideEvent = _hideEvent;
            _hideEvent = null;
            if (callEvent && hideEvent != null)
                hideEvent();
        }
    }
}
