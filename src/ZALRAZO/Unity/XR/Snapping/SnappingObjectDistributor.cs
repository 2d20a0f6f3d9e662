/*
 * Spawns copies of a prefab into a user's hand and takes matching objects back for deletion. When
 * a device presses Button1 on the distributor, OnInteractBase instantiates the prefab, stores it
 * as that hand's last spawned object, attaches it to the device through DeviceSnapping.Grab and
 * records it with the distributor manager. When a held object whose SnappingSettings guid equals
 * prefabGUID is brought back, isAllowed and UpdateHit accept and preview the drop, and DoAction
 * passes it to DestroySpawnedItemFromDeviceSnapping, which shrinks it into the distributor before
 * destroying it. Start must run before any interaction, because it creates _initialData and
 * registers with the replay and distributor managers.
 */
using System;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Snapping;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [DisallowMultipleComponent]
    public abstract class SnappingObjectDistributor : MonoBehaviour, ITargetDefault, ISpecialSnappingTarget, IReplayable
    {
        /// <summary>
        /// Raised after the spawned object's own snap events in OnSnapLeftInternal and
        /// OnSnapRightInternal, and passed directly as the snap callback for objects grabbed
        /// through GrabSpawnedObject.
        /// </summary>
        public SnappingEvent OnSnapSpawnedObject;
        public SnappingEvent OnReleaseSpawnedObject;
        /// <summary>
        /// Raised when the shrink animation starts, about 1.5 seconds before the object is
        /// destroyed.
        /// </summary>
        public SnappingEvent OnDestroySpawnedObject;
        public SnappingTargetEvent OnSpawnObject;
        public string distributorGUID = Guid.NewGuid().ToString();
        public GameObject prefab;
        /// <summary>
        /// Caches the prefab's SnappingSettings on first read; if the prefab has none, it logs an
        /// error and returns a newly generated GUID on every read, which a target's guid will not
        /// equal in practice.
        /// </summary>
        public string prefabGUID
        {
            get
            {
                if (_settings == null)
                {
                    _settings = prefab.GetComponent<SnappingSettings>();
                    if (_settings != null)
                    {
                        return _settings.guid;
                    }
                    else
                    {
                        Debug.LogError("Unable to find the snapping settings");
                        return Guid.NewGuid().ToString();
                    }
                }
                else
                {
                    return _settings.guid;
                }
            }
        }

        /// <summary>
        /// One slot per hand: each new spawn on a hand overwrites its slot, and the snap callbacks
        /// for that hand read it.
        /// </summary>
        [NonSerialized] private GameObject _lastLeftSpawnedGameObject;
        [NonSerialized] private GameObject _lastRightSpawnedGameObject;
        /// <summary>
        /// Names the clone after the prefab so it lacks Unity's "(Clone)" suffix; for any side
        /// other than Left or Right it instantiates nothing and returns null.
        /// </summary>
        private GameObject InstantiatePrefab(Side side, GameObject prefab)
        {
            switch (side)
            {
                case Side.Left:
                {
                    _lastLeftSpawnedGameObject = GameObject.Instantiate(prefab);
                    _lastLeftSpawnedGameObject.name = prefab.name;
                    return _lastLeftSpawnedGameObject;
                }
                case Side.Right:
                {
                    _lastRightSpawnedGameObject = GameObject.Instantiate(prefab);
                    _lastRightSpawnedGameObject.name = prefab.name;
                    return _lastRightSpawnedGameObject;
                }
                default: return null;
            }
        }
        
        /// <summary>
        /// Returns null until the prefab has been spawned on that side.
        /// </summary>
        public GameObject GetLastSpawnedObject(Side side)
        {
            switch (side)
            {
                case Side.Left:
                {
                    return _lastLeftSpawnedGameObject;
                }
                case Side.Right:
                {
                    return _lastRightSpawnedGameObject;
                }
                default: return null;
            }
        }
        /// <summary>
        /// Gates UpdateHit, isAllowed and DoAction, so when false no object can be returned here.
        /// </summary>
        public bool canDeleteElements = true;
        /// <summary>
        /// When true, only objects recorded with the distributor manager are accepted, and deleting
        /// one removes its record; when false, any object with the matching guid is accepted.
        /// </summary>
        public bool deleteOnlySpawnedObjects = true;
        [Validator.Optional] public AudioClip deleteClip;

        /// <summary>
        /// Local-space point where returned objects are placed, converted with TransformPoint.
        /// </summary>
        [SerializeField] private Vector3 _anchor;
        /// <summary>
        /// Created in Start and filled on each spawn with the new object's transform and this
        /// distributor as parent.
        /// </summary>
        protected TransformData _initialData;
        private SnappingSettings _settings;
        
        /// <summary>
        /// Runs when the component is added or reset in the editor, giving each distributor its own
        /// replay id.
        /// </summary>
        private void Reset()
        {
            replayId = $"_012_snappingObjectDistributor__{Guid.NewGuid().ToString()}";
        }

        public virtual void Start()
        {
            _initialData = new TransformData();
            
            if (prefab != null)
            {
                _settings = prefab.GetComponent<SnappingSettings>();
            }

            if (replayId == null)
            {
                replayId = $"_012_snappingObjectDistributor__{Guid.NewGuid().ToString()}";
            }
            ReplayManager.GetOrCreateInstance().Register(this);

            // Registration lets the manager keep the per-distributor instance records used by
            // AddNewInstance, ContainsInstance and RemoveInstance.
            SnappingOptions.instance.distributorManager.RegisterDistributor(this);
        }

        public ZALRAZO.Unity.XR.Highlight.Color highlightColor = ZALRAZO.Unity.XR.Highlight.Color.Yellow;
        public void Highlight(bool value)
        {
            if (value)
            {
                NotifyManager.highlight.On(this.gameObject, highlightColor);
            }
            else
            {
                NotifyManager.highlight.Off(this.gameObject);
            }
        }

        /// <summary>
        /// Previews a return: a matching, accepted target is moved to the anchor with the
        /// distributor's rotation, and the hand's visual target follows. Example: with _anchor (0,
        /// 0.2, 0) and an unscaled, unrotated distributor at (1, 0, 0), the target goes to (1, 0.2,
        /// 0).
        /// </summary>
        public virtual void UpdateHit(ITargetMoveObject target, RaycastHit hit, Side side)
        {
            if (canDeleteElements && target.transform.GetComponent<SnappingSettings>().guid == prefabGUID)
            {
                if (isTargetAllowed(target))
                {
                    target.transform.position = transform.TransformPoint(_anchor);
                    target.transform.rotation = transform.rotation;
                    SnappingOptions.GetVisualTarget(side).transform.position = target.transform.position;
                }
            }
        }

        public virtual void ExitSpecialTarget(ITargetMoveObject target)
        {
            
        }

        /// <summary>
        /// Requires deletion enabled, a guid equal to prefabGUID, isTargetAllowed and active; any
        /// failed check gives false.
        /// </summary>
        public virtual bool isAllowed(ITargetMoveObject target)
        {
            bool isAllowed = false;
            if (canDeleteElements)
            {
                if (target.transform.GetComponent<SnappingSettings>().guid == prefabGUID)
                {
                    isAllowed = isTargetAllowed(target);
                }
            }
            return isAllowed && active;
        }

        public virtual void DoAction(ITargetMoveObject target, RaycastHit hit, Side side)
        {
            if (canDeleteElements)
            {
                if (target.transform.GetComponent<SnappingSettings>().guid == prefabGUID)
                {
                    if (isTargetAllowed(target))
                    {
                        DestroySpawnedItemFromDeviceSnapping(target.transform, null);
                    }
                }
            }
        }
        
        /// <summary>
        /// Also passed to DeviceSnapping.Grab as the destroy callback, so it runs both for returns
        /// through DoAction (with a null surface) and for destroys signalled by DeviceSnapping.
        /// </summary>
        protected virtual void DestroySpawnedItemFromDeviceSnapping(Transform tr, SnappingSurface surface)
        {
            var target = tr.GetComponent<ITargetMoveObject>();
            // The instance record is dropped first, so the object is no longer accepted by
            // isTargetAllowed while it animates.
            if (deleteOnlySpawnedObjects)
            {
                SnappingOptions.instance.distributorManager.RemoveInstance(this, target);
            }

            if (deleteClip != null)
            {
                SoundEntityManager.PlaySound(deleteClip, tr.position);
            }
            
            // Reparenting, resetting scale to one and placing the object at the anchor give the
            // tween a known start.
            tr.SetParent(this.transform);
            tr.localScale = Vector3.one;
            tr.position = this.transform.TransformPoint(_anchor);
            tr.rotation = this.transform.rotation;
            Sequence mySequence = DOTween.Sequence();
            
            // Join makes the scale tween run alongside the move, so over 1.5 seconds the object
            // travels from the anchor to the distributor's origin while shrinking to 0.001.
            // Example: with _anchor (0, 0.3, 0), local position goes from (0, 0.3, 0) to (0, 0,
            // 0).
            mySequence.Append(tr.DOLocalMove(Vector3.zero, 1.5f));
            mySequence.Join(tr.DOScale(new Vector3(0.001f, 0.001f, 0.001f), 1.5f));
            // The event fires as the animation starts, while the object still exists.
            if (OnDestroySpawnedObject != null)
            {
                OnDestroySpawnedObject(tr, surface);
            }

            // The object is destroyed only after both tweens finish.
            mySequence.OnComplete(()=>
            {
                SnappingOptions.Destroy(target);
            });
        }

        /// <summary>
        /// Accepts every target when deleteOnlySpawnedObjects is false; otherwise only targets this
        /// distributor recorded through AddNewInstance.
        /// </summary>
        private bool isTargetAllowed(ITargetMoveObject target)
        {
            bool isAllowed = false;
            if (!deleteOnlySpawnedObjects)
            {
                isAllowed = true;
            }
            else
            {
                isAllowed = SnappingOptions.instance.distributorManager.ContainsInstance(
                    this, target);
            }
            return isAllowed;
        }
        
        
        [SerializeField] private bool _active = true;
        public virtual bool active
        {         
            get
            {
                return _active;
            }
            set
            {
                _active = value;  
            }
        }
        /// <summary>
        /// Validates the pointer event for ITargetDefault and returns that result.
        /// </summary>
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool validInteraction = false;
            validInteraction |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return validInteraction;
        }

        /// <summary>
        /// Spawns only on the frame Button1 goes down on a device that passes ITargetDefault
        /// validation.
        /// </summary>
        protected void OnInteractBase(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.Button1))
                {
                    // The new object is stored in that hand's slot before the grab, so the snap
                    // callback chosen below reads this same object.
                    var spawnedObject = InstantiatePrefab(userDevice.side, prefab);
                    spawnedObject.transform.rotation = this.transform.rotation;
                    _initialData.CopyFrom(spawnedObject.transform);
                    _initialData.parent = this.transform;
                    ITargetMoveObject target = spawnedObject.GetComponent<ITargetMoveObject>();
                    target.transform.GetComponent<SnappingSettings>().ReplayIdUpdate(false);
                    DeviceSnapping attachedObject;
                    // Each hand gets its own snap callback, so two hands holding spawned objects
                    // each trigger the events of their own object.
                    if (userDevice.side == Side.Left)
                    {
                        attachedObject = DeviceSnapping.Grab(target, OnSnapLeftInternal,
                            OnReleaseSpawnedObject, DestroySpawnedItemFromDeviceSnapping, userDevice.side);
                    }
                    else
                    {
                        attachedObject = DeviceSnapping.Grab(target, OnSnapRightInternal,
                            OnReleaseSpawnedObject, DestroySpawnedItemFromDeviceSnapping, userDevice.side);
                    }
                    
                    SoundEntityManager.PlaySound(target.movingObjectData.soundData.grabClips, transform.position);

                    // Set after the grab so DeviceSnapping destroys the object when it is
                    // released.
                    attachedObject.destroyAfterRelease = true;
                    if (OnSpawnObject != null)
                    {
                        OnSpawnObject(target);
                    }
                    // Recording the instance makes it acceptable for return when
                    // deleteOnlySpawnedObjects is true.
                    SnappingOptions.instance.distributorManager.AddNewInstance(this, target);
                }
            }
        }
        
        public virtual void OnInteract(IUserDevice userDevice)
        {
            OnInteractBase(userDevice);
        }
        
        /// <summary>
        /// Fires the left-hand spawned object's own snap events (snap true, release and destroy
        /// false), then the distributor's OnSnapSpawnedObject.
        /// </summary>
        protected void OnSnapLeftInternal(Transform tr, SnappingSurface surface)
        {
            _lastLeftSpawnedGameObject.GetComponent<ITargetMoveObject>().CallEvents(tr, surface, true, false, false);

            if (OnSnapSpawnedObject != null)
            {
                OnSnapSpawnedObject(tr, surface);
            }
        }

        protected void OnSnapRightInternal(Transform tr, SnappingSurface surface)
        {
            _lastRightSpawnedGameObject.GetComponent<ITargetMoveObject>().CallEvents(tr, surface, true, false, false);

            if (OnSnapSpawnedObject != null)
            {
                OnSnapSpawnedObject(tr, surface);
            }
        }
        
        /// <summary>
        /// Attaches an existing object, not a new prefab instance, to the right hand.
        /// </summary>
        public DeviceSnapping GrabSpawnedObject(GameObject go)
        {
            return InternalSpawn(go);
        }

        /// <summary>
        /// Unlike OnInteractBase, it passes no destroy callback, does not store the object as a
        /// last spawned object and does not record it with the distributor manager.
        /// </summary>
        private DeviceSnapping InternalSpawn(GameObject go)
        {
            ITargetMoveObject target = go.GetComponent<ITargetMoveObject>();
            target.transform.GetComponent<SnappingSettings>().ReplayIdUpdate(false);
            
            DeviceSnapping attachedObject = DeviceSnapping.Grab(target,
                OnSnapSpawnedObject, OnReleaseSpawnedObject, null, Side.Right);
            
            SoundEntityManager.PlaySound(target.movingObjectData.soundData.grabClips, transform.position);
            
            attachedObject.destroyAfterRelease = true;
            if (OnSpawnObject != null)
            {
                OnSpawnObject(target);
            }

            return attachedObject;
        }
        
        /// <summary>
        /// Replay hooks do nothing here; subclasses can override them.
        /// </summary>
        public virtual void ReplayAwake()
        {
        }

        public virtual void ReplayPreUpdate()
        {
        }

        public virtual void ReplayUpdateRecording()
        {
        }

        public virtual void ReplayUpdateReplaying()
        {
        }

        public virtual void ReplayUpdate()
        {
        }

        public virtual void ReplayPostUpdate()
        {
        }

        public virtual void SaveData(long tick, long subtick)
        {
        }

        public virtual void LoadData(long tick, long subtick, float ratio)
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

        [SerializeField] public string _replayId = $"@_012_snappingObjectDistributor_{Guid.NewGuid().ToString()}";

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
