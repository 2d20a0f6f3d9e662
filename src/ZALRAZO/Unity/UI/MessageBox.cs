/*
 * Shows one modal dialog through the most recently awoken MessageBox, reachable by instance.
 * ShowMessageBox fills the texts and picture, turns on the buttons of the chosen set, stores the
 * callback and shows the window as modal. In Awake each assigned button was wired to OnClickButton
 * with its own DialogResult. OnClickButton hides the window, then calls the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// The modal message box of the 2D interface (the last one awoken is <see cref="instance"/>):
    /// a title, a message, an optional picture and the buttons of a <see cref="MessageBoxButtons"/>
    /// set. A click hides it, then hands the button's <see cref="DialogResult"/> to the callback.
    /// </summary>
    public class MessageBox : UIWindow
    {
        public static MessageBox instance { get; private set; }

        public Text title;
        public Text message;
        public Image picto;

        public Button ok;
        public Button cancel;
        public Button yes;
        public Button no;
        public Button abort;
        public Button retry;
        public Button ignore;
        public Button close;

        private MessageBoxEvent _onClickEvent;

        /// <summary>
        /// Unassigned buttons are skipped by Listen, and each listener keeps the result of its own
        /// Listen call.
        /// </summary>
        protected virtual void Awake()
        {
            instance = this;
            Listen(ok, DialogResult.OK);
            Listen(cancel, DialogResult.Cancel);
            Listen(yes, DialogResult.Yes);
            Listen(no, DialogResult.No);
            Listen(abort, DialogResult.Abort);
            Listen(retry, DialogResult.Retry);
            Listen(ignore, DialogResult.Ignore);
            Listen(close, DialogResult.Close);
        }

        /// <summary>
        /// If a later box has taken instance, that box keeps it; base.OnDestroy then takes this box
        /// out of the visible and modal counts if it was still shown.
        /// </summary>
        protected override void OnDestroy()
        {
            if (instance == this)
                instance = null;
            base.OnDestroy();
        }

        private void Listen(Button button, DialogResult result)
        {
            if (button != null)
                button.onClick.AddListener(() => OnClickButton(result));
        }

        public void ShowMessageBox(string message, string title = "", Sprite picto = null, MessageBoxButtons type = MessageBoxButtons.OK, MessageBoxEvent validationEvent = null)
        {
            if (this.title != null)
                this.title.text = title;
            if (this.message != null)
                this.message.text = message;
            if (this.picto != null)
            {
                this.picto.sprite = picto;
                this.picto.gameObject.SetActive(picto != null);
            }

            // Each button is on only for the sets that name it: YesNoCancel shows cancel, yes and
            // no, while None shows no button.
            SetButton(ok, type == MessageBoxButtons.OK || type == MessageBoxButtons.OKCancel);
            SetButton(cancel, type == MessageBoxButtons.OKCancel || type == MessageBoxButtons.YesNoCancel || type == MessageBoxButtons.RetryCancel);
            SetButton(yes, type == MessageBoxButtons.YesNo || type == MessageBoxButtons.YesNoCancel);
            SetButton(no, type == MessageBoxButtons.YesNo || type == MessageBoxButtons.YesNoCancel);
            SetButton(abort, type == MessageBoxButtons.AbortRetryIgnore);
            SetButton(retry, type == MessageBoxButtons.AbortRetryIgnore || type == MessageBoxButtons.RetryCancel);
            SetButton(ignore, type == MessageBoxButtons.AbortRetryIgnore);
            SetButton(close, type == MessageBoxButtons.Close);

            _onClickEvent = validationEvent;
            Show(true);
        }

        private static void SetButton(Button button, bool visible)
        {
            if (button != null)
                button.gameObject.SetActive(visible);
        }

        public void OnClickButton(DialogResult result)
        {
            // The callback is cleared before hiding, so it runs at most once per ShowMessageBox. A
            // callback that opens a new box keeps the callback that box stores.
            MessageBoxEvent onClick = _onClickEvent;
            _onClickEvent = null;
            // OnHide receives true only for OK and Yes; every other result gives false.
            Hide(result == DialogResult.OK || result == DialogResult.Yes);
            if (onClick != null)
                onClick(result);
        }
    }
}
