/*
 * Tablet message box with a typed text body, title, optional picture and a button set chosen by
 * MessageBoxButtons. Init maps each button type to its GameObjects and wires every button to
 * OnClickButton with its DialogResult. ShowMessageBox and ShowNotificationMessageBox hide other
 * popups through uiTopUIs, show this popup, fill it and keep the callback in _onClickEvent.
 * Notification calls also store their arguments in _lastNotificationData, so ShowLastNotification
 * can replay them and closing can leave _notificationButton on. For ghosted notifications the
 * buttons stay off until OnTextDisplayed fires; holding the pointer down sets the text's
 * speedFactor to 0.2 until release.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Validator = ZALRAZO.Unity.Validator;


namespace ZALRAZO.Unity.XR.Tablet
{
    using UI = ZALRAZO.Unity.UI;

    public class TabletMessageBoxPopup : UIPopup, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Snapshot of one ShowNotificationMessageBox call, replayed by ShowLastNotification and
        /// read by OnTextDisplayed and OnClickButton.
        /// </summary>
        class NotificationData
        {
            public string message;
            public bool ghosted;
            public string title;
            public bool keepActiveAfterClose;
            public UI.MessageBoxButtons type;
            public Sprite picto;
            public UI.MessageBoxEvent validationEvent;
        }

        [SerializeField, Validator.Required]
        private AudioClip _popupClip;
        [SerializeField, Validator.Required]
        private Button _abort;
        [SerializeField, Validator.Required]
        private Button _cancel;
        [SerializeField, Validator.Required]
        private Button _ignore;
        [SerializeField, Validator.Required]
        private Button _no;
        [SerializeField, Validator.Required]
        private Button _ok;
        [SerializeField, Validator.Required]
        private Button _retry;
        [SerializeField, Validator.Required]
        private Button _yes;
        [SerializeField, Validator.Required]
        private Button _close;

        [SerializeField, Validator.Required]
        private Transform _title;
        private ITextMeshProUGUI_Wrapper _titleWrapper;

        [Validator.Required]
        public UI.UIGhostedText ghostedText;

        private ScriptableObject _spriteAsset;

        [SerializeField, Validator.Required]
        private Image _picto;
        [SerializeField, Validator.Required]
        private GameObject _notificationButton;

        private NotificationData _lastNotificationData;

        /// <summary>
        /// Button objects to enable for each MessageBoxButtons value; MessageBoxButtons.None has no
        /// entry, so callers check for None before indexing.
        /// </summary>
        private Dictionary<UI.MessageBoxButtons, List<GameObject>> _buttonsPerType;

        /// <summary>
        /// Every button in one list, used to switch all of them off before one set is switched on.
        /// </summary>
        private List<GameObject> _buttons;

        private UI.MessageBoxEvent _onClickEvent;

        [SerializeField, Validator.Optional]
        private ScriptableObject[] _fonts;
        private int _currentFontIndex;

        /// <summary>
        /// The setter forwards to the text mesh only when the asset actually changes.
        /// </summary>
        public ScriptableObject spriteAsset
        {
            get => _spriteAsset;
            set
            {
                if (value != _spriteAsset)
                {
                    _spriteAsset = value;
                    ghostedText.textMesh.spriteAsset = value;
                }
            }
        }

        public UITopUIs uiTopUIs { get; private set; }

        public override void Init()
        {
            if (!_data.initDone)
            {
                // The parent must carry UITopUIs, since every show and close path calls it.
                uiTopUIs = transform.parent.GetComponent<UITopUIs>();

                _titleWrapper = _title.GetComponent<ITextMeshProUGUI_Wrapper>();

                // Sets share buttons, e.g. _ok belongs to OK and OKCancel, which is why all
                // buttons are switched off before a set is enabled.
                _buttonsPerType = new Dictionary<UI.MessageBoxButtons, List<GameObject>>(6) { { UI.MessageBoxButtons.AbortRetryIgnore, new List<GameObject> { _abort.gameObject, _retry.gameObject, _ignore.gameObject } }, { UI.MessageBoxButtons.OK, new List<GameObject> { _ok.gameObject } }, { UI.MessageBoxButtons.OKCancel, new List<GameObject> { _ok.gameObject, _cancel.gameObject } }, { UI.MessageBoxButtons.RetryCancel, new List<GameObject> { _retry.gameObject, _cancel.gameObject } }, { UI.MessageBoxButtons.YesNo, new List<GameObject> { _yes.gameObject, _no.gameObject } }, { UI.MessageBoxButtons.YesNoCancel, new List<GameObject> { _yes.gameObject, _no.gameObject, _cancel.gameObject } }, { UI.MessageBoxButtons.Close, new List<GameObject> { _close.gameObject } } };

                _buttons = new List<GameObject>();

                // Each lambda fixes its own DialogResult; because this runs only before initDone
                // is set, listeners are added once.
                _buttons.Add(_abort.gameObject);
                _abort.onClick.AddListener(() => OnClickButton(UI.DialogResult.Abort));
                _buttons.Add(_cancel.gameObject);
                _cancel.onClick.AddListener(() => OnClickButton(UI.DialogResult.Cancel));
                _buttons.Add(_ignore.gameObject);
                _ignore.onClick.AddListener(() => OnClickButton(UI.DialogResult.Ignore));
                _buttons.Add(_no.gameObject);
                _no.onClick.AddListener(() => OnClickButton(UI.DialogResult.No));
                _buttons.Add(_ok.gameObject);
                _ok.onClick.AddListener(() => OnClickButton(UI.DialogResult.OK));
                _buttons.Add(_retry.gameObject);
                _retry.onClick.AddListener(() => OnClickButton(UI.DialogResult.Retry));
                _buttons.Add(_yes.gameObject);
                _yes.onClick.AddListener(() => OnClickButton(UI.DialogResult.Yes));
                _buttons.Add(_close.gameObject);
                _close.onClick.AddListener(() => OnClickButton(UI.DialogResult.Close));

                _notificationButton.SetActive(false);

                // Lets a ghosted notification's buttons appear once its text has finished
                // displaying.
                ghostedText.OnTextDisplayed += OnTextDisplayed;

                PostInit();
            }
        }

        private void Update()
        {
            // While the popup is visible and Right Shift is held: F cycles the fonts, P adds 2 to
            // word spacing, M subtracts 2 but never goes below 0.
            if (_fonts != null && _fonts.Length > 0 && gameObject.activeInHierarchy && Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.F))
                {
                    // With three fonts, index 2 becomes 3 and wraps to 0.
                    _currentFontIndex++;
                    if (_currentFontIndex >= _fonts.Length)
                    {
                        _currentFontIndex = 0;
                    }

                    ghostedText.textMesh.font = _fonts[_currentFontIndex];
                }

                if (Input.GetKeyDown(KeyCode.P))
                {
                    ghostedText.textMesh.wordSpacing += 2;
                }

                if (Input.GetKeyDown(KeyCode.M))
                {
                    ghostedText.textMesh.wordSpacing -= 2;
                    if (ghostedText.textMesh.wordSpacing < 0)
                    {
                        ghostedText.textMesh.wordSpacing = 0;
                    }
                }
            }
        }

        public void ShowMessageBox(UI.MessageBoxData data, UI.MessageBoxEvent validationEvent = null)
        {
            ShowMessageBox(data.message, data.title, data.picto, data.type, validationEvent);
        }

        public void ShowMessageBox(string message, string title = "", Sprite picto = null, UI.MessageBoxButtons type = UI.MessageBoxButtons.OK, UI.MessageBoxEvent validationEvent = null)
        {
            uiTopUIs.ShowBaseAndHidePopups();

            // The sound plays only when the new message differs from the text already shown, so
            // reopening the same message is silent.
            if (_popupClip != null && message != ghostedText.text)
            {
                uiTopUIs.PlayAudioClip(_popupClip);
            }

            Show();

            _onClickEvent = validationEvent;

            ghostedText.DisplayText(message);

            _titleWrapper.text = title;

            _picto.gameObject.SetActive(picto != null);

            _picto.sprite = picto;

            // All buttons go off, then the set for type goes on; type must have an entry in
            // _buttonsPerType.
            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].SetActive(false);
            }

            for (int i = 0; i < _buttonsPerType[type].Count; i++)
            {
                _buttonsPerType[type][i].SetActive(true);
            }
        }

        public void ShowNotificationMessageBox(string message, string title = "", bool keepActiveAfterClose = false, Sprite picto = null, bool ghosted = false, UI.MessageBoxButtons type = UI.MessageBoxButtons.OK, UI.MessageBoxEvent validationEvent = null)
        {
            // Stored first, so ShowLastNotification and OnTextDisplayed see this call.
            _lastNotificationData = new NotificationData() { message = message, ghosted = ghosted, title = title, keepActiveAfterClose = keepActiveAfterClose, picto = picto, type = type, validationEvent = validationEvent };

            _notificationButton.SetActive(false);

            // If the popup is already visible there is no sound and no Show, and _onClickEvent
            // keeps the previous callback; only text, buttons, title and picture are refreshed.
            if (!gameObject.activeInHierarchy)
            {
                uiTopUIs.ShowBaseAndHidePopups();

                var ghostedTextToTest = ghostedText.text;

                if (ghosted)
                {
                    // For ghosted messages, colour tags are stripped from the current text before
                    // the comparison, so "<color=#fff>Hi</color>" compares as "Hi".
                    ghostedTextToTest = Regex.Replace(ghostedTextToTest, "<color.*?>", string.Empty);
                    ghostedTextToTest = Regex.Replace(ghostedTextToTest, @"<\/color>", string.Empty);
                }

                if (_popupClip != null && ghostedTextToTest != message)
                {
                    uiTopUIs.PlayAudioClip(_popupClip);
                }

                Show();

                _onClickEvent = validationEvent;
            }

            for (int i = 0; i < _buttons.Count; i++)
            {
                _buttons[i].SetActive(false);
            }

            // && binds tighter than ||, so text appears at once when not ghosted, or in the editor
            // with a ClassicUser.
            if (!ghosted || Application.isEditor && NotifyManager.instance.activeUser is ClassicUser)
            {
                ghostedText.StopDisplayText();

                ghostedText.DisplayText(message);

                if (type != UI.MessageBoxButtons.None)
                {
                    for (int i = 0; i < _buttonsPerType[type].Count; i++)
                    {
                        _buttonsPerType[type][i].SetActive(true);
                    }
                }
            }
            else
            {
                // The text is typed out with the 0.1f argument, and the buttons stay off until
                // OnTextDisplayed turns them on.
                ghostedText.DisplayTextOverTime(message, 0.1f);

                if (type != UI.MessageBoxButtons.None)
                {
                    for (int i = 0; i < _buttonsPerType[type].Count; i++)
                    {
                        _buttonsPerType[type][i].SetActive(false);
                    }
                }
            }

            _titleWrapper.text = title;

            _picto.gameObject.SetActive(picto != null);

            _picto.sprite = picto;
        }

        /// <summary>
        /// Replays the stored notification as non-ghosted, so text and buttons appear at once; a
        /// notification must have been shown and not discarded.
        /// </summary>
        public void ShowLastNotification()
        {
            ShowNotificationMessageBox(_lastNotificationData.message, _lastNotificationData.title, _lastNotificationData.keepActiveAfterClose, _lastNotificationData.picto, false, _lastNotificationData.type, _lastNotificationData.validationEvent);
        }

        /// <summary>
        /// Clearing the data stops OnClickButton from keeping the notification button on and stops
        /// OnTextDisplayed from enabling buttons.
        /// </summary>
        public void DiscardLastNotification()
        {
            _notificationButton.SetActive(false);
            _lastNotificationData = null;
            uiTopUIs.Hide();
        }

        /// <summary>
        /// Typing stops before hiding. The callback runs after the top UI is hidden, so it can open
        /// another message box without being hidden by this one.
        /// </summary>
        public void OnClickButton(UI.DialogResult result)
        {
            ghostedText.StopDisplayText();

            Hide();

            // After closing, the notification button stays visible only if the last notification
            // asked for keepActiveAfterClose.
            _notificationButton.gameObject.SetActive(_lastNotificationData != null && _lastNotificationData.keepActiveAfterClose);
            
            uiTopUIs.Hide();

            if (_onClickEvent != null)
            {
                _onClickEvent.Invoke(result);
            }
        }

        /// <summary>
        /// Raised by ghostedText when display completes; it acts only while the popup is active and
        /// the last notification has buttons.
        /// </summary>
        private void OnTextDisplayed()
        {
            if (_lastNotificationData != null && gameObject.activeInHierarchy && _lastNotificationData.type != UI.MessageBoxButtons.None)
            {
                for (int i = 0; i < _buttonsPerType[_lastNotificationData.type].Count; i++)
                {
                    _buttonsPerType[_lastNotificationData.type][i].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Holding the pointer on the popup sets speedFactor to 0.2, and releasing it restores 1.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            ghostedText.speedFactor = 0.2f;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ghostedText.speedFactor = 1;
        }
    }
}
