using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// Base of the tablet applications. An application is registered by its home menu button
    /// (UIHomeMenuButton.Init calls Init), starts hidden, and while shown is the tablet's current
    /// application: Show and Hide raise UITablet.OnShowApplication / OnHideApplication, which set
    /// the current application and the title bar.
    /// </summary>
    public abstract class UIApplication : MonoBehaviour, IApplication
    {
        [SerializeField]
        protected UIApplicationData _data = new UIApplicationData();

        public UIApplicationData data { get { return _data; } }

        /// <summary>
        /// The tablet this application was initialised for; null before Init.
        /// </summary>
        public UITablet tablet { get; private set; }

        /// <summary>
        /// Returns false when the application cannot be used (its home button is then hidden).
        /// Subclasses do their setup once, while data.initDone is false, and end it with PostInit.
        /// </summary>
        public virtual bool Init(UITablet uiTablet)
        {
            if (!_data.initDone)
                PostInit(uiTablet);
            return true;
        }

        /// <summary>
        /// Ends Init: keeps the tablet, marks the data as initialised and hides the application,
        /// since the tablet starts on its home screen. An application without a name takes its
        /// object's name.
        /// </summary>
        protected void PostInit(UITablet uiTablet)
        {
            tablet = uiTablet;
            if (string.IsNullOrEmpty(_data.name))
                _data.name = gameObject.name;
            _data.initDone = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the application over the home screen and makes it the current one. Returns false
        /// when it has not been initialised.
        /// </summary>
        public virtual bool ShowApplication()
        {
            if (!_data.initDone)
                return false;

            gameObject.SetActive(true);

            if (tablet != null && tablet.OnShowApplication != null)
                tablet.OnShowApplication(this);

            return true;
        }

        /// <summary>
        /// Hides the application; the hide event is raised only when it was shown.
        /// </summary>
        public virtual void HideApplication()
        {
            bool wasShown = gameObject.activeSelf;

            gameObject.SetActive(false);

            if (wasShown && tablet != null && tablet.OnHideApplication != null)
                tablet.OnHideApplication(this);
        }

        /// <summary>
        /// The title bar's back button: by default it goes back to the home screen.
        /// </summary>
        public virtual void RequestBack()
        {
            HideApplication();
        }
    }
}
