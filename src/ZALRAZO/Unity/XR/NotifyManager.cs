/*
 * Keeps one persistent component that dispatches string messages to every subscriber of OnMessage,
 * either at once or through a pool that Update and LateUpdate drain by time or frame. It also
 * tracks the active and collaborative users. A USER_CHANGE message from a user updates the
 * matching reference, announces the change and schedules a LOAD for a later LateUpdate, which the
 * manager's own listener turns into a call to user.Load(). Quit and Restart save once and set
 * flags that Update acts on while not deferred; each scene load clears the restart flag and prunes
 * stale listeners. The static send methods do nothing while no instance exists, so messages sent
 * then are dropped.
 */
using System;
using UnityEngine;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Manager/Notify Manager")]
    public class NotifyManager : MonoBehaviour
    {
        /// <summary>
        /// The argument should name the caller, since it is placed before ' needs a NotifyManager
        /// instance'.
        /// </summary>
        public class NotifyManagerException : Exception
        {
            public NotifyManagerException(string message)
                : base(string.Format("{0} needs a NotifyManager instance", message))
            {
            }
        }

        /// <summary>
        /// Set by the first instance to run Awake and cleared in its OnDestroy; later copies
        /// destroy themselves in Awake.
        /// </summary>
        [NonSerialized]
        protected static NotifyManager _instance = null;

        private Highlighter _highlight = null;
        /// <summary>
        /// Null while no manager exists; the Highlighter is added to the manager's own GameObject
        /// in Awake.
        /// </summary>
        public static Highlighter highlight {
            get {
                return _instance  ?  _instance._highlight  :  null;
            }
        }

        protected IUser _activeUser = null;
        protected IUser _collaborativeUser = null;
        private string _mainScene;
        protected bool _deferred = false;

        private List<Message.Data> messagePool;

        private bool _internalQuit = false;
        private bool _internalRestart = false;

        /// <summary>
        /// Together these let a listener end delivery of the message being dispatched: StopMessage
        /// records its id, and SendMessage checks that id after each listener.
        /// </summary>
        private static Message.Data currentMessageData = null;
        private static ulong stopMessageId = 0;

		/// <summary>
		/// Target.Equals(null) also catches destroyed Unity objects, which are not reference-null
		/// but compare equal to null; static methods and such targets both give '(null)'.
		/// </summary>
		private string GetDelegateTargetName(Delegate method)
		{
			string targetName = "(null)";

			if(method.Target != null && !method.Target.Equals(null)) {
				targetName = method.Target.ToString();
			}

			return targetName;
		}

        #region No2Messages
        /// <summary>
        /// The backing delegate stays private so dispatch can take a snapshot of its invocation
        /// list; the public event only forwards add and remove.
        /// </summary>
        private event Message.OnMessageDelegate _OnMessage = null;
        public event Message.OnMessageDelegate OnMessage {
            add {
                _OnMessage += value;
            }
            remove {
                _OnMessage -= value;
            }
        }

        /// <summary>
        /// Prunes listeners after a scene load: those whose target is null or a destroyed Unity
        /// object, and those bound to compiler-generated closure types whose name contains
        /// 'AnonStore'. It walks the list backwards and catches each listener separately, so one
        /// failing check does not stop the rest from being examined.
        /// </summary>
        private void ClearOnMessage()
        {
            Delegate[] delegates = _OnMessage.GetInvocationList();

            for(int i = delegates.Length - 1; i >= 0; --i) {
                Message.OnMessageDelegate method = delegates[i] as Message.OnMessageDelegate;

                try {
                    if(method != null) {
                        // Check == null: target destroyed
                        if(method.Target == null || method.Target.Equals(null)) {
                            OnMessage -= method;
                        }
                        // Check gameObject == null: game object destroyed
                        else if(method.Target is MonoBehaviour) {
                            GameObject gameObject = (method.Target as MonoBehaviour).gameObject;
                        }
                        // Check lambda expression in regular user script: delegates must be removed (may cause aggregating issues because on those expressions aggregated by implicit call of past scene compiler)
                        else {
                            Type t = method.Target.GetType();
                            // Both conditions are required, so ordinary class targets and other
                            // compiler-generated closures stay subscribed.
                            bool compilerGenerated = t.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0;
                            bool anonymStored = t.FullName.Contains("AnonStore");
                            if(compilerGenerated && anonymStored) {
                                OnMessage -= method;
                            }
                        }
                    }
                }
                // Other exceptions are not managed (especially missing class exceptions)
                catch(Exception exc) {
                    Debug.LogException(exc);
                }
            }
        }

        public event EmptyEvent OnReloadSettings;
        /// <summary>
        /// Reloads both users, when present, before raising OnReloadSettings, so handlers see the
        /// loaded values; going through instance can create a manager if none exists.
        /// </summary>
        public void DoReloadSettings()
        {
            if(instance.activeUser != null) {
                instance.activeUser.Load();
            }
            if(instance.collaborativeUser != null) {
                instance.collaborativeUser.Load();
            }
            if(OnReloadSettings != null) {
                OnReloadSettings();
            }
        }

        public string mainScene {
            get {
                return _mainScene;
            }
            protected set {
                _mainScene = value;
            }
        }

        public bool deferred {
            get {
                return _deferred;
            }
            set {
                _deferred = value;
            }
        }
        #endregion

        /// <summary>
        /// With create true, a missing or destroyed instance is replaced by one found in the scene
        /// or by a new GameObject, whose Awake sets _instance. While the application is quitting
        /// nothing is created and the stale field is returned. With create false the field is
        /// returned as it is, possibly null.
        /// </summary>
        public static NotifyManager GetOrCreateInstance(bool create = true)
        {
            if(create) {
                // Not initialized or game object was destroyed (e.g. when leaving and reloading a scene)
                if(_instance == null  ||  IsDestroyed(_instance.gameObject)) {

                    // Quitting application
                    if(PreDefaultTime.applicationQuit) {
                        // Do nothing: no reinstantiate object when application is quitting
                    }
                    // Reinitialize
                    else {
                        NotifyManager csm = FindObjectOfType<NotifyManager>();
                        if(csm == null) {
                            GameObject go = new GameObject("NotifyManager");
                            csm = go.AddComponent<NotifyManager>();
                            return csm;
                        }
                        else {
                            return csm;
                        }
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// obj.Equals(null) is true for a destroyed object whose C# reference still exists.
        /// </summary>
        private static bool IsDestroyed(GameObject obj)
        {
            if(obj == null  ||  obj.Equals(null)) {
                return true;
            }

            return false;
        }

        public static bool isInstantiated {
            get {
                return _instance != null;
            }
        }

        /// <summary>
        /// Every read may create a manager; code that must not create one should use isInstantiated
        /// or GetOrCreateInstance(false).
        /// </summary>
        public static NotifyManager instance {
            get {
                return GetOrCreateInstance(true);
            }
        }

        /// <summary>
        /// Falls back to a 'local_session' path joined to XREnvironment.appExePath when no manager
        /// exists.
        /// </summary>
        public static string sessionPath {
            get {
                return _instance != null ? instance.activeUser.GetSessionPath(true) : Path.Combine(XREnvironment.appExePath, "local_session");
            }
        }

        #region Users
        /// <summary>
        /// A CollaborativeUser fills the collaborative slot and announces ASSIST_USER_CHANGE; any
        /// other IUser goes to the active slot with ACTIVE_USER_CHANGE. The announcement is sent
        /// even when the held reference did not change.
        /// </summary>
        private void UserChange(IUser user, bool enabled)
        {
            // Collaborative
            if(user is CollaborativeUser) {
                InternalUserChange(user, enabled, ref _collaborativeUser);
                SendMessage(this, Message.ASSIST_USER_CHANGE, user);
            }
            // Active
            else {
                InternalUserChange(user, enabled, ref _activeUser);
                SendMessage(this, Message.ACTIVE_USER_CHANGE, user);
            }
        }

        /// <summary>
        /// Clears the slot only when the user being disabled is the one held, and replaces it only
        /// when a different user is enabled. Enabling the held user again, or disabling another
        /// user, leaves the slot unchanged and schedules no load.
        /// </summary>
        private void InternalUserChange(IUser user, bool enabled, ref IUser userReference) {
            if(userReference == user  &&  !enabled) {
                userReference = null;
            }
            else if(userReference != user  &&  enabled) {
                userReference = user;
                // The new user's Load runs in the next frame's LateUpdate rather than during
                // the change notification.
                SendDelayedMessage(this, Message.LOAD, Message.NEXT_LATE_UPDATE, userReference);
            }
        }

        /// <summary>
        /// The manager's own listener, subscribed in Awake. USER_CHANGE must come from an IUser
        /// sender whose first parameter is a bool, true meaning enabled. LOAD is handled only when
        /// this manager sent it, so LOAD messages from other senders pass through untouched.
        /// </summary>
        private void InternalOnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if(message == Message.USER_CHANGE  &&  sender is IUser) {
                _instance.UserChange(sender as IUser, (bool)(parameters[0]));
            }

            if(sender == this  &&  message == Message.LOAD) {
                IUser user = parameters[0] as IUser;
                user.Load();
            }
        }

        public static bool isActiveUserAssigned {
            get {
                return _instance != null  &&  _instance._activeUser != null;
            }
        }

        public IUser activeUser {
            get {
                return _activeUser;
            }
        }

        public IUser collaborativeUser {
            get {
                return _collaborativeUser;
            }
        }
        #endregion

        #region Methods

        #region Create

        /// <summary>
        /// The first instance becomes the singleton, registers its own listener and the scene
        /// callback, and survives scene loads; any later copy destroys its whole GameObject
        /// immediately.
        /// </summary>
        private void Awake()
        {
            if(_instance == null) {
                _instance = this;

                mainScene = SceneManager.GetActiveScene().name;
                messagePool = new List<Message.Data>();
                OnMessage += InternalOnMessage;

                SceneManager.sceneLoaded += OnSceneLoaded;

                _highlight = _instance.gameObject.AddComponent<Highlighter>();

                DontDestroyOnLoad(gameObject);


            }
            else
            {
                DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Only the singleton unhooks the scene callback and resets the message id counter, so ids
        /// issued afterwards start again at 1.
        /// </summary>
        private void OnDestroy()
        {
            if(_instance == this) {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                _instance = null;
                Message.Data.Reset();
            }
        }

        #endregion

        #region Quit

        /// <summary>
        /// An ongoing recording is restarted through ReplayManager before both users, when present,
        /// are saved.
        /// </summary>
        private void Save()
        {
            if(ReplayManager.instance.state == ReplayManager.State.Recording) {
                ReplayManager.instance.RestartRecordFromZero(true, false);
            }

            if(activeUser != null) {
                activeUser.Save();
            }
            if(collaborativeUser != null) {
                collaborativeUser.Save();
            }
        }

        private void OnApplicationQuit()
        {
            Quit();
        }

        public bool isQuitting {
            get {
                return _internalQuit;
            }
        }

        /// <summary>
        /// Saves and sets the quit flag once; it is ignored while a restart is pending, and the
        /// actual quit happens in the next Update that is not deferred.
        /// </summary>
        public void Quit()
        {
            if(!_internalQuit  &&  !_internalRestart) {
                Save();

                _internalQuit = true;
            }
        }
        #endregion

        #region Restart
        public bool isRestarting {
            get {
                return _internalRestart;
            }
        }

        /// <summary>
        /// Saves and sets the restart flag once and is ignored while quitting; Update then resets
        /// the session id and reloads mainScene, and OnSceneLoaded clears the flag.
        /// </summary>
        public void Restart()
        {
            if(!_internalRestart  &&  !_internalQuit) {
                Save();

                _internalRestart = true;
            }
        }
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Due Time and NextUpdate messages go out before the quit or restart flags are acted on;
        /// setting deferred holds both back for as long as it stays true.
        /// </summary>
        private void Update()
        {
            MessageUpdate(false);

            if(!deferred) {
                if(_internalQuit) {
                    _internalQuit = false;
                    PlayMode.Quit();
                }

                if(_internalRestart) {
                    XREnvironment.ResetSessionID();
                    SceneManager.LoadScene(mainScene);
                }
            }
        }

        private void LateUpdate()
        {
            MessageUpdate(true);
        }
        #endregion
        #endregion

        #region Private Methods

        #region No2Messages
        /// <summary>
        /// Scans the pool from the end; since sends insert at index 0, the end holds the oldest
        /// entries, so due messages go out in the order they were queued. Each entry is removed
        /// before sending, so it cannot fire twice. A NEXT_UPDATE message queued in frame 10 stores
        /// frame 10 and goes out in the first Update where frameCount is 11.
        /// </summary>
        private void MessageUpdate(bool late)
        {
            for(int i = messagePool.Count - 1; i >= 0; --i) {

                Message.Data md = messagePool[i];
                bool send = false;

                // Update  & Immediate
                if(!late) {
                    if(md.type == Message.Type.Time) {
                        if(Time.time >= md.time) {
                            send = true;
                        }
                    }
                    else if(md.type == Message.Type.NextUpdate) {
                        if(Time.frameCount > md.frame) {
                            send = true;
                        }
                    }
                }
                // LateUpdate & Immediate
                else {
                    // LateUpdate uses >= so a message queued earlier in the same frame goes out in
                    // that frame's LateUpdate, while NextLateUpdate's > waits a frame: queued in
                    // frame 10, sent in frame 11's LateUpdate.
                    if(md.type == Message.Type.LateUpdate) {
                        if(Time.frameCount >= md.frame) {
                            send = true;
                        }
                    }
                    else if(md.type == Message.Type.NextLateUpdate) {
                        if(Time.frameCount > md.frame) {
                            send = true;
                        }
                    }
                }

                if(send) {
                    messagePool.RemoveAt(i);
                    SendMessage(md);
                }
            }
        }

        /// <summary>
        /// Stamps the creation frame, which the frame-based delivery types compare against.
        /// </summary>
        private static Message.Data CreateMessageData(MonoBehaviour sender, string message, params object[] parameters)
        {
            return new Message.Data() {
                sender = sender,
                message = message,
                parameters = parameters,
                frame = Time.frameCount
            };
        }

        /// <summary>
        /// A delay of 0 sends at once; NEXT_UPDATE, LATE_UPDATE and NEXT_LATE_UPDATE pick a phase;
        /// a positive delay is milliseconds, so 1500 queued at Time.time 10.0 becomes due at 11.5.
        /// Nothing is queued or sent while no manager exists.
        /// </summary>
        public static void SendDelayedMessage(MonoBehaviour sender, string message, int delay, params object[] parameters)
        {
            Message.Data md = CreateMessageData(sender, message, parameters);

            if(_instance != null) {
                // No delay > Simple send
                if(delay == 0) {
                    md.type = Message.Type.Immediate;
                    SendMessage(md);
                }
                // Saved to pool
                else {
                    if(delay < 0) {
                        switch(delay) {
                            case Message.NEXT_UPDATE: md.type = Message.Type.NextUpdate; break;
                            case Message.LATE_UPDATE: md.type = Message.Type.LateUpdate; break;
                            case Message.NEXT_LATE_UPDATE: md.type = Message.Type.NextLateUpdate; break;
                        }
                    }
                    else if(delay > 0) {
                        md.type = Message.Type.Time;
                        md.time = Time.time + (delay / 1000.0f);
                    }
                    _instance.messagePool.Insert(0, md);
                }
            }
        }

        /// <summary>
        /// Wraps the arguments in a new Data, so each call gets a fresh id, and delivers it before
        /// returning.
        /// </summary>
        public static void SendMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            Message.Data md = CreateMessageData(sender, message, parameters);

            md.type = Message.Type.Immediate;
            SendMessage(md);
        }

        /// <summary>
        /// Calls listeners from a snapshot of the invocation list, so listeners added or removed
        /// during dispatch do not affect this round. After each call it checks whether StopMessage
        /// targeted this id; if so it skips the remaining listeners and clears the stop request.
        /// </summary>
        public static void SendMessage(Message.Data messageData)
        {
            if(_instance != null) {
                currentMessageData = messageData;
                if(_instance._OnMessage != null) {
                    // CATCH CALLBACK LIST => LET US NEW CALLBACK ADDING
					foreach(Message.OnMessageDelegate item in _instance._OnMessage.GetInvocationList()) {
                        item(messageData.sender, messageData.message, messageData.parameters);

                        // Stop next callback sending
                        if(stopMessageId == messageData.id) {
                            stopMessageId = 0;
                            break;
                        }
                    }
                }
                currentMessageData = null;
            }
        }

        /// <summary>
        /// Affects only the message being dispatched at the moment; outside dispatch it does
        /// nothing, and the sender argument is not read.
        /// </summary>
        public static void StopMessage(object sender)
        {
            if(currentMessageData != null) {
                stopMessageId = currentMessageData.id;
            }
        }
        #endregion

        /// <summary>
        /// Runs after each scene load: clears the restart flag set by Restart, prunes stale
        /// listeners and resets Target's mapping.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _internalRestart = false;
            ClearOnMessage();
            Target.ResetMapping();
        }

        #endregion

        #region Logger

        private static ZALRAZO.Utils.Log.ILogger _logger;
        /// <summary>
        /// Resolved through Implementator on first use and cached; it stays null, and is looked up
        /// again on each read, while no ILogging implementation is available.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger {
            get {
                if(_logger == null) {
                    ZALRAZO.Utils.Log.ILogging logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if(logging != null) {
                        _logger = logging.Get("UnityLogger", "NOTIFYMANAGER");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls, including their argument evaluation, are removed from callers compiled without
        /// DEBUG_NOTIFYMANAGER.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_NOTIFYMANAGER")]
        public  static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_NOTIFYMANAGER")]
        public  static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_NOTIFYMANAGER")]
        public  static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
