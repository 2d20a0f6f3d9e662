/*
 * A device that points at ITargetDefault objects and takes part in recording and replay. While
 * recording, each replay update raycasts for a target unless the target is locked, and clears it
 * when the targeter is not ready. The target setter sends Out, In and Stay pointer events, keeps
 * activeTargets in step and switches highlights. During replay the target is looked up again from
 * the unique id stored in the loaded frame. In both modes, ReplayUpdate passes an interact call to
 * the current target while the targeter is ready, and SaveData stores that target's id for each
 * tick.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Default (DeviceDefault)")]
    public class DeviceDefault : DeviceBase, IReplayable
    {
        private ITargetDefault _target;

        /// <summary>
        /// Built on first read and cached in the base field _targetTypes, so later reads return the
        /// same list.
        /// </summary>
        public override List<Type> targetTypes
        {
            get {
                if(_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetDefault));
                }

                return _targetTypes;
            }
        }

        /// <summary>
        /// Goes through the setter so the old target still gets its Out event and loses its
        /// highlight.
        /// </summary>
        protected override void ClearTargets()
        {
            target = null;
        }

        public ITargetDefault target
        {
            get
            {
                return _target;
            }

            // On a change, the old target is sent Out first and the new one In afterwards. Each
            // target is removed from or added to activeTargets, and unhighlighted or highlighted,
            // only when its OnPointer returns true. Targets for which IsDestroyed is true get no
            // event. Assigning the current target again sends Stay instead.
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
                    // The return value of Stay is not used.
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Stay, this))
                    {
                    }
                }
            }
        }

        public override Highlight.Color highlightColor
        {
            // Returning selected highlight color because the fact that DeviceDefault only allows ITargetDefault targeting masks any highlightColor input   
            get { return Highlight.Color.Selected; }
            // Assignments are ignored, so the color is always Selected.
            set { }
        }

        #region IReplayable implementation
        /// <summary>
        /// Reused across SaveData calls until SaveFrame returns true. After that it is dropped and
        /// a new instance is created on the next save.
        /// </summary>
        private FrameData _frameDataCache;

        /// <summary>
        /// GetOrCreateInstance means registration does not depend on a manager already being in the
        /// scene.
        /// </summary>
        void Start()
        {
            ReplayManager.GetOrCreateInstance().Register(this);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so each new
        /// component gets its own replay id.
        /// </summary>
        public void Reset()
        {
            GenerateReplayId();
        }

        public void ReplayAwake() { }
        public void ReplayPreUpdate() { }

        /// <summary>
        /// A locked target is kept as it is. A targeter that is not ready clears the target, which
        /// sends Out to the old target.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            if (targeterReady)
            {
                if (targetLocked) { }
                else
                {
                    target = this.RaycastWith<ITargetDefault>();
                }
            }
            else
            {
                target = null;
            }
        }

        /// <summary>
        /// Only acts when the last LoadFrame flagged a loaded frame. The stored id in fd1 is turned
        /// back into a component in the scene.
        /// </summary>
        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded)
            {
                target = ReplayManager.instance.GetReplayObjectComponent<ITargetDefault>(data.fd1.target);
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
        /// Stores the replay id of the current target rather than the object itself, so the frame
        /// can be resolved again during replay.
        /// </summary>
        public void SaveData(long tick, long subtick)
        {
            if (_frameDataCache == null) _frameDataCache = new FrameData();
            _frameDataCache.target = ReplayManager.instance.GetReplayUniqueId(target);
            if (data.SaveFrame(tick, subtick, _frameDataCache))
            {
                _frameDataCache = null;
            }
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        private class FrameData
        {
            public string target;

            /// <summary>
            /// Two frames are equal when their target ids match, and two null ids also count as
            /// equal.
            /// </summary>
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
                return string.Format("{0} ITargetDefault: {1}",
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
