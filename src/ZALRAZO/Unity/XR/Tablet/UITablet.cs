/*
 * Builds and runs the tablet's home menu and application area. Start moves buttons and
 * applications from optional outside holders into the tablet and initialises every home menu
 * button. It keeps the buttons that succeed, together with their target applications, and wires
 * the title bar, popup layer, directions application and scroll rects to this instance. Showing or
 * hiding an application goes through the OnShowApplication and OnHideApplication events, whose
 * internal handlers track currentApplication and broadcast the change through NotifyManager. The
 * lock and unlock methods act on home menu buttons matched by instance or exact type, the getters
 * search the tracked applications, and the left and right pointer ids are taken once from
 * NotifyManager's active user.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using System.Collections.Generic;
using System;
using System.Text;

using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Snapping.Logs;
using ZALRAZO.Unity.Validator;

using static ZALRAZO.Unity.PlayMode;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UITablet : MonoBehaviour
    {
        // Applications events
        private const string __EVENT_NAME = "Tablet events";
        private const string __EVENT_DESCRIPTION = "Toutes les interactions sur la tablette";
        /// <summary>
        /// Recomputed on every read from the same name and description that Start registers, so it
        /// identifies this class's log element without needing the registered instance.
        /// </summary>
        public static int logEventHash { get => LogEvents.CalculateHash(__EVENT_NAME, __EVENT_DESCRIPTION); }

        [Validator.Required]
        public UITopUIs topUIs;
        [Validator.Required]
        public UITopTitleBar uiTopTitleBar;
        [Validator.Required]
        public RectTransform applicationParent;
        [Validator.Required]
        public RectTransform homeMenuParent;
        [SerializeField, Validator.Required]
        private AudioSource _audioSource;
        /// <summary>
        /// Optional holders outside the tablet prefab. In Start, every UIHomeMenuButton or
        /// IApplication under them, inactive ones included, is moved into homeMenuParent or
        /// applicationParent before the buttons are scanned.
        /// </summary>
        [SerializeField, Validator.Optional]
        private RectTransform _outsidePrefabHomeMenuParent;
        [SerializeField, Validator.Optional]
        private RectTransform _outsidePrefabApplicationParent;
        [SerializeField, Validator.Optional]
        private UIApplication _directionsApplication;

        public WorldInputModule inputModule { get; private set; }
        /// <summary>
        /// Keyed by pointer id; UITabletScrollRect indexes it with leftInputId and rightInputId.
        /// </summary>
        public SortedList<int, WorldEventData> worldEventDatas { get; private set; }
        /// <summary>
        /// Both ids stay 0 until an active_user_change message from NotifyManager arrives while an
        /// active user is set.
        /// </summary>
        public int leftInputId { get; private set; }
        public int rightInputId { get; private set; }
        /// <summary>
        /// Set by the show handler and cleared by the hide handler; the title bar's back and home
        /// buttons act on it.
        /// </summary>
        public IApplication currentApplication { get; set; }

        public UIApplicationEvent OnShowApplication;
        public UIApplicationEvent OnHideApplication;

        /// <summary>
        /// Holds only buttons whose Init succeeded; _applications holds their target applications
        /// in the same order, so both lists have equal length.
        /// </summary>
        private List<UIHomeMenuButton> _homeMenuButtons;
        private List<IApplication> _applications;
        private LogEvents _uiEvents;

        /// <summary>
        /// OnEnable runs before Start, which reads SnappingOptions.instance.logEventsManager.
        /// </summary>
        public void OnEnable()
        {
            SnappingOptions.CheckInstance();
        }
        public void Start()
        {
            NotifyManager.instance.OnMessage += OnMessage;
            // If a user is already assigned, no change message may follow, so the handler is
            // called directly to fetch the pointer ids now.
            if (NotifyManager.isActiveUserAssigned) OnMessage(NotifyManager.instance, "active_user_change");

            _uiEvents = SnappingOptions.instance.logEventsManager.RegisterElement(
                new LogEvents(__EVENT_NAME, __EVENT_DESCRIPTION)
                );
            
            // Subscribed before uiTopTitleBar.Init adds the title bar's own handlers to the same
            // events.
            OnShowApplication += ShowApplicationInternal;
            OnHideApplication += HideApplicationInternal;

            // Requires a WorldInputModule in the scene; if none is found, FindObjectOfType returns
            // null and the next line throws.
            inputModule = FindObjectOfType<WorldInputModule>();
            worldEventDatas = inputModule.GetWorldEventDatas();

            uiTopTitleBar.Init(this);

            // Reparenting runs before the scan below so that the moved buttons are picked up.
            if (_outsidePrefabHomeMenuParent != null)
            {
                UIHomeMenuButton[] buttons = _outsidePrefabHomeMenuParent.GetComponentsInChildren<UIHomeMenuButton>(true);
                for (int i = 0; i < buttons.Length; i++)
                    GhostTabletCanvas.ParentAndResetPosition(buttons[i].transform, homeMenuParent);
            }
            if (_outsidePrefabApplicationParent != null)
            {
                IApplication[] applications = _outsidePrefabApplicationParent.GetComponentsInChildren<IApplication>(true);
                for (int i = 0; i < applications.Length; i++)
                    GhostTabletCanvas.ParentAndResetPosition(applications[i].transform, applicationParent);
            }

            // Without includeInactive, buttons that are inactive at this point are neither
            // initialised nor tracked.
            UIHomeMenuButton[] uiMenuButtons = homeMenuParent.GetComponentsInChildren<UIHomeMenuButton>();
            _applications = new List<IApplication>(uiMenuButtons.Length);
            _homeMenuButtons = new List<UIHomeMenuButton>(uiMenuButtons.Length);
            for (int i = 0; i < uiMenuButtons.Length; i++)
            {
                // A button whose Init returns false is deactivated and left out of both lists, so
                // lock, unlock, GoToHome and the getters never see it.
                if (uiMenuButtons[i].Init(this))
                {
                    _homeMenuButtons.Add(uiMenuButtons[i]);
                    _applications.Add(uiMenuButtons[i].targetApplication);

                    RectTransform rectTransform = uiMenuButtons[i].targetApplication.transform as RectTransform;
                    // A zero anchoredPosition and zero sizeDelta make the application's rect match
                    // its anchor rectangle inside its parent.
                    rectTransform.anchoredPosition = Vector2.zero;
                    rectTransform.sizeDelta = Vector2.zero;
                }
                else
                {
                    uiMenuButtons[i].gameObject.SetActive(false);
                }
            }

            topUIs.Init();

            // The directions application is initialised on its own and never added to
            // _applications, so GoToHome and GetApplication skip it.
            if (!_directionsApplication.IsDestroyed())
                _directionsApplication.Init(this);

            // Inactive scroll rects get the reference too; they read worldEventDatas and the input
            // ids through it.
            UITabletScrollRect[] scrollRects = GetComponentsInChildren<UITabletScrollRect>(true);
            for (int i = 0; i < scrollRects.Length; i++)
                scrollRects[i].uiTablet = this;

            // Overrides the home button that uiTopTitleBar.Init turned on, so the tablet opens on
            // the home menu with no title-bar button showing.
            uiTopTitleBar.HideAllButtons();
        }
        /// <summary>
        /// The ids are taken once: after a successful capture the handler unsubscribes, while a
        /// message that arrives with no active user leaves it subscribed for a later try.
        /// </summary>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if(message == "active_user_change" && sender is NotifyManager && NotifyManager.instance.activeUser != null)
            {
                leftInputId = NotifyManager.instance.activeUser.input.left.pointerId;
                rightInputId = NotifyManager.instance.activeUser.input.right.pointerId;

                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }
        private void OnDestroy()
        {
            // Touches NotifyManager only in play mode and only while the manager still exists, so
            // teardown does not reach for a missing manager.
            if(application.isPlaying && NotifyManager.isInstantiated && NotifyManager.instance)
                NotifyManager.instance.OnMessage -= OnMessage;
        }
        /// <summary>
        /// Asks every tracked application to hide, whether or not it is open.
        /// </summary>
        public void GoToHome()
        {
            for (int i = 0; i < _applications.Count; i++)
                _applications[i].HideApplication();
        }
        /// <summary>
        /// Receivers get null as the parameter when the application is not a UIApplication, because
        /// of the as cast.
        /// </summary>
        private void ShowApplicationInternal(IApplication application)
        {
            currentApplication = application;

            NotifyManager.SendMessage(
                this,
                "ui_application_changed",
                application as UIApplication
            );
        }
        private void HideApplicationInternal(IApplication application)
        {
            // Clears the current application no matter which application was hidden.
            currentApplication = null;
        }
        /// <summary>
        /// Matches by reference. With hide true the button is deactivated; with hide false it stays
        /// visible and Lock is called. The application itself is not closed here.
        /// </summary>
        public void LockApplication(IApplication application, bool hide = true)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (_homeMenuButtons[i].targetApplication == application)
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
            }
        }
        /// <summary>
        /// Matches the exact runtime type, so subclasses of applicationType are not affected; every
        /// button whose application has that type is handled.
        /// </summary>
        public void LockApplication(Type applicationType, bool hide = true)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (_homeMenuButtons[i].targetApplication.GetType() == applicationType)
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
            }
        }
        /// <summary>
        /// Every button is first hidden or locked, and an exception's button is then restored:
        /// reactivated when hide is true, unlocked when it is false. Example:
        /// LockAllApplications(false, mapApp) locks all buttons and leaves mapApp's button
        /// unlocked, even if it was locked before the call. Passing no exceptions gives an empty
        /// array, not null, with the same result as the null branch.
        /// </summary>
        public void LockAllApplications(bool hide, params IApplication[] exceptions)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (exceptions != null)
                {
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
                    for (int j = 0; j < exceptions.Length; j++)
                    {
                        if (_homeMenuButtons[i].targetApplication == exceptions[j])
                        {
                            if (hide)
                                _homeMenuButtons[i].gameObject.SetActive(true);
                            else
                                _homeMenuButtons[i].Unlock();
                            break;
                        }
                    }
                }
                else
                {
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
                }
            }
        }
        /// <summary>
        /// Works like the instance overload, with exceptions matched by exact runtime type.
        /// </summary>
        public void LockAllApplications(bool hide, params Type[] exceptions)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (exceptions != null)
                {
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
                    for (int j = 0; j < exceptions.Length; j++)
                    {
                        if (_homeMenuButtons[i].targetApplication.GetType() == exceptions[j])
                        {
                            if (hide)
                                _homeMenuButtons[i].gameObject.SetActive(true);
                            else
                                _homeMenuButtons[i].Unlock();
                            break;
                        }
                    }
                }
                else
                {
                    HideOrLockApplication(hide, _homeMenuButtons[i]);
                }
            }
        }
        
        /// <summary>
        /// Hiding deactivates the button's GameObject; locking leaves it visible and delegates to
        /// UIHomeMenuButton.Lock.
        /// </summary>
        private void HideOrLockApplication(bool hide, UIHomeMenuButton homeMenuButton)
        {
            if (hide)
                homeMenuButton.gameObject.SetActive(false);
            else
                homeMenuButton.Lock();
        }
        /// <summary>
        /// Only calls Unlock; a button deactivated by a hide is not reactivated here.
        /// </summary>
        public void UnlockApplication(IApplication application)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (_homeMenuButtons[i].targetApplication == application)
                    _homeMenuButtons[i].Unlock();
            }
        }
        public void UnlockApplication(Type applicationType)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (_homeMenuButtons[i].targetApplication.GetType() == applicationType)
                    _homeMenuButtons[i].Unlock();
            }
        }
        /// <summary>
        /// Mirror of LockAllApplications with hide false: every button is unlocked, then each
        /// exception's button is locked again.
        /// </summary>
        public void UnlockAllApplications(params IApplication[] exceptions)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (exceptions != null)
                {
                    _homeMenuButtons[i].Unlock();
                    for (int j = 0; j < exceptions.Length; j++)
                    {
                        if (_homeMenuButtons[i].targetApplication == exceptions[j])
                        {
                            _homeMenuButtons[i].Lock();
                            break;
                        }
                    }
                }
                else
                {
                    _homeMenuButtons[i].Unlock();
                }
            }
        }
        /// <summary>
        /// Exceptions are matched by exact runtime type, and a button whose application type
        /// appears in the list ends up locked.
        /// </summary>
        public void UnlockAllApplications(params Type[] exceptions)
        {
            for (int i = 0; i < _homeMenuButtons.Count; i++)
            {
                if (_homeMenuButtons[i].targetApplication == null)
                    continue;

                if (exceptions != null)
                {
                    _homeMenuButtons[i].Unlock();
                    for (int j = 0; j < exceptions.Length; j++)
                    {
                        if (_homeMenuButtons[i].targetApplication.GetType() == exceptions[j])
                        {
                            _homeMenuButtons[i].Lock();
                        }
                    }
                }
                else
                {
                    _homeMenuButtons[i].Unlock();
                }
            }
        }

        /// <summary>
        /// Uses an exact type match, so asking for a base class or interface returns default.
        /// Because the instance already has type T, Convert.ChangeType returns it unchanged. With
        /// no match the result is default(T), which is null for reference types.
        /// </summary>
        public T GetApplication<T>()
        {
            for (int i = 0; i < _applications.Count; i++)
                if (_applications[i].GetType() == typeof(T))
                    return (T)Convert.ChangeType(_applications[i], typeof(T));

            return default(T);
        }
        /// <summary>
        /// Runs the same search but also requires data.name to equal name, compared ordinally and
        /// case-sensitively.
        /// </summary>
        public T GetApplication<T>(string name)
        {
            for (int i = 0; i < _applications.Count; i++)
                if (_applications[i].GetType() == typeof(T) && _applications[i].data.name == name)
                    return (T)Convert.ChangeType(_applications[i], typeof(T));

            return default(T);
        }
        /// <summary>
        /// Collects every match in list order and returns an empty array when there is none.
        /// </summary>
        public T[] GetApplications<T>()
        {
            List<T> applications = new List<T>();
            for (int i = 0; i < _applications.Count; i++)
                if (_applications[i].GetType() == typeof(T))
                    applications.Add((T)Convert.ChangeType(_applications[i], typeof(T)));

            return applications.ToArray();
        }
        public T[] GetApplications<T>(string name)
        {
            List<T> applications = new List<T>();
            for (int i = 0; i < _applications.Count; i++)
                if (_applications[i].GetType() == typeof(T) && _applications[i].data.name == name)
                    applications.Add((T)Convert.ChangeType(_applications[i], typeof(T)));

            return applications.ToArray();
        }

        /// <summary>
        /// Turns camel case into a sentence. It trims the text, capitalises the first character,
        /// and puts a space plus a lower-case letter in place of each later capital. Example: "
        /// myAppName " becomes "My app name". An all-blank string gives an empty result, and null
        /// throws on Trim.
        /// </summary>
        public static string GetFormattedString(string text)
        {
            text = text.Trim();
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    if (i == 0)
                        builder.Append(text[i]);
                    else
                        builder.Append(string.Format(" {0}", char.ToLower(text[i])));
                }
                else
                {
                    if (i == 0)
                        builder.Append(char.ToUpper(text[i]));
                    else
                        builder.Append(text[i]);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Only one clip plays at a time: a clip that is still playing is stopped and replaced.
        /// </summary>
        public void PlayAudioClip(AudioClip clip)
        {
            if (_audioSource.isPlaying)
                _audioSource.Stop();

            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }
}
