/*
 * Shows a radial progress fill with an icon, turned to face the active user, and records and
 * replays its world pose and visibility. Callers toggle it with SetActive, which also picks the
 * icon, then drive the fill with SetProgress, optionally moving it. It registers with
 * ReplayManager on Start and unregisters on destroy. During recording, SaveData captures a
 * FrameData per tick and ReplayUpdateRecording keeps the icon facing the user. During replay,
 * LoadData selects the surrounding frames and ReplayUpdateReplaying blends between them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Tool used to display progression between an interaction being
    /// validated on the server and the client effectivelly performing the
    /// interaction.
    /// </summary>
    public class ClickDelay : MonoBehaviour, IReplayable, IGameObject
    {
        /// <summary>
        /// The aliases share the values of hand or trash, so the switch in SetActive handles them
        /// through those two cases. A new icon needs both a new member and a new case.
        /// </summary>
        public enum DisplayType
        {
            hand,
            trash,
            question,
            lookup,
            info,
            // Names other parts show the icon with: the tablet's release hold, the eraser, the
            // snapping release, the deletable element, the activity's element selection.
            Background = hand, release = hand, ACTIVATION = hand,
            Recover = trash, Roll = trash, remove = trash, LeftToRight = trash, LeftToRightHalf = trash
        }

        [SerializeField] 
        Image _image;

        [SerializeField] 
        Image _icon;

        [SerializeField] 
        Sprite _handSprite;

        [SerializeField] 
        Sprite _infoSprite;

        [SerializeField] 
        Sprite _lookupSprite;

        [SerializeField] 
        Sprite _questionSprite;

        [SerializeField] 
        Sprite _trashSprite;

        #region Replay Implementation

        /// <summary>
        /// One recorded sample. Equals compares all four fields and GetHashCode combines the same
        /// four, so equal frames hash alike.
        /// </summary>
        class FrameData
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
            public bool visible;

            public override bool Equals(object obj)
            {
                bool equals = obj is FrameData;
                if (equals)
                {
                    if (position != (obj as FrameData).position) equals = false;
                    if (rotation != (obj as FrameData).rotation) equals = false;
                    if (scale != (obj as FrameData).scale) equals = false;
                    if (visible != (obj as FrameData).visible) equals = false;
                }
                return equals;
            }

            public override int GetHashCode()
            {
                int hashCode = 23;
                hashCode = hashCode * 13 + position.GetHashCode();
                hashCode = hashCode * 13 + rotation.GetHashCode();
                hashCode = hashCode * 13 + scale.GetHashCode();
                hashCode = hashCode * 13 + visible.GetHashCode();
                return hashCode;
            }

            public override string ToString()
            {
                return string.Format("{0} Transform: {1} {2} {3}", ReplayManager.prefix, position, rotation, scale);
            }
        }

        /// <summary>
        /// Reset fills this with a fresh GUID in the editor. ClickDelayInstances overwrites it with
        /// a fixed name through replayId.
        /// </summary>
        [SerializeField] 
        string _replayId = string.Empty;

        /// <summary>
        /// The replayData setter replaces this field; if it is given an IReplayData of another
        /// type, the field becomes null.
        /// </summary>
        ReplayData<FrameData> data = new ReplayData<FrameData>();

        #endregion

        #region console

        /// <summary>
        /// Resolved lazily; while no ILogging implementation exists it stays null and is looked up
        /// again on each read.
        /// </summary>
        static Utils.Log.ILogger _logger;
        public static Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logger = Utils.Implementator.Get<Utils.Log.ILogging>();
                    if (logger != null)
                    {
                        _logger = logger.Get("UnityLogger", "CLICKDELAY");
                    }
                }
                return _logger;
            }
        }
        [System.Diagnostics.Conditional("DEBUG_CLICKDELAY")]
        public new static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_CLICKDELAY")]
        public new static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_CLICKDELAY")]
        public new static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion


        #region Monobehaviours

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so each such
        /// instance gets its own id.
        /// </summary>
        void Reset()
        {
            _replayId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Starts with an empty fill. ReplayManager.instance must already exist by Start, because
        /// Register is called on it without a check.
        /// </summary>
        void Start()
        {
            SetProgress(0);

            ReplayManager.instance.Register(this);
        }

        #endregion

        /// <summary>
        /// Clears the progress before showing or hiding, so every activation starts empty. The icon
        /// is updated even when hiding.
        /// </summary>
        public void SetActive(bool value, DisplayType displayType = DisplayType.hand)
        {
            SetProgress(0);
            gameObject.SetActive(value);

            switch (displayType)
            {
                case DisplayType.hand:
                    _icon.sprite = _handSprite;
                    break;
                case DisplayType.trash:
                    _icon.sprite = _trashSprite;
                    break;
                case DisplayType.question:
                    _icon.sprite = _questionSprite;
                    break;
                case DisplayType.lookup:
                    _icon.sprite = _lookupSprite;
                    break;
                case DisplayType.info:
                    _icon.sprite = _infoSprite;
                    break;
            }

            if (value)
            {
                LookAtUser(); // In order to prevent the 1st frame where LookAt is not initialized
            }
        }

        /// <summary>
        /// Does nothing while the object is inactive or when no NotifyManager or active user
        /// exists, so the last rotation is kept. LookAt points the forward axis at the user's head.
        /// </summary>
        void LookAtUser()
        {
            if (NotifyManager.isInstantiated && gameObject.activeInHierarchy && NotifyManager.instance.activeUser != null)
            {
                transform.LookAt(NotifyManager.instance.activeUser.head.transform);
            }
        }

        /// <summary>
        /// progress is the Image fill fraction, from 0 for empty to 1 for full, so 0.25 shows a
        /// quarter. position is in world space; null keeps the current spot.
        /// </summary>
        public void SetProgress(float progress, Vector3? position = null)
        {
            _image.fillAmount = progress;

            if (position != null)
            {
                transform.position = (Vector3)position;
            }
        }

        void OnDestroy()
        {
            if (ReplayManager.instance != null)
            {
                ReplayManager.instance.Unregister(this);
            }
        }

        #region ReplayMonoBehaviour Implementation

        /// <summary>
        /// 1) Record and replay are state machines.
        /// You should try not to call in both states the same methods.
        /// Each state-related method name is prefixed with Record or Replay.
        /// 
        /// 2) You would usually avoid to make rendering methods in replay.
        /// This is because UI widgets should not be part of the experience.
        /// </summary>
        public void ReplayAwake()
        {
        }
        public void ReplayPreUpdate()
        {
        }
        /// <summary>
        /// The icon turns towards the user only while recording; in replay the recorded rotation is
        /// used instead.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            LookAtUser();
        }
        /// <summary>
        /// Blends from fd1 to fd2 by ratio, so a ratio of 0.25 places the object a quarter of the
        /// way from the earlier frame. Visibility is not blended and follows fd1. Nothing moves
        /// until the replay data reports a loaded frame.
        /// </summary>
        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                transform.position = Vector3.Lerp(data.fd1.position, data.fd2.position, data.ratio);
                transform.rotation = Quaternion.Lerp(data.fd1.rotation, data.fd2.rotation, data.ratio);
                // lossyScale is recorded, so it is written back as the world scale.
                transform.SetLossyScale(Vector3.Lerp(data.fd1.scale, data.fd2.scale, data.ratio));

                gameObject.SetActive(data.fd1.visible);
            }
        }
        public void ReplayUpdate()
        {
        }
        public void ReplayPostUpdate()
        {
        }

        /// <summary>
        /// Captures world position, rotation, lossy scale and activeInHierarchy, so an inactive
        /// parent records the icon as hidden.
        /// </summary>
        public void SaveData(long tick, long subtick)
        {
            FrameData fd = new FrameData();
            fd.position = transform.position;
            fd.rotation = transform.rotation;
            fd.scale = transform.lossyScale;
            fd.visible = gameObject.activeInHierarchy;
            data.SaveFrame(tick, subtick, fd);
        }
        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        public IReplayData replayData
        {
            get { return data; }
            set { data = value as ReplayData<FrameData>; }
        }
        public string replayId
        {
            get { return _replayId; }
            set { _replayId = value; }
        }

        #endregion




        #region IGameObject

        Transform IGameObject.transform { get { return base.transform; } }
        GameObject IGameObject.gameObject { get { return base.gameObject; } }

        bool IGameObject.enabled { get { return base.enabled; } set { base.enabled = value; } }

        #endregion
    }
}
