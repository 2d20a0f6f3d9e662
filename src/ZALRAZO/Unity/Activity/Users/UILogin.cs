/*
 * Login dialog placed in front of a settings window. Show clears the fields, then either opens the
 * target at once when session keeping is on and a user is current, or shows this dialog and
 * remembers the target. OK, from the button or Enter, checks the credentials, makes the user
 * active, opens the target and hides the dialog. On failure it flashes the error text instead.
 */
using UnityEngine;
using ZALRAZO.Unity.UI;
using UnityEngine.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;

namespace ZALRAZO.Unity.Activity.Users
{
    public class UILogin : MonoBehaviour
    {
        [SerializeField]
        [Required]
        private InputField _password;
        [SerializeField]
        [Required]
        private InputField _login;
        [SerializeField]
        [Required]
        private Text _wrongInfoText;
        [SerializeField]
        [Required]
        private ZALRAZO.Unity.XR.UI.UISliderButton _keepSessionActive;

        private UIWindow _uiToShow;

        UIWindow _uiWindow;

        /// <summary>
        /// Static, so the keep-session choice is shared by every instance and lasts while the
        /// application runs.
        /// </summary>
        private static bool _keepSessionActiveToken = false;

        /// <summary>
        /// Used when no settings window should follow the login, so the keep-session option is
        /// hidden.
        /// </summary>
        public void ShowNoActivity()
        {
            _uiToShow = null;
            _keepSessionActive.gameObject.SetActive(false);
            Show(null);
        }

        public void Show(UIWindow settingsUI)
        {
            
            _wrongInfoText.color = _wrongInfoText.color.Alpha(0);

            // In the editor the fields are prefilled with fixed values; builds start with them
            // empty.
            if (Application.isEditor)
            {
                _password.text = "root";
                _login.text = "zalrazo";
            }
            else
            {
                _password.text = string.Empty;
                _login.text = string.Empty;
            }

            if(settingsUI)
            {
                _keepSessionActive.gameObject.SetActive(true);
                // Skips the dialog only when the stored choice is on and a user is already active.
                if(_keepSessionActiveToken && ActivityUsersManager.currentUser != null)
                {
                    settingsUI.Show(true);
                }
                else
                {
                    _keepSessionActive.SetValue(_keepSessionActiveToken);
                    _uiToShow = settingsUI;
                    if(_uiWindow == null)
                    {
                        _uiWindow = GetComponent<UIWindow>();
                    }
                    _uiWindow.Show();
                }
            }
            else
            {
                if (_uiWindow == null)
                {
                    _uiWindow = GetComponent<UIWindow>();
                }

                _uiWindow.Show();
            }

            // Focus goes to the login field even when the dialog was skipped above.
            _login.Select();
            _login.ActivateInputField();
        }

        private void Update()
        {
            // Enter on the main keyboard or the keypad confirms, but only while the dialog is
            // visible.
            if(_uiWindow != null)
            {
                if(_uiWindow.visible)
                {
                    if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                    {
                        OK();
                    }
                }
            }
        }

        public void OK()
        {
            ActivityUser user = CheckInformation();
            if (user != null) //The user is validated
            {
                // The choice is stored only once the user is validated.
                _keepSessionActiveToken = _keepSessionActive.value;
                ActivityUsersManager.instance.SetActiveUser(user);
                if (_uiToShow != null)
                {
                    _uiToShow.Show();
                }

                GetComponent<UIWindow>().Hide();
            }
            else //The user is not validated
            {
                FadeInfoText();
            }
        }

        // returns the user in case the username has been validated, otherwise it returns null
        public ActivityUser CheckInformation()
        {
            // Users are found by trimmed login; the trimmed password is accepted unless
            // CompareStringToHash throws UnauthorizedAccessException, which rejects the user.
            // Other exceptions are not caught.
            ActivityUser user = ActivityUsersManager.instance.ContainsUser(_login.text.Trim());

            if (user != null)
            {
                try
                {
                    ActivityUsersManager.CompareStringToHash(_password.text.Trim(), user.psswd);
                }
                catch (System.UnauthorizedAccessException)
                {
                    user = null;
                }
            }

            return user;
        }

        protected Sequence FadeInfoText()
        {
            Sequence sequence = DOTween.Sequence();
            // The error text fades in over 1 s and out over 2 s.
            sequence.Append(_wrongInfoText.DOFade(1f, 1f));
            sequence.Append(_wrongInfoText.DOFade(0f, 2f));

            return sequence;
        }
    }
}
