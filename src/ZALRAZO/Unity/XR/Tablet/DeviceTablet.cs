/*
 * Keeps a hand-held tablet following its user and records its rotation for replay. While a user
 * holds it, Update either turns it toward the user's head or filters its rotation from the anchor
 * point or the holding hand, and filters its position the same way. During recording, holding the
 * right item button for _releaseTime seconds drops the tablet, and a ClickDelay indicator shows
 * the progress. SaveData and LoadData pass only the local rotation through a ReplayData buffer,
 * which ReplayUpdateReplaying interpolates back onto the transform.
 */
using System;
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class DeviceTablet : DeviceBase, IReplayable, Teleporter.IPassThrough, IGameObject, IActivable
    {
        /// <summary>
        /// One replay sample holding only the local rotation, so replay restores orientation but
        /// not position.
        /// </summary>
        private class FrameData
        {
            public Quaternion localRotation;

            /// <summary>
            /// Two frames are equal when the other object is a FrameData whose rotation passes
            /// Quaternion's equality operator; null or any other type gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                FrameData fd = obj as FrameData;
                bool result = fd != null;
                if (result && this.localRotation != fd.localRotation) result = false;
                return result;
            }

            public override int GetHashCode()
            {
                int hash = 13;
                hash = (hash * 7) + localRotation.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Hold-to-release state. It is set when the right item button goes down during recording
        /// and cleared when the hold completes or the button is let go; _releaseTimerStartTime is
        /// the Time.time of that press.
        /// </summary>
        bool _waitingForReleaseTimer = false;
        float _releaseTimerStartTime;

        #region events
        // No Public event
        #endregion

        #region data
        // No public data
        #endregion

        /**
         * @name Offsets
         * @brief Datas about custom screen rotation and positions
         * @{
         */
        public bool applyCustomRotation = false;
        public bool applyCustomPosition = false;

        public Vector3 customRotation;
        public Vector3 customPosition;

        [HideInInspector]
        public Transform anchorPoint;
        /** @} */ // !Offsets

        private TabletBehaviour _behaviour;
        private FrameData _frameDataCache;
        private ReplayData<FrameData> data = new ReplayData<FrameData>();

        /**
         * @name Offsets
         * @brief Datas about custom screen rotation and positions
         * @{
         */
        [Header("Offsets")]
        [SerializeField] private bool _lookAtUser = true;
        [SerializeField] private bool _releaseAllowed = true;
        /// <summary>
        /// Seconds the button must stay held before the tablet is released; it is also the divisor
        /// for the progress shown by ClickDelay.
        /// </summary>
        [SerializeField] [Range(0, 10)] private float _releaseTime = 1;
        private Color _highlightColor = Color.white;        
        /** @} */ // !Offsets

        #region Filter
        [SerializeField] public PositionFilter _cameraPositionFilter = new PositionFilter();
        [SerializeField] public RotationFilter _cameraRotationFilter = new RotationFilter();
        #endregion

        public DeviceTablet()
        {
        }

        /// <summary>
        /// Created lazily and returned empty, since nothing in this class adds types to it.
        /// </summary>
        public override System.Collections.Generic.List<Type> targetTypes
        {
            get
            {
                if (this._targetTypes == null)
                {
                    this._targetTypes = new System.Collections.Generic.List<Type>();
                }
                return this._targetTypes;
            }
        }

        protected override void ClearTargets()
        {
        }

        public override Color highlightColor
        {
            get
            {
                return this._highlightColor;
            }
            set
            {
                this._highlightColor = value;
            }
        }

        /// <summary>
        /// Reads the TabletBehaviour found in Start, so Start must have run and that component must
        /// be on the same object.
        /// </summary>
        public bool isLocked
        {
            get
            {
                return _behaviour.locked;
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so each new tablet
        /// gets a replay id.
        /// </summary>
        private void Reset()
        {
            GenerateReplayId();
        }

        #region Update

        /// <summary>
        /// Registers with the ReplayManager, then caches the TabletBehaviour that isLocked and the
        /// recording update read.
        /// </summary>
        void Start()
        {
            ReplayManager.GetOrCreateInstance().Register(this);
            _behaviour = GetComponent<TabletBehaviour>();
        }

        void Update()
        {
            // Nothing moves while the tablet is not held. _lookAtUser takes precedence over
            // applyCustomRotation, and position is chosen independently, so a tablet can face the
            // head while sitting at the anchor point.
            if(activeUser != null)
            {
                // Update user look
                if (_lookAtUser)
                {
                    // LookAt points the transform's forward axis at the head each frame, replacing
                    // any filtered rotation.
                    transform.LookAt(activeUser.head.transform.position);
                }
                else
                {
                    if (applyCustomRotation)
                    {
                        // anchorPoint is hidden in the inspector, so it has to be set from code
                        // whenever a custom flag is on.
                        _cameraRotationFilter.Update(anchorPoint, transform);
                    }
                    else
                    {
                        _cameraRotationFilter.Update(activeUser.GetHand(side).transform, transform);
                    }
                }

                // Update Position
                if (applyCustomPosition)
                {
                    _cameraPositionFilter.Update(anchorPoint, transform);
                }
                else
                {
                    _cameraPositionFilter.Update(activeUser.GetHand(side).transform, transform);
                }
            }            
        }  
        #endregion //!Update

        #region Getters
        public bool isDeviceInHand()
        {
            return activeUser != null;
        }
        #endregion

        #region Replayable Implementation
        #region Replay Life Cycle

        public void ReplayAwake()
        {
        }

        public void ReplayPreUpdate()
        {
        }

        /// <summary>
        /// Updates statistics if present. Then, only for a held tablet whose user is not locked, it
        /// drives the hold-to-release timer.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            // Get Report
            if (_behaviour.statistics != null)
            {
                _behaviour.statistics.Process();
            }

            if (this.activeUser != null && !this.activeUser.locked)
            {
                // A new press restarts the timer even if one is running; _releaseAllowed set to
                // false stops a hold from starting but does not cancel one already started.
                if(this.input.buttonDown.Contains(ButtonID.Button_ItemRight) && _releaseAllowed)
                {
                    _waitingForReleaseTimer = true;
                    _releaseTimerStartTime = Time.time;
                    ClickDelayInstances.instance.GetClickDelay(this.activeUser, this.side).SetActive(true, ClickDelay.DisplayType.Background);
                }

                if(_waitingForReleaseTimer)
                {
                    // Progress is elapsed time over _releaseTime: with _releaseTime 1 and a press
                    // 0.4 s ago, the indicator shows 0.4.
                    ClickDelayInstances.instance.GetClickDelay(this.activeUser, this.side).SetProgress((Time.time - _releaseTimerStartTime) / _releaseTime, transform.position);

                    if (this.input.buttonPressed.Contains(ButtonID.Button_ItemRight))
                    {
                        // The comparison is strictly greater, so a hold of exactly _releaseTime
                        // waits one more step; the indicator is hidden before the release call.
                        if((Time.time - _releaseTimerStartTime) > _releaseTime)
                        {
                            _waitingForReleaseTimer = false;
                            ClickDelayInstances.instance.GetClickDelay(this.activeUser, this.side).SetActive(false, ClickDelay.DisplayType.Background);
                            activeUser.Release(this.gameObject);
                        }
                    }
                    else
                    {
                        // Letting go early cancels the hold and hides the indicator without
                        // releasing.
                        _waitingForReleaseTimer = false;
                        ClickDelayInstances.instance.GetClickDelay(this.activeUser, this.side).SetActive(false, ClickDelay.DisplayType.Background);
                    }
                }
            }            
        }

        public void ReplayUpdateReplaying()
        {
            // Nothing is applied until the buffer reports a loaded frame; a ratio of 0.25 sets the
            // rotation a quarter of the way from fd1 to fd2.
            if (data.lastFrameLoaded)
            {
                this.transform.localRotation = Quaternion.Lerp(data.fd1.localRotation, data.fd2.localRotation, data.ratio);
            }
        }

        public void ReplayUpdate()
        {
        }

        public void ReplayPostUpdate()
        {
        }

        public void SaveData(long tick, long subtick)
        {
            if (this._frameDataCache == null)
            {
                this._frameDataCache = new FrameData();
            }

            this._frameDataCache.localRotation = this.transform.localRotation;

            // When SaveFrame returns true the cache is cleared, so the next call writes into a new
            // FrameData instead of the object just handed over; on false the same object is
            // reused.
            if (data.SaveFrame(tick, subtick, this._frameDataCache))
            {
                this._frameDataCache = null;
            }
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }
        #endregion

        /// <summary>
        /// The setter casts with as, so assigning an IReplayData of any other type sets data to
        /// null.
        /// </summary>
        public IReplayData replayData
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value as ReplayData<FrameData>;
            }
        }

        public string replayId
        {
            get
            {
                return this._replayId;
            }
            set
            {
                this._replayId = value;
            }
        }
        #endregion
    }
}
