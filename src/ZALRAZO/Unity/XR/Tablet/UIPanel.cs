using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Base of the panels inside a tablet application, initialised once with the application that
    /// holds them.
    /// </summary>
    public abstract class UIPanel : MonoBehaviour, IPanel
    {
        [SerializeField]
        protected PanelData _data = new PanelData();

        protected IApplication parentApplication { get; private set; }

        public PanelData data
        {
            get { return _data; }
        }

        public virtual void Init(IApplication parentApplication)
        {
            this.parentApplication = parentApplication;
            _data.initDone = true;
        }

        /// <summary>
        /// Hides the panel; false when it was already hidden.
        /// </summary>
        public virtual bool Hide(bool useEvent = true)
        {
            bool wasShown = gameObject.activeSelf;
            gameObject.SetActive(false);
            return wasShown;
        }

        /// <summary>
        /// Shows the panel; false when it was already shown.
        /// </summary>
        public virtual bool Show()
        {
            bool wasShown = gameObject.activeSelf;
            gameObject.SetActive(true);
            return !wasShown;
        }
    }
}
