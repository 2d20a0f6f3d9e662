/*
 * Shows a live clock in the tablet. ShowApplication and HideApplication toggle _displayed, and
 * Update rewrites hourText on every frame while it is set, so the clock does work only while
 * visible.
 */
using ZALRAZO.Unity.XR.Tablet;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletTimeApplication : UIApplication
    {
        public Text hourText;

        bool _displayed;

        #region Init
        /// <summary>
        /// Only the first call resets the flag and runs PostInit; the result is always true.
        /// </summary>
        public override bool Init(UITablet uiTablet)
        {
            bool result = true;
            if (!data.initDone)
            {
                _displayed = false;

                PostInit(uiTablet);
            }
            return result;
        }
        #endregion
        #region Application
        public override void HideApplication()
        {
            _displayed = false;
            base.HideApplication();
        }

        public override bool ShowApplication()
        {
            base.ShowApplication();

            _displayed = true;

            return true;
        }
        #endregion

        private void Update()
        {
            if (_displayed)
            {
                // Gives 24-hour hours, minutes and seconds with the fr-FR culture, for example
                // 14:05:09.
                hourText.text = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.CreateSpecificCulture("fr-FR"));
            }
        }
    }
}
#pragma warning restore 649
