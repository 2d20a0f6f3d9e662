/*
 * Drives the account-creation window. OnClickOK trims every field, validates them, then asks the
 * users manager whether the login is already taken. A free login becomes a new user with a hashed
 * login and password, but only if the user's activity folder does not yet exist. On success the
 * user is saved, made active and the window hides. Each failure instead fades in a French message
 * carrying code 05, 10 or 15.
 */
using System;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using System.IO;
using System.Text.RegularExpressions;

namespace ZALRAZO.Unity.Activity.Users
{
    public class UIActivityUserAccountCreation : MonoBehaviour
    {
        [SerializeField, Validator.Required]
        private InputField _login;
        [SerializeField, Validator.Required]
        private InputField _psswd;
        [SerializeField, Validator.Required]
        private InputField _psswdConfirm;
        [SerializeField, Validator.Required]
        private InputField _firstName;
        [SerializeField, Validator.Required]
        private InputField _lastName;
        [SerializeField, Validator.Required]
        private InputField _email;

        [SerializeField, Validator.Required]
        private Text _wrongInfoText;

        /// <summary>
        /// Check all fiedls
        /// </summary>
        /// <returns></returns>
        private bool ValidateFields()
        {
            bool valid = true;

            if (_login.text == string.Empty)
            {
                valid = false;
            }

            if (valid && _psswd.text == string.Empty)
            {
                valid = false;
            }

            if (valid && _psswd.text != _psswdConfirm.text)
            {
                valid = false;
            }
            if (valid && _firstName.text == string.Empty)
            {
                valid = false;
            }

            if (valid && _lastName.text == string.Empty)
            {
                valid = false;
            }

            if (valid)
            {
                if (_email.text == string.Empty)
                {
                    valid = false;
                }
                else
                {
                    try
                    {
                        valid = IsValidEmailAddress(_email.text) ? true : false;
                    }
                    catch
                    {
                        valid = false;
                    }
                }
            }

            return valid;
        }

        public static bool IsValidEmailAddress(string emailaddress)
        {
            try
            {
                Regex regex = new Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");

                return regex.IsMatch(emailaddress);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Clear all fields
        /// </summary>
        private void ClearFields()
        {
            _login.text = string.Empty;
            _psswd.text = string.Empty;
            _psswdConfirm.text = string.Empty;
            _firstName.text = string.Empty;
            _lastName.text = string.Empty;
            _email.text = string.Empty;
        }

        /// <summary>
        /// Writes trimmed text back into the fields before validation, so whitespace-only entries
        /// count as empty. Passwords lose their leading and trailing spaces as well.
        /// </summary>
        private void TrimInputs() 
        {
            _email.text = _email.text.Trim();
            _firstName.text = _firstName.text.Trim();
            _lastName.text = _lastName.text.Trim();
            _login.text = _login.text.Trim();
            _psswd.text = _psswd.text.Trim();
            _psswdConfirm.text = _psswdConfirm.text.Trim();
        }

        /// <summary>
        /// Show window and focus on first input
        /// </summary>
        public void Show()
        {
            // Resets the form and makes the error text fully transparent before the window
            // appears.
            ClearFields(); 
            _wrongInfoText.color = _wrongInfoText.color.Alpha(0f);
            _login.Select();
            GetComponent<UIWindow>().Show(true);
        }

        /// <summary>
        /// Check if all fields are correct <br></br>
        /// If so, an account will be created, if not a text will blink on the window
        /// </summary>
        public void OnClickOK()
        {
            TrimInputs();

            if (ValidateFields())
            {
                // Passes the plaintext login; the manager hashes it against each stored salt to
                // find a match.
                ActivityUser user = ActivityUsersManager.instance.ContainsUser(_login.text);

                //If no user have this login, create one
                if (user == null)
                {
                    user = new ActivityUser
                    {
                        accountCreation = ActivityUsersManager.ParseDateTime(DateTime.Now),
                        lastConnection = ActivityUsersManager.ParseDateTime(DateTime.Now),
                        email = _email.text,
                        firstName = _firstName.text,
                        lastName = _lastName.text,
                        login = ActivityUsersManager.HashInput(_login.text),
                        psswd = ActivityUsersManager.HashInput(_psswd.text),
                    };

                    //Check if no folder have this name
                    string folderPath = Path.Combine(XREnvironment.activitiesPath, user.folderName);
                    // If the new user's folder already exists, error 15 is shown and nothing is
                    // written to the users file.
                    if (!Directory.Exists(folderPath))
                    {
                        ActivityUsersManager.instance.AddNewUser(user);
                        // Selects by the stored hash after AddNewUser reloaded the cache, so the
                        // active user is the reloaded record, not this local object.
                        ActivityUsersManager.instance.SetActiveUser(user.login);
                        GetComponent<UIWindow>().Hide(true);
                    }
                    else
                    {
                        FadeInfoText("Impossible de créer l'utilisateur, problème de dossier, <i>Erreur 15</i>");
                    }
                }
                else
                {
                    FadeInfoText("Impossible de créer l'utilisateur, <i>Erreur 10</i>");
                }
            }
            else
            {
                FadeInfoText("Impossible de créer l'utilisateur, certains champs sont incorrects, <i>Erreur 05</i>");
            }

        }

        /// <summary>
        /// Sets the message, then fades its alpha to 1 over 1 s and back to 0 over 2 s. The
        /// sequence is returned so callers can chain onto it or stop it.
        /// </summary>
        protected Sequence FadeInfoText(string text)
        {
            _wrongInfoText.text = text;
            Sequence seq = DOTween.Sequence();
            seq.Append(_wrongInfoText.DOFade(1f, 1f));
            seq.Append(_wrongInfoText.DOFade(0f, 2f));
            return seq;
        }
    }
}
