using UnityEngine;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// A panel shown and hidden as a whole (its GameObject is switched on and off). While shown it
    /// counts in <see cref="UIBase.visibleCount"/>, and in <see cref="UIBase.modalCount"/> when
    /// shown as modal. <see cref="OnHide"/> carries the result it was closed with (e.g. a file
    /// browser closed by its OK button).
    /// </summary>
    public class UIWindow : UIBase
    {
        public delegate void ShowEvent(MonoBehaviour sender);
        public delegate void HideEvent(MonoBehaviour sender, bool result);

        public event ShowEvent OnShow;
        public event HideEvent OnHide;

        private bool _visible;
        private bool _modal;

        public bool visible
        {
            get { return _visible; }
        }

        /// <summary>
        /// Shows the window; a modal one also counts in <see cref="UIBase.modalCount"/>.
        /// </summary>
        public void Show(bool modal = false)
        {
            if (!_visible)
            {
                _visible = true;
                _modal = modal;
                visibleCount++;
                if (_modal)
                    modalCount++;
            }
            gameObject.SetActive(true);

            ShowEvent handler = OnShow;
            if (handler != null)
                handler(this);
        }

        /// <summary>
        /// Hides the window and raises <see cref="OnHide"/> with <paramref name="result"/>.
        /// </summary>
        public void Hide(bool result = false)
        {
            Release();
            gameObject.SetActive(false);

            HideEvent handler = OnHide;
            if (handler != null)
                handler(this, result);
        }

        private void Release()
        {
            if (_visible)
            {
                _visible = false;
                visibleCount--;
                if (_modal)
                    modalCount--;
                _modal = false;
            }
        }

        protected virtual void OnDestroy()
        {
            Release();
        }
    }
}
