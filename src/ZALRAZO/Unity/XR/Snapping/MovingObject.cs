using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALRAZO.Utils;
using System.Diagnostics;
using ZALRAZO.Utils.Log;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Use this class instead of <seealso cref="MovingTransform"/> <br/>
    /// This class allow selection/moving in XR
    /// It is an ITargetDefault too: the hands' pointing devices (DeviceDefault) find it and take it
    /// with Handle (GrabObjectWithDeviceDefault).
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SnappingSettings))]
    [AddComponentMenu("ZALRAZO/Target/MovingObject [ITargetMoveObject]")]
    public class MovingObject : MonoBehaviour,
        ITargetMoveObject, ITargetDefault, IColorable
    {
        #region Elements
        /// <summary>
        /// Call on SnapAction => <br/>
        /// transform | surface
        /// </summary>
        public SnappingEvent OnSnapEvent;
        /// <summary>
        /// Call on ReleaseAction => <br/>
        /// transform | surface
        /// </summary>
        public SnappingEvent OnReleaseEvent;
        /// <summary>
        /// Call on DestroyAction => <br/>
        /// transform | surface
        /// </summary>
        public SnappingEvent OnDestroyEvent;
        /// <summary>
        /// Call method when grap all possibilty <br/>
        /// result = ObjectMoved
        /// </summary>
        public ObjectEvent OnGrabEvent;

        [SerializeField] protected bool _active = true;
        [SerializeField] protected MovingObjectData _movingObjectData;
        /// <summary>
        /// Holds the transform captured at grab time and is created in Start.
        /// </summary>
        protected TransformData _initialData;
        /// <summary>
        /// If we want to change color, if we need color dictionary in the parent, if we need 
        /// </summary>
        [SerializeField] private bool _colorableActive = false;
        /// <summary>
        /// Current list of materials and the origin color
        /// </summary>
        public List<MonoColorStruct> currentColors { get; set; }
        /// <summary>
        /// In case where we need to switch the color to a precus material
        /// </summary>
        public Dictionary<int, List<ColorPickerCache>> cachedColorData { get; private set; }
        #endregion

        #region Events Elements
        /// <summary>
        /// Add event to the flow
        /// </summary>
        public void SetEvents(SnappingEvent SnapEvent, SnappingEvent ReleaseEvent, SnappingEvent DestroyEvent)
        {
            // Handlers are appended, so calling this twice subscribes them twice and each event
            // then fires them twice.
            OnSnapEvent += SnapEvent;
            OnReleaseEvent += ReleaseEvent;
            OnDestroyEvent += DestroyEvent;
        }
        /// <summary>
        /// Execute or not snapping and surface events
        /// </summary>
        public void CallEvents(Transform tr, SnappingSurface surface, bool snap, bool release, bool destroy)
        {
            // Events fire in the fixed order snap, release, destroy, and an event with no handlers
            // is skipped.
            if (snap && this.OnSnapEvent != null)
                this.OnSnapEvent(tr, surface);
            if (release && this.OnReleaseEvent != null)
                this.OnReleaseEvent(tr, surface);
            if (destroy && this.OnDestroyEvent != null)
                this.OnDestroyEvent(tr, surface);
        }
        /// <summary>
        /// Remove event to the pipe
        /// </summary>
        public void RemoveSnapEvents(params SnappingEvent[] eventsToRemove)
        {
            // Removing a handler that was never added leaves the event unchanged.
            if (this.OnSnapEvent != null && eventsToRemove != null)
                for (int i = 0; i < eventsToRemove.Length; i++)
                    this.OnSnapEvent -= eventsToRemove[i];
        }
        /// <summary>
        /// Remove event to the pipe
        /// </summary>
        public void RemoveReleaseEvents(params SnappingEvent[] eventsToRemove)
        {
            if (this.OnReleaseEvent != null && eventsToRemove != null)
                for (int i = 0; i < eventsToRemove.Length; i++)
                    this.OnReleaseEvent -= eventsToRemove[i];
        }
        /// <summary>
        /// Remove event to the pipe
        /// </summary>
        public void RemoveDestroyEvents(params SnappingEvent[] eventsToRemove)
        {
            if (this.OnDestroyEvent != null && eventsToRemove != null)
                for (int i = 0; i < eventsToRemove.Length; i++)
                    this.OnDestroyEvent -= eventsToRemove[i];
        }
        #endregion

        public MovingObjectData movingObjectData
        {
            get
            {
                return _movingObjectData;
            }
        }

        public bool grabbable
        {
            get
            {
                return _movingObjectData.grabbable;
            }
            set
            {
                _movingObjectData.grabbable = value;
            }
        }

        public bool isProxy => false;


        public virtual void Start()
        {
            _initialData = new TransformData();
            // A serialized MovingObjectData is kept, and one is created only when none was
            // assigned. Overrides of Start should call this base so both fields are set.
            if (_movingObjectData == null)
                _movingObjectData = new MovingObjectData();
        }
        public virtual void DoUpdate() { }
        #region IColorable

        public bool colorableActive
        {
            get
            {
                return _colorableActive;
            }
            set
            {
                _colorableActive = value;
            }
        }

        /// <summary>
        /// Load all shaders models for UI change
        /// </summary>
        public void InitColors()
        {
            // Built once, and later calls keep the first cache.
            if (cachedColorData == null)
                cachedColorData = ColorPickerCache.SetupCache(this);
        }
        /// <summary>
        /// Reset the color to the origin previous value
        /// </summary>
        public void ResetColors()
        {
            // Requires InitColors to have run first, because cachedColorData stays null until
            // then.
            foreach (var kvp in cachedColorData)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                    kvp.Value[i].material.color = kvp.Value[i].color;
            }
        }
        #endregion
        #region ITargetInteractive
        public virtual bool active
        {
            get
            {
                return this._active;
            }
            set
            {
                _active = value;
            }
        }

        public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool res = false;
            res |= Target.ValidateInteraction(pointer, this, typeof(ITargetMoveObject), userDevice);
            // The default-target interaction is tried only when the object-move check failed and
            // the object may move.
            if (!res && movingObjectData.canMove)
                res |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return res;
        }

        /// <summary>
        /// Allow ZALRAZO to use the click as it was the trigger 
        /// </summary>
        /// <param name="userDevice"></param>
        public virtual void OnInteract(IUserDevice userDevice)
        {
            // A press that the default grab path does not claim is treated as a release attempt.
            if (!GrabObjectWithDeviceDefault(userDevice))
                ReleaseGrabedObject(userDevice);
        }

        /// <summary>
        /// Allow to controller to grab <see cref="SnappingObject"/>
        /// </summary>
        /// <param name="userDevice"></param>
        protected bool GrabObjectWithDeviceDefault(IUserDevice userDevice, bool? input = null)
        {
            bool res = false;
            if (movingObjectData.canMove && Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // && binds before ||, so a true input forces the grab, and a false or null input
                // falls back to checking buttonDown for ButtonID.Handle.
                bool handleButtonPressed = input != null && (bool)input 
                    || userDevice.input.buttonDown.Contains(ButtonID.Handle); //Input of Move
                if (handleButtonPressed)
                    GrabObjectInternal(userDevice);

                // True whenever the device is valid for a movable object, even if no grab
                // happened, so OnInteract then skips the release.
                res = true;
            }
            return res;
        }

        protected void GrabObjectInternal(IUserDevice userDevice)
        {
            //Start logs if needed
            if(!SnappingOptions.instance.loggersStarted)
                SnappingOptions.instance.StartLoggers();

            //Selection take 1s by default
            if(SnappingOptions.instance.complexityManager != null)
                SnappingOptions.instance.complexityManager.ValidateComplexityObject(transform, value: 1, Logs.ComplexityType.selection, message: "Sélection d'un objet pour déplacement");

            //Call select event
            if (OnGrabEvent != null)
                OnGrabEvent(this);

            //Save original data
            if (_initialData != null && movingObjectData.restoreTransformOnRelease)
                _initialData.CopyFrom(transform);
            // The transform is saved above, before DeviceSnapping.Grab, so a later release
            // restores the state from before this grab. _initialData stays null until Start runs,
            // and then nothing is saved.
            DeviceSnapping.Grab(this, OnSnapEvent, OnReleaseEvent, OnDestroyEvent, userDevice.side);
        }

        protected bool ReleaseGrabedObject(IUserDevice userDevice)
        {
            bool res = false;
            if (Target.ValidateDevice(this, typeof(ITargetMoveObject), userDevice))
            {
                // Release needs Trigger in buttonPressed, while the grab checks Handle in
                // buttonDown. The restore below runs before any destroy.
                if (userDevice.input.buttonPressed.Contains(ButtonID.Trigger))
                {
                    //Restore default position
                    if (_initialData != null && movingObjectData.restoreTransformOnRelease)
                    {
                        // The parent is restored first because the local position, rotation and
                        // scale that follow are relative to it.
                        transform.SetParent(_initialData.parent);
                        transform.localPosition = _initialData.localPosition;
                        transform.localRotation = _initialData.localRotation;
                        transform.localScale = _initialData.localScale;
                    }

                    //Destroy if allowed
                    if (movingObjectData.destroyTransformOnRelease && MovingObjectData.IsReleaseDestroyAllowed(this))
                    {
                        SnappingOptions.Destroy(this);
                    }
                }
                // Reports the device as handled even when the Trigger was not held.
                res = true;
            }
            return res;
        }
        #endregion
        #region Internal Functions 

        static ZALRAZO.Utils.Log.ILogger _logger;
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Resolved lazily. When no ILogging implementation is registered it stays null and
                // the lookup is retried on the next access.
                if (_logger == null)
                {
                    var logc = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if (logc != null)
                        _logger = logc.Get("UnityLogger", "SNAPPING");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods, arguments included, are removed at compile time unless
        /// DEBUG_SNAPPING is defined.
        /// </summary>
        [Conditional("DEBUG_SNAPPING")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_SNAPPING")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_SNAPPING")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
