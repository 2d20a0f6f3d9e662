/*
 * Keeps a Text showing the active user's name, refreshed at Start and whenever NotifyManager
 * reports an "active_user_change" message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Shows the name of the active user; the reports take the user name from it.
    /// </summary>
    public class UIUser : MonoBehaviour
    {
        public Text userName;

        void Start()
        {
            // The name is filled at once, so it is shown even if no change message ever arrives.
            Refresh();
            if (NotifyManager.instance != null)
            {
                NotifyManager.instance.OnMessage += OnMessage;
            }
        }

        void OnDestroy()
        {
            // Unsubscribes only while a manager exists and is not destroyed.
            if (NotifyManager.isInstantiated && NotifyManager.instance)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "active_user_change")
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // When any of these is missing, the previous text stays as it was.
            if (userName != null && NotifyManager.instance != null && NotifyManager.instance.activeUser != null)
            {
                userName.text = NotifyManager.instance.activeUser.userName;
            }
        }
    }
}
