/*
 * Keeps a latch handle's rotation in step with the ILockable found on the target object. Update
 * compares the lockable's locked flag with the last seen value, and on any change plays the
 * matching animation without calling back into the lockable. A press of button A in OnInteract
 * toggles the state: the animation itself calls Lock or Unlock on the lockable. The inProgress
 * flag lets only one animation run at a time.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    [AddComponentMenu("ZALRAZO/Target/Latch [ITargetDefault]")]
    public class Latch : MonoBehaviour, ITargetDefault {
        public GameObject target;

        /// <summary>
        /// Cache for the lockable getter, filled on first access.
        /// </summary>
        ILockable _lockable;

        public ILockable lockable {
            get {
                // The lookup runs only while the cache is empty and a target is set, so a target
                // without ILockable is searched again on every access.
                if (_lockable == null && target != null) {
                    _lockable = target.GetComponent<ILockable>();
                }
                return _lockable;
            }
        }
        Sequence _currentSequence;

        /// <summary>
        /// Last locked value seen by Update, so only changes start an animation.
        /// </summary>
        bool previousState;
        /// <summary>
        /// True while a sequence runs; Lock or Unlock called meanwhile returns null and the request
        /// is dropped.
        /// </summary>
        bool inProgress = false;
        void Start() {
            if (lockable == null) {
                Debug.LogErrorFormat("{0} Target must implement ILockable", ReplayManager.prefix);
            }
        }

        void Update() {
            if (target != null) {
                // Changes made elsewhere pass update as true, so the sequence only rotates the
                // handle and doesn't call Lock or Unlock again.
                if (lockable.locked != previousState) {
                    if (lockable.locked) {
                        Lock(true);
                    } else {
                        Unlock(true);
                    }
                }
                previousState = lockable.locked;
            }
        }

        #region Animaiton
        /// <summary>
        /// Rotates the local Z angle to 90 degrees over 0.5 seconds; Unlock rotates it back to 0.
        /// </summary>
        Sequence Lock(bool update = false) {

            if (!inProgress) {
                inProgress = true;
                var sequence = DOTween.Sequence();
                Vector3 vector = new Vector3(0, 0,  90f);
                sequence.Append(transform.DOLocalRotate(vector, 0.5f).SetEase(Ease.OutExpo));
                // Locking is reported when the sequence starts, whereas Unlock reports only on
                // completion.
                sequence.OnStart(() => {
                   if(!update) lockable.Lock();
                });
                sequence.OnComplete(() => {
                    inProgress = false;
                });
                _currentSequence = sequence;
                return sequence;
            }
            return null; 
        }
        Sequence Unlock(bool update = false) {
            if (!inProgress) {
            inProgress = true;
                var sequence = DOTween.Sequence();
                Vector3 vector = new Vector3(0, 0,0);
                sequence.Append(transform.DOLocalRotate(vector, 0.5f).SetEase(Ease.OutExpo));
                sequence.OnComplete(() =>{
                    if(!update) lockable.Unlock();
                    inProgress = false;
                });
                _currentSequence = sequence;
                return sequence;
            }
            return null; 
        }

        /// <summary>
        /// Acts only on the most recently started sequence.
        /// </summary>
        public void Kill(bool complete = false) {
            if (_currentSequence != null) _currentSequence.Kill(complete);
        }

        public void Complete(bool withCallbacks = true) {
            if(_currentSequence != null) _currentSequence.Complete(withCallbacks);
        }
        #endregion 

        [SerializeField]
        bool _active = true;
        public bool active {
            get {
                return _active;
            }
            set {
                _active = value;
            }
        }

        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
            bool used = false;
            used |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);

            return used;
        }

        public virtual void OnInteract(IUserDevice userDevice) {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice)) {
                // Only the frame the A button goes down toggles the latch.
                if (userDevice.input.buttonDown.Contains(ButtonID.A)) {

                    if (lockable.locked) {
                        Unlock();
                    } else {
                        Lock();
                    }
                }
            }
        }

        #region IGameObject implementation

        /// <summary>
        /// Explicit interface members forward to the MonoBehaviour's own properties.
        /// </summary>
        Transform ZALRAZO.Unity.IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject ZALRAZO.Unity.IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool ZALRAZO.Unity.IGameObject.enabled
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
