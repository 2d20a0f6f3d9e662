/*
 * A lock target that a listed key device can lock or unlock when the user presses the main button
 * while pointing at it. The lockable property finds the ILockable on target once and caches it,
 * and Start logs an error when none is found. OnPointer leaves pointer validation to
 * Target.ValidateInteraction, and OnInteract toggles the lock through the key device.
 */
using ZALRAZO.Unity;
using UnityEngine;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR {

    [AddComponentMenu("ZALRAZO/Target/Key Hole [ITargetKey]")]
	public class KeyHole : MonoBehaviour, ITargetKey, IGameObject {

        [Tooltip("Lockable has to have a ILockable script in order to work with this script.")]
        public Transform target;
        
        [Tooltip("Position of the key in order to fit in the hole. The axis of the key has to be Z")]
        public Transform _hole;
        public Transform hole { get { return _hole; } }
        
        private ILockable _lockable;
        public ILockable lockable {
            get {
                // The lookup is retried on each access until a component is found, then the cached
                // value is returned.
                if(_lockable == null && target != null) {
                    _lockable = target.GetComponent<ILockable>();
                }
                return _lockable;
            }
        }

        [SerializeField] bool _active = true;
        [Tooltip("List of the keys that can open this keyHole and its target")]
        public List<DeviceKey> associatedKeys = new List<DeviceKey>();

        void Start() {
            if(lockable == null) {
                Debug.LogErrorFormat("{0} Target must implement ILockable", ReplayManager.prefix);
            }
        }

        #region IActivable Interaction
        public bool active {
            get { return _active; }
            set {
                _active = value;
            }
        }
        #endregion
        #region ITargetKey interface
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
            bool validInteraction = false;
			// Accepts the pointer event only if the shared Target validation succeeds for an
			// ITargetKey and this device.
			validInteraction |= Target.ValidateInteraction(pointer, this, typeof(ITargetKey), userDevice);
            return validInteraction;
        }

        public virtual void OnInteract(IUserDevice userDevice) {
            if (Target.ValidateDevice(this, typeof(ITargetKey), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.MainButton)) {
                // The cast yields null when the device is not a DeviceKey, and such a device
                // passes only if associatedKeys contains it.
                DeviceKey key = userDevice as DeviceKey;
                if (associatedKeys.Contains(key)) {
					// Toggles the lock: a locked target is unlocked and an unlocked one is locked,
					// in each case through the key with this hole passed in.
					if(lockable.locked) {
						key.Unlock(this);
					} else {
						key.Lock(this);
					}
                }
            }
        }
        #endregion
        #region IGameObject implementation
        Transform IGameObject.transform {
            get { return transform; }
        }

        GameObject IGameObject.gameObject {
            get { return gameObject; }
        }

        bool IGameObject.enabled {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion

	}
}
