/*
 * Home-menu button that opens one UIApplication. Without a target app, Init disables the button,
 * names it NO_APP and returns false. Otherwise it initialises the app with the tablet, returns
 * that result, and renames itself and its first two children after the app.
 */
using UnityEngine;
using Validator = ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    [RequireComponent(typeof(UIAdvancedButton))]
    public class UIHomeMenuButton : MonoBehaviour, IGameObject
    {
        [Validator.Optional]
        public UIApplication targetApplication;

        public bool Init(UITablet uITablet)
        {
            var hasEvent = false;

            if (targetApplication == null)
            {
                gameObject.GetComponent<UIAdvancedButton>().button.interactable = false;
                transform.name = "NO_APP";
            }
            else
            {
                hasEvent = targetApplication.Init(uITablet);

                // For an app named Mail this gives HOME_BUTTON-Mail for the button and child 0,
                // and HOME_BUTTON-Mail_text for child 1; at least two children are required.
                transform.name = $"HOME_BUTTON-{targetApplication.data.name}";
                transform.GetChild(0).name = transform.name;
                transform.GetChild(1).name = $"{transform.name}_text";
            }
            return hasEvent;
        }

        public void OnClick()
        {
            // Needs targetApplication; without one, Init has already made the button
            // non-interactable.
            targetApplication.ShowApplication();
        }

        public void Lock()
        {
            GetComponent<UIAdvancedButton>().button.interactable = false; ;
        }

        public void Unlock()
        {
            GetComponent<UIAdvancedButton>().button.interactable = true; ;
        }
    }
}
