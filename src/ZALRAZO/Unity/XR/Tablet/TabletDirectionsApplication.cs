/*
 * Tablet app that shows the directions for the current activity. When settingsDirections is a path
 * to an existing file, it is loaded as a video; otherwise the string itself is shown as text, or a
 * fallback message when empty. Content is rebuilt only when the activity's settings object differs
 * from the one last shown, and every call to ShowApplication adds one to the manager's
 * directionsAccess counter. When opened from the top panel over another app, it remembers that app
 * and its back-button state, so RequestBack returns there. The title directions button is hidden
 * while the app is shown and restored on hide.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using System.IO;
using ZALRAZO.Unity.Activity;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletDirectionsApplication : UIApplication
    {
        public GameObject textDirectionsGameObject;
        public MoviePlayer movieDirections;
        public GameObject imagesDirections;
        public GameObject titleDirectionsButton;

        public Transform textDirections;
        public ITextMeshProUGUI_Wrapper _textWrapper;

        public ActivityManager activityManager;
        private IActivitySettings _currentSettings;

        private UITablet _uiTablet;
        private bool _hasPreviousAppOpended;
        private bool _isPreviousAppsRequestBack;
        private IApplication _previousApplication;

        #region Core

        /// <summary>
        /// Setup only runs while data.initDone is false. The result is false, with the title button
        /// hidden, when no ActivityManager is assigned; otherwise it is true.
        /// </summary>
        public override bool Init(UITablet uiTablet)
        {
            var result = true;
            if (!data.initDone)
            {
                _uiTablet = uiTablet;
                _textWrapper = textDirections.GetComponent<ITextMeshProUGUI_Wrapper>();
                _textWrapper.text = string.Empty;

                PostInit(uiTablet);
                transform.SetAsLastSibling();

                if (activityManager == null)
                {
                    titleDirectionsButton.SetActive(false);
                    result = false;
                }
                else
                    titleDirectionsButton.SetActive(true);
            }

            return result;
        }

        public override bool ShowApplication()
        {
            var wasActive = base.ShowApplication();
            _hasPreviousAppOpended = false;
            titleDirectionsButton.gameObject.SetActive(false);
            // The settings are compared by reference, so a new settings object reloads the
            // content. Both branches add exactly one access, because UpdateData increments the
            // counter too.
            if (wasActive && _currentSettings != activityManager.currentActivity.currentSettings)
                UpdateData();
            else
                activityManager.directionsAccess++;
            return wasActive;
        }

        /// <summary>
        /// Polls the request every 0.1 s until it is done, then takes the movie texture and logs
        /// the clip length and the elapsed load time; the using block disposes the request
        /// afterwards.
        /// </summary>
        IEnumerator LoadVideoFromFile(string path)
        {
            using (var remoteFile = new WWW(string.Format("file:///{0}", path)))
            {
                var t = DateTime.Now;

                while (!remoteFile.isDone)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                yield return remoteFile;

                this.movieDirections.movie = remoteFile.GetMovieTexture();
                Debug.LogFormat("Loaded video [{0}] => {1}   isDone: {2}",this.movieDirections.movie.audioClip.length, DateTime.Now - t, remoteFile.isDone);
            }
        }

        public override void HideApplication()
        {
            titleDirectionsButton.gameObject.SetActive(true);
            movieDirections.Stop();
            base.HideApplication();
        }

        /// <summary>
        /// When opened over another app, this hides itself and hands the tablet back to that app,
        /// restoring its title and whichever top-bar button, home or back, it had before.
        /// </summary>
        public override void RequestBack()
        {
            if (_hasPreviousAppOpended == false)
            {
                base.RequestBack();
            }
            else
            {
                HideApplication();
                if (_isPreviousAppsRequestBack == false)
                    _uiTablet.uiTopTitleBar.SwitchBackToHome();
                else
                    _uiTablet.uiTopTitleBar.SwitchHomeToBack();
                _uiTablet.currentApplication = _previousApplication;
                _uiTablet.uiTopTitleBar.titleText.text = _previousApplication.data.name;
                _uiTablet.uiTopTitleBar.dateText.gameObject.SetActive(false);
            }
        }

        public void ShowDirectionsFromTopPanel()
        {
            titleDirectionsButton.gameObject.SetActive(false);
            // Order matters: the previous app and its back-button state are captured before
            // ShowApplication runs, and the flag is set afterwards because ShowApplication resets
            // it to false.
            var hasPreviousApplicationOpen = _uiTablet.currentApplication != null;
            if (hasPreviousApplicationOpen)
                _isPreviousAppsRequestBack = _uiTablet.uiTopTitleBar.backButton.gameObject.activeInHierarchy;
            _previousApplication = _uiTablet.currentApplication;
            ShowApplication();
            _hasPreviousAppOpended = hasPreviousApplicationOpen;
            if (_hasPreviousAppOpended)
                _uiTablet.uiTopTitleBar.SwitchHomeToBack();
        }

        #endregion

        private void UpdateData()
        {
            activityManager.directionsAccess++;
            _currentSettings = activityManager.currentActivity.currentSettings;
            // A value naming an existing file is treated as a video path and loaded in a
            // coroutine; any other value is shown as text.
            if (File.Exists(_currentSettings.settingsDirections))
            {
                movieDirections.gameObject.SetActive(true);
                movieDirections.filePath = _currentSettings.settingsDirections;
                StartCoroutine(LoadVideoFromFile(_currentSettings.settingsDirections));

                textDirectionsGameObject.SetActive(false);
                imagesDirections.SetActive(false);
            }
            else
            {
				movieDirections.gameObject.SetActive(false);
                textDirectionsGameObject.SetActive(true);
                // An empty string shows a fixed fallback message instead of blank text.
                _textWrapper.text = _currentSettings.settingsDirections == string.Empty ? "Pas de consignes pour cette activité" : _currentSettings.settingsDirections;
                imagesDirections.SetActive(false);
            }
        }       
    }
}
