/*
 * Drives the tablet's top bar. Init writes the date and subscribes to the tablet's show and hide
 * events. After that, opening an application shows its name and the home button, and closing it
 * brings back the date and hides both buttons. The back and home buttons forward to the tablet's
 * current application.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Globalization;

using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UITopTitleBar : MonoBehaviour
    {

        [Validator.Required]
        public GameObject backButton;
        [Validator.Required, SerializeField]
        private GameObject _homeButton;
        [Validator.Required]
        public Text titleText;
        [Validator.Required]
        public Text dateText;
        

        private UITablet _uITablet;

        internal void Init(UITablet uITablet)
        {
            titleText.text = string.Empty;
            // The date is written once in Init with French formatting, abbreviated day name then
            // day/month, and is not refreshed afterwards.
            dateText.text = DateTime.Now.ToString("ddd dd/MM", CultureInfo.CreateSpecificCulture("fr-FR"));

            _homeButton.SetActive(true);
            backButton.SetActive(false);

            _uITablet = uITablet;
            _uITablet.OnShowApplication += OnShowApplication;
            _uITablet.OnHideApplication += OnHideApplication;
        }
        /// <summary>
        /// Does nothing when no application is open.
        /// </summary>
        public void OnClickBackButton()
        {
            if(_uITablet.currentApplication != null)
                _uITablet.currentApplication.RequestBack();
        }
        public void OnClickHomeButton()
        {
            if (_uITablet.currentApplication != null)
                _uITablet.currentApplication.HideApplication();
        }

        private void OnShowApplication(IApplication application)
        {
            SwitchBackToHome();
            titleText.text = application.data.name;
            dateText.gameObject.SetActive(false);
        }
        private void OnHideApplication(IApplication application)
        {
            HideAllButtons();
            titleText.text = string.Empty;
            dateText.gameObject.SetActive(true);
        }

        /// <summary>
        /// Called from outside to swap the home button for the back button; showing an application
        /// resets the bar to the home button.
        /// </summary>
        public void SwitchHomeToBack()
        {
            _homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        public void SwitchBackToHome()
        {
            _homeButton.SetActive(true);
            backButton.SetActive(false);
        }
        public void HideAllButtons()
        {
            _homeButton.SetActive(false);
            backButton.SetActive(false);
        }
    }
}
