/*
 * Forwards pointer, interaction, moving-object and color calls from a proxy collider to the object
 * it stands for. Start resolves movingObject (the parent when unset) and the ITargetInteractive,
 * ITargetMoveObject and IColorable components on it, sets the collider's trigger mode from
 * redirectRaycast, and registers with the ReplayManager. That registration also serves as the
 * proxy's initialised flag, so Start runs its body only once, and the active setter can call it
 * early. Pointer events are validated against the interactive target and, when redirectRaycast is
 * set, forwarded to it with highlighting. OnInteract forwards a device interaction only while
 * isRaycastAcrossProxyValid is false.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Snapping;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [AddComponentMenu("ZALRAZO/Snapping/SnappingProxy")]
    public class SnappingProxy : BaseProxy, ITargetMoveObject, ITargetDefault, IReplayable, IColorable
    {
        /// <summary>
        /// Returned by targetTypes: the proxy is offered as both a moving object and a default
        /// target.
        /// </summary>
        private List<Type> _targetTypes = new List<Type>()
            {typeof(ITargetMoveObject), typeof(ITargetDefault)};

        /// <summary>
        /// Object the proxy represents; Start falls back to the parent transform when this is left
        /// empty.
        /// </summary>
        public Transform movingObject;
        /// <summary>
        /// Both are null until Start has run, so every forwarding member below needs Start to have
        /// run and the component to exist on movingObject.
        /// </summary>
        private ITargetMoveObject _movingTarget;
        private IColorable _colorable;
        
        /// <summary>
        /// Gives each proxy a replay id at construction; Start assigns another only if this one is
        /// null.
        /// </summary>
        public SnappingProxy()
        {
            _replayId = $"_012_snappingProxy_{Guid.NewGuid().ToString()}";
        }
        
        public void SetEvents(SnappingEvent SnapEvent, SnappingEvent ReleaseEvent, SnappingEvent DestroyEvent)
        {
            _movingTarget.SetEvents(SnapEvent, ReleaseEvent, DestroyEvent);
        }

        public void CallEvents(Transform tr, SnappingSurface surface, bool snap, bool release, bool destroy)
        {
            _movingTarget.CallEvents(tr, surface, snap, release, destroy);
        }

        public void RemoveSnapEvents(params SnappingEvent[] eventsToRemove)
        {
            _movingTarget.RemoveSnapEvents(eventsToRemove);
        }

        public void RemoveReleaseEvents(params SnappingEvent[] eventsToRemove)
        {
            _movingTarget.RemoveReleaseEvents(eventsToRemove);
        }

        public void RemoveDestroyEvents(params SnappingEvent[] eventsToRemove)
        {
            _movingTarget.RemoveDestroyEvents(eventsToRemove);
        }
        
        
        public override List<Type> targetTypes
        {
            get { return _targetTypes; }
        }
        /// <summary>
        /// Always true, marking this as a proxy rather than the moving object itself.
        /// </summary>
        public bool isProxy { get { return true; } }
        
        /// <summary>
        /// Read through _movingTarget, so grabbable and canMove reflect the real moving object.
        /// </summary>
        public MovingObjectData movingObjectData { get { return _movingTarget.movingObjectData; } }
        public bool grabbable
        {
            get
            {
                return movingObjectData.grabbable;
            }
            set
            {
                movingObjectData.grabbable = value;
            }
        }
	    /// <summary>
	    /// The registration check guards against running twice, including when the active setter
	    /// has already called Start.
	    /// </summary>
	    private void Start()
	    {
	        if (!ReplayManager.instance.IsRegistered(this))
	        {
	            if (movingObject == null)
	            {
	                movingObject = this.transform.parent;
	            }
                interactiveTarget = movingObject.GetComponent<ITargetInteractive>();
	            // Without an interactive target the proxy cannot forward anything, so the
	            // component removes itself and skips registration.
	            if (isNull())
	            {
	                Debug.LogError("The interactive target is null...Removing component");
	                GameObject.Destroy(this);
	                return;
	            }

	            _movingTarget = movingObject.GetComponent<ITargetMoveObject>();
	            _colorable = movingObject.GetComponent<IColorable>();
	            if (replayId == null)
	            {
	                replayId = $"_012_snappingProxy_{Guid.NewGuid().ToString()}";
	            }

	            // Without redirection the collider becomes a trigger; with redirection it stays
	            // solid so raycasts hit it and events are forwarded.
	            if (!redirectRaycast)
	            {
	                this.GetComponent<Collider>().isTrigger = true;
	            }
	            else
	            {
	                this.GetComponent<Collider>().isTrigger = false;
	            }
	            // Registration comes last, so only a fully initialised proxy counts as registered.
	            ReplayManager.instance.Register(this);
	        }
	    }

	    /// <summary>
	    /// Runs when the component is added or reset in the editor, replacing the replay id.
	    /// </summary>
	    private void Reset()
        {
            replayId = $"_012_snappingProxy_{Guid.NewGuid().ToString()}";
        }

        public void DoUpdate()
        { 
                
        }

        /// <summary>
        /// Reads and writes the interactive target's flag; the setter first runs Start if the proxy
        /// is not registered yet, so interactiveTarget is resolved before use.
        /// </summary>
        public bool active
        {
            get
            {
                return interactiveTarget.active;
            }
            set
            {
              
                if (!ReplayManager.instance.IsRegistered(this))
                {
                    Start();
                }
                interactiveTarget.active = value;
            }
        }

        /// <summary>
        /// The Equals(null) check also catches a Unity object that was destroyed but is still
        /// referenced.
        /// </summary>
        private bool isNull()
        {
            return interactiveTarget == null || interactiveTarget.Equals(null);
        }

        public List<MonoColorStruct> currentColors
        {
            get { return _colorable.currentColors; }
            set { _colorable.currentColors = value; }
        }

        public Dictionary<int, List<ColorPickerCache>> cachedColorData
        {
            get { return _colorable.cachedColorData; }
        }

        public bool colorableActive
        {
            get
            {
                return _colorable.colorableActive;
            }
            set
            {
                _colorable.colorableActive = value;
            }
        }

        public void InitColors()
        {
            _colorable.InitColors();
        }

        public void ResetColors()
        {
            _colorable.ResetColors();
        }
        /// <summary>
        /// First checks the pointer as a moving-object interaction; only if that fails does it try
        /// a default interaction, and only while movingObjectData.canMove is true. With
        /// redirectRaycast set, a passing default check is replaced by the forwarded event's
        /// result.
        /// </summary>
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool validInteraction = false;
            if (!isNull())
            {
                validInteraction |= Target.ValidateInteraction(pointer, interactiveTarget, typeof(ITargetMoveObject), userDevice);
                if (!validInteraction)
                {
                    validInteraction |= movingObjectData.canMove && Target.ValidateInteraction(pointer, interactiveTarget, typeof(ITargetDefault), userDevice);
                    if (validInteraction && redirectRaycast)
                    {
                        validInteraction = RedirectPointerEvent(pointer, userDevice);
                    }
                }
            }

            return validInteraction;
        }
        /// <summary>
        /// Event kinds other than enter, stay and exit return false.
        /// </summary>
        public override bool RedirectPointerEvent(PointerEvent pointer, IUserDevice userDevice)
        {
            bool result = false;
            switch (pointer)
            {
                case PointerEvent.OnInteractionEnter:
                    result = OnInteractionEnter(userDevice);
                    break;
                case PointerEvent.OnInteractionStay:
                    result = OnInteractionStay(userDevice);
                    break;
                case PointerEvent.OnInteractionExit:
                    result = OnInteractionExit(userDevice);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Highlights the real target with the device's color and runs an exit validation for
        /// ITargetDefault, whose result is discarded, before forwarding enter to the target and
        /// returning its answer.
        /// </summary>
        private bool OnInteractionEnter(IUserDevice userDevice = null)
        {
            bool result = !isNull();
            if (result)
            {
                NotifyManager.highlight.On(this.interactiveTarget.gameObject, userDevice.highlightColor);
                Target.ValidateInteraction(PointerEvent.OnInteractionExit, interactiveTarget, typeof(ITargetDefault), userDevice);
                result = interactiveTarget.OnPointer(PointerEvent.OnInteractionEnter, userDevice);
            }

            return result;
        }

        /// <summary>
        /// Forwards stay unchanged and returns the target's answer, or false when there is no
        /// target.
        /// </summary>
        private bool OnInteractionStay(IUserDevice userDevice = null)
        {
            bool result = !isNull();
            if (result)
            {
                result = interactiveTarget.OnPointer(PointerEvent.OnInteractionStay, userDevice);

            }
            return result;
        }

        /// <summary>
        /// Mirrors OnInteractionEnter: clears the highlight and runs an enter validation for
        /// ITargetDefault, whose result is discarded, then forwards exit.
        /// </summary>
        private bool OnInteractionExit(IUserDevice userDevice = null)
        {
            bool result = !isNull();
            if (result)
            {
                NotifyManager.highlight.Off(this.interactiveTarget.gameObject);
                Target.ValidateInteraction(PointerEvent.OnInteractionEnter, interactiveTarget, typeof(ITargetDefault), userDevice);
                result = interactiveTarget.OnPointer(PointerEvent.OnInteractionExit, userDevice);
            }
            return result;
        }

        /// <summary>
        /// The device must pass either the moving-object check (only while canMove is true) or the
        /// default check; even then the call is forwarded only when isRaycastAcrossProxyValid is
        /// false.
        /// </summary>
        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (!isNull())
            {
                bool result = false;
                result |= movingObjectData.canMove && Target.ValidateDevice(interactiveTarget, typeof(ITargetMoveObject),
                              userDevice);
                result |= Target.ValidateDevice(interactiveTarget, typeof(ITargetDefault),
                              userDevice);
                if (result && !isRaycastAcrossProxyValid)
                {
                    interactiveTarget.OnInteract(userDevice);
                }   
            }
        }
        
        /// <summary>
        /// Replay hooks do nothing for the proxy.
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
        /// Reads always return null, and assigned values are ignored.
        /// </summary>
        public IReplayData replayData
        {
            get { return null; }
            set { }
        }

        [SerializeField] private string _replayId;

        public string replayId
        {
            get { return _replayId; }
            set
            {
                _replayId = value;
            }
        }
        Transform IGameObject.transform
        {
            get { return this.transform; }
        }

        GameObject IGameObject.gameObject
        {
            get { return this.gameObject; }
        }

        bool IGameObject.enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
    }
}
