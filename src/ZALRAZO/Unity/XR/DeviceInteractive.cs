/*
 * A device that targets ITargetInteractive objects for one hand side. It copies the click and grab
 * state of the user's device on that side, and raycasts only while that device has no active
 * targets of its own. The target setter sends Out, In and Stay pointer events, keeps activeTargets
 * in step and uses the target's own highlight color when it has one. Replay hooks save the target
 * id for each tick and restore it from loaded frames. ReplayUpdate calls OnInteract on the current
 * target while the targeter is ready.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Interactive (DeviceInteractive)")]
    public class DeviceInteractive : DeviceBase, IReplayable
    {
        private ITargetInteractive _target;
        /// <summary>
        /// Copied to the base class's side in Start, and used to look up the user's device for that
        /// hand.
        /// </summary>
        public Side side;

        /// <summary>
        /// The device returned on the previous recording update, used to notice when the device
        /// changes.
        /// </summary>
        private IUserDevice previousDevice;

        public override List<Type> targetTypes
        {
            get {
                if(_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetInteractive));
                }

                return _targetTypes;
            }
        }

        protected override void ClearTargets()
        {
            target = null;
        }

        public ITargetInteractive target
        {
            get
            {
                return _target;
            }

            set
            {
                if(_target != value)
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

        public override Highlight.Color highlightColor
        {
            get {
                // Uses the target's own color if it implements IHighlight, and HandlerReady
                // otherwise. The setter assigns _target before highlighting, so the new target's
                // color is the one used.
                if (_target != null && _target is IHighlight)
                {
                    return (_target as IHighlight).highlightColor;
                }
                else
                    return Highlight.Color.HandlerReady;
            }
            set {
                Debug.Log("Not implemented");
            }
        }

        #region IReplayable implementation

        /// <summary>
        /// Finds the user in the parent objects and turns off click and grab gizmo drawing.
        /// </summary>
        void Start()
        {
            base.side = side;
            ReplayManager.instance.Register(this);
            this.activeUser = GetComponentInParent<IUser>();
			this.gizmoSettings.drawClick = false;
			this.gizmoSettings.drawGrab = false;
        }

        public void Reset()
        {
            GenerateReplayId();
        }

        public void ReplayAwake() { }
        public void ReplayPreUpdate() { }

        public void ReplayUpdateRecording()
        {
            // Nothing changes unless the targeter is ready, input is active and the target is not
            // locked.
            if (targeterReady && this.input.active && targetLocked == false)
            {
                IUserDevice device = this.activeUser.GetDevice(side);
                if(device != null){
                    // The active flags and the state are copied from the user's device, so this
                    // device mirrors its click and grab.
                    this.click.active = device.click.active;
                    this.grab.active = device.grab.active;
                    device.click.CopyTo(this.click);
                    device.grab.CopyTo(this.grab);
                }

                // A raycast happens only if the device is the same as last update and is either
                // null or has no active targets. For example, if the device holds one active
                // target, the target is cleared. Changing device also clears the target, and the
                // first update after a change never picks one.
                if(device == previousDevice){
                    if (device == null || device.activeTargets.Count == 0)
                    {
                        target = this.RaycastWith<ITargetInteractive>(null, true, false);
                    }else{
                        target = null;
                    }
                }else{
                    target = null;
                }

                previousDevice = device;
            }
        }

        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                target = ReplayManager.instance.GetReplayObjectComponent<ITargetInteractive>(data.fd1.target);
            }
        }

        public void ReplayUpdate()
        {
            if (targeterReady)
            {
                if (target != null)
                    target.OnInteract(this);
            }
        }

        public void ReplayPostUpdate() { }

        /// <summary>
        /// Stores the current target's unique id for this tick in a new FrameData.
        /// </summary>
        public void SaveData(long tick, long subtick)
        {
            FrameData newFrameData = new FrameData();
            newFrameData.target = ReplayManager.instance.GetReplayUniqueId(target);
            data.SaveFrame(tick, subtick, newFrameData);
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        private class FrameData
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
                return string.Format("{0} interactiveObject: {1}",
                    ReplayManager.prefix,
                    target);
            }
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();

        public IReplayData replayData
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

        public string replayId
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
