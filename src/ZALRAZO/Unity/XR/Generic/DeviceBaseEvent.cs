/*
 * A generic device for targets of type T that raises Unity events on button presses. While
 * recording, it raycasts for T unless the target is locked, and clears the target when the
 * targeter is not ready. During replay it restores the target from the saved ids. ReplayUpdate
 * calls OnInteract on the target and then invokes OnActionDown on an action press and
 * OnReleaseDown on a grab press, passing this device. The replay members are virtual, so
 * subclasses can replace single steps.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR.Generic
{
    public abstract class DeviceBaseEvent<T> : DeviceBase, IReplayable
        where T : ITargetInteractive
    {
        [HeaderAttribute("Unity Events")]
        public UnityEvents.OnInteractType OnActionDown;
        public UnityEvents.OnInteractType OnReleaseDown;

        [HeaderAttribute("Attributes")]
        [SerializeField]
        private Color _highlightColor = Color.Selected;

        private T _target;

        /// <summary>
        /// Uses typeof(T), so a subclass bound to ITargetDefault lists only that type.
        /// </summary>
        public override List<Type> targetTypes
        {
            get {
                if(_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(T));
                }

                return _targetTypes;
            }
        }

        protected override void ClearTargets()
        {
            target = default(T);
        }

        public T target
        {
            get
            {
                return _target;
            }

            set
            {
                // ReferenceEquals compares identity, because == is not available on an
                // unconstrained type parameter. The event order matches the other devices: Out to
                // the old target, then In to the new one, or Stay when the target is unchanged.
                if(!ReferenceEquals(_target, value))
                {
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Out, this))
                    {
                        activeTargets.Remove(_target);
                        NotifyManager.highlight.Off(_target.gameObject);
                    }

                    _target = value;
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.In, this))
                    {
                        activeTargets.Add(_target);
                        NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true);
                    }
                }
                else
                {
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Stay, this))
                    {
                    }
                }
            }
        }

        public override Color highlightColor
        {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        /// <summary>
        /// Reused across saves until SaveFrame returns true, then replaced on the next save.
        /// </summary>
        private FrameData _frameDataCache;

        protected virtual void Start()
        {
            ReplayManager.GetOrCreateInstance().Register(this);
        }

        protected virtual void Reset()
        {
            GenerateReplayId();
        }

        #region IReplayable implementation
        public virtual void ReplayAwake() { }
        public virtual void ReplayPreUpdate() { }

        public virtual void ReplayUpdateRecording()
        {
            if (targeterReady)
            {
                if(targetLocked){                
                }else
                {
                    target = this.RaycastWith<T>();
                }
            }else
            {
                target = default(T);
            }
        }

        public virtual void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                target = ReplayManager.instance.GetReplayObjectComponent<T>(data.fd1.target);
            }
        }

        public virtual void ReplayUpdate()
        {
            if (targeterReady)
            {
                if(target != null)
                    target.OnInteract(this);
                bool actionDown = input.buttonDown.Contains(ButtonID.action);
                // Reads the grab button's press, not its release. If both buttons are pressed in
                // the same frame, OnActionDown is invoked before OnReleaseDown.
                bool releaseDown = input.buttonDown.Contains(ButtonID.grab);
                if (actionDown)
                    OnActionDown.Invoke(this);
                if (releaseDown)
                    OnReleaseDown.Invoke(this);
            }
        }

        public virtual void ReplayPostUpdate() { }

        public virtual void SaveData(long tick, long subtick)
        {
            if (_frameDataCache == null) _frameDataCache = new FrameData();
            _frameDataCache.target = ReplayManager.instance.GetReplayUniqueId(target);
            if (data.SaveFrame(tick, subtick, _frameDataCache))
            {
                _frameDataCache = null;
            }
        }

        public virtual void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        /// <summary>
        /// Protected so subclasses can see it. Equality and hash depend only on the target id.
        /// </summary>
        protected class FrameData
        {
            public string target;
            public override bool Equals(object obj)
            {
                bool ret = obj is FrameData;
                if (ret && target != (obj as FrameData).target) { ret = false; }
                
                return ret;
            }
            public override int GetHashCode()
            {
                int hash = 13;
                // A null target id hashes as 0, as Equals accepts it.
                hash = (hash * 7) + (target == null ? 0 : target.GetHashCode());
                return hash;
            }
            public override string ToString()
            {
                return string.Format("{0} {1}: {2}", 
                    ReplayManager.prefix, 
                    typeof(T).Name,
                    target);
            }
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();

        public virtual IReplayData replayData
        {
            get
            {
                return data;
            }

            set
            {
                data = value as ReplayData<FrameData>;
            }
        }

        public virtual string replayId
        {
            get
            {
                return _replayId;
            }

            set
            {
                _replayId = value;
            }
        }
        #endregion
    }

}
