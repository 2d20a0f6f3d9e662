/*
 * Stands in for a special snapping target that lives on another object, usually the parent, and
 * forwards pointer, interaction and snapping calls to it. Awake resolves that target once; if it
 * is missing, the proxy removes itself, so the later members can assume it was found. Pointer
 * enter and exit also switch the target's highlight on and off around the forwarded event. The
 * proxy registers with the replay system under a GUID-based id, but its replay hooks are empty and
 * it provides no replay data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [AddComponentMenu("ZALRAZO/Snapping/SpecialSnappingProxy")]
    public class SpecialSnappingProxy : BaseProxy, ISpecialSnappingTarget, IReplayable, ITargetInteractive, IUserTarget, IGameObject, IActivable
    {
        /// <summary>
        /// Reports to the base proxy that this proxy serves ITargetMoveObject targets.
        /// </summary>
        private List<Type> _targetTypes = new List<Type>()
        {
            typeof(ITargetMoveObject)
        };
        public override List<Type> targetTypes { get { return _targetTypes; } }

        public Transform specialObject;
        private ISpecialSnappingTarget _specialTarget;

        public virtual void Awake()
        {
            if (specialObject == null)
            {
                // Without an explicit assignment the parent is treated as the special object.
                specialObject = transform.parent;
            }

            interactiveTarget = specialObject.GetComponent<ISpecialSnappingTarget>();

            if (interactiveTarget == null)
            {
                Debug.LogError("The interactive target is null...Removing component");
                // Destroying the component here stops Start from registering a proxy that has
                // nothing to forward to.
                Destroy(this);
                return;
            }

            // Looked up again into a field of the interface type so the ISpecialSnappingTarget
            // members below can call it directly.
            _specialTarget = specialObject.GetComponent<ISpecialSnappingTarget>();
        }


        [SerializeField] private string _replayId = "_012_specialSnappingProxy_" + System.Guid.NewGuid().ToString();

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so each instance
        /// gets its own id.
        /// </summary>
        private void Reset()
        {
            replayId = "_012_specialSnappingProxy_" + System.Guid.NewGuid().ToString();
        }


        private void Start()
        {
            // Regenerates the id if it is still null before registration, so the replay manager is
            // never given a null id.
            if (replayId == null)
            {
                replayId = "_012_specialSnappingProxy_" + System.Guid.NewGuid().ToString();
            }

            ReplayManager.GetOrCreateInstance().Register(this);
        }

        #region Activable
        /// <summary>
        /// Active state belongs to the forwarded target; the proxy keeps none of its own.
        /// </summary>
        public bool active
        {
            get { return interactiveTarget.active; }
            set { interactiveTarget.active = value; }
        }

        /// <summary>
        /// Recursively toggles every Collider on the given transform and all its descendants; the
        /// parameter hides the component's own transform.
        /// </summary>
        public void SetCollidersActive(bool value, Transform transform)
        {
            Collider[] colliders = transform.GetComponents<Collider>();

            if (colliders != null)
            {
                for (int i = 0; i < colliders.Length; i++)
                {
                    colliders[i].enabled = value;
                }
            }

            if (transform.childCount > 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    SetCollidersActive(value, transform.GetChild(i));
                }
            }
        }

        private bool isNull()
        {
            // For UnityEngine.Object targets, Equals(null) is also true once the object is
            // destroyed, which a plain null check on the interface would miss.
            return interactiveTarget == null || interactiveTarget.Equals(null);
        }
        #endregion

        #region ITarget implementation
        public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            return RedirectPointerEvent(pointer, userDevice);
        }

        /// <summary>
        /// Events other than enter, stay and exit, or a missing target, return false.
        /// </summary>
        public override bool RedirectPointerEvent(PointerEvent pointer, IUserDevice userDevice)
        {
            bool echo = false;

            if (!isNull())
            { 
                switch (pointer)
                {
                    case PointerEvent.enter:
                        echo = OnInteractionEnter(userDevice);
                        break;
                    case PointerEvent.stay:
                        echo = OnInteractionStay(userDevice);
                        break;
                    case PointerEvent.exit:
                        echo = OnInteractionExit(userDevice);
                        break;
                }
            }

            return echo;
        }

        private bool OnInteractionEnter(IUserDevice userDevice = null)
        {
            // The highlight is applied to the target's GameObject in the device's color before the
            // event is forwarded.
            NotifyManager.highlight.On(this.interactiveTarget.gameObject, userDevice.highlightColor);

            return this.interactiveTarget.OnPointer(PointerEvent.enter, userDevice);
        }

        private bool OnInteractionStay(IUserDevice userDevice = null)
        {
            return this.interactiveTarget.OnPointer(PointerEvent.stay, userDevice);
        }

        private bool OnInteractionExit(IUserDevice userDevice = null)
        {
            // Exit clears the highlight before the target handles the event.
            NotifyManager.highlight.Off(this.interactiveTarget.gameObject);

            return this.interactiveTarget.OnPointer(PointerEvent.exit, userDevice);
        }

        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (!isNull())
            {
                interactiveTarget.OnInteract(userDevice);
            }
        }
        #endregion

        #region ISpecialSnappingTarget interface

        public void Highlight(bool value)
        {
            _specialTarget.Highlight(value);
        }

        /// <summary>
        /// Both the target's own rule and the active flag must allow the move; the target is asked
        /// first.
        /// </summary>
        public bool isAllowed(ITargetMoveObject target)
        {
            return _specialTarget.isAllowed(target) && active;
        }

        public void DoAction(ITargetMoveObject target, RaycastHit hit, Side side)
        {
            _specialTarget.DoAction(target, hit, side);
        }

        public void UpdateHit(ITargetMoveObject target, RaycastHit hit, Side side)
        {
            _specialTarget.UpdateHit(target, hit, side);
        }

        public void ExitSpecialTarget(ITargetMoveObject target)
        {
            _specialTarget.ExitSpecialTarget(target);
        }
        #endregion

        #region IReplayable
        /// <summary>
        /// Replay hooks do nothing: this proxy records and restores no state.
        /// </summary>
        public void ReplayAwake()
        {
        }

        public void ReplayPreUpdate()
        {
        }

        public void ReplayUpdateRecording()
        {
        }

        public void ReplayUpdateReplaying()
        {
        }

        public void ReplayUpdate()
        {
        }

        public void ReplayPostUpdate()
        {
        }

        public void SaveData(long tick, long subtick)
        {
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
        }

        /// <summary>
        /// No replay data exists; assignments are discarded.
        /// </summary>
        public IReplayData replayData
        {
            get { return null; }
            set { }
        }

        public string replayId
        {
            get { return _replayId; }
            set { _replayId = value; }
        }
        #endregion

        #region IGameObject interface.
        Transform IGameObject.transform
        {
            get { return transform; }
        }
        GameObject IGameObject.gameObject
        {
            get { return gameObject; }
        }
        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
        #endregion
    }
}
