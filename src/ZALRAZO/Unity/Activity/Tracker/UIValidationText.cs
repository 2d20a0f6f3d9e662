using System;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// A text panel in the scene with a button the trainee presses to confirm it has been read:
    /// the button (OnClickValidate) hides the panel and calls the action given to Show. Made on
    /// first use.
    /// </summary>
    public class UIValidationText : MonoBehaviour
    {
        private static UIValidationText _instance;

        private Action _onValidate;
        private RichText _text;
        private Sprite _sprite;

        public static UIValidationText instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("__DYNAMIC_UIValidationText", typeof(UIValidationText)).GetComponent<UIValidationText>();
                    _instance.gameObject.SetActive(false);
                }
                return _instance;
            }
        }

        /// <summary>
        /// With a parent, position is local to it; without one, it is the world position.
        /// </summary>
        public static void Show(Action onValidate, RichText text, Vector3 position, Sprite sprite, Transform parent)
        {
            UIValidationText panel = instance;
            panel._onValidate = onValidate;
            panel._text = text;
            panel._sprite = sprite;

            panel.transform.SetParent(parent, false);
            if (parent != null)
            {
                panel.transform.localPosition = position;
            }
            else
            {
                panel.transform.position = position;
            }

            panel.gameObject.SetActive(true);
        }

        public static void Hide()
        {
            if (_instance != null)
            {
                _instance._onValidate = null;
                _instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The validation button's click.
        /// </summary>
        public void OnClickValidate()
        {
            Action onValidate = _onValidate;
            Hide();
            if (onValidate != null)
            {
                onValidate();
            }
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
