/*
 * A grabbable tablet with three states. Dropped floats with a bob, Handled is held, and Settled is
 * snapped onto a mount point. OnInteract starts a grab on a GAME press, which removes the
 * Rigidbody while remembering its settings. A "release" message for this tablet's device calls
 * Release. Release tweens to the nearest mount point in range or restores the Rigidbody. Locking
 * shows lockScreen and disables the interactive canvas. NotifyManager messages drive release and
 * lock/unlock, and "activity_started" replaces the statistics tracker. Start subscribes to those
 * messages and OnDestroy unsubscribes.
 */
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Statistics;
    using ZALRAZO.Unity.Validator;

    public class TabletBehaviour : ContainerItem, ITargetDefault, ISequence, IHandheld, ILockable
    {
        private enum State
        {
            Dropped,
            Settled,
            Handled
        }

        /// <summary>
        /// Serialized so a scene can place the tablet already Dropped or Settled; Start locks it in
        /// either state when lockOnRelease is set.
        /// </summary>
        [SerializeField]
        private State _state;

        [Serializable]
        public class Locking
        {
            public bool lockOnRelease = true;
            public bool lockOnMessage = true;
            public bool unlockOnGrab = true;
            public bool unlockOnMessage = true;
        }

        [SerializeField]
        private Locking _locking = new Locking();
        public Locking locking
        {
            get { return _locking; }
        }

        [Serializable]
        public class DroppedAnimation
        {
            private Vector3 position;
            private float time;
            private float deltatime;

            public bool active = true;
            public float speed = 20f;
            public float amplitude = 0.05f;

            public void Init(Vector3 currentPosition, float currentTime)
            {
                time = 0f;
                position = currentPosition;
            }

            /// <summary>
            /// deltatime eases toward 1 by 1% per call, so motion ramps back up after Pause zeroes
            /// it. With speed 20 and deltatime 1, time grows 0.02 per call and y swings by
            /// ±amplitude around the Init position.
            /// </summary>
            public Vector3 Animate()
            {
                deltatime = Mathf.Lerp(deltatime, 1f, 0.01f);
                time += deltatime * speed / 1000;

                var v = position.Y(position.y + Mathf.Sin(time) * amplitude);
                return v;
            }

            public void Pause()
            {
                deltatime = 0f;
            }
        }

        [SerializeField]
        [Optional]
        private TabletMountPoint[] _tabletMountPoints;
        public DroppedAnimation droppedAnimation = new DroppedAnimation();

        [Required]
        public UITablet ui;

        private Sequence _currentSequence;

        [Required]
        public GameObject lockScreen;

        private RigidbodyAttributes rigidbodySettings;
        private IUserDevice _device;

        /// <summary>
        /// Pointer enters minus exits; non-zero means something hovers the tablet, which pauses the
        /// bobbing.
        /// </summary>
        private int cursorOnFrame;

        private InteractiveCanvas _interactiveCanvas;
        public InteractiveCanvas interactiveCanvas
        {
            get
            {
                if (this._interactiveCanvas == null)
                {
                    this._interactiveCanvas = this.transform.GetComponentInChildren<InteractiveCanvas>();
                }
                return this._interactiveCanvas;
            }
        }

        public TabletStatistics statistics
        {
            get;
            private set;
        }

        protected override void Start()
        {
            _device = GetComponent<DeviceTablet>();

            bool instance = TabletSettings.instance != null;
            if (instance == false)
            {
                // When no TabletSettings exists, one is created with isTabletManager false, so its
                // Start leaves this tablet's canvas enabled.
                var gTabletSettings = new GameObject("TabletSettings", typeof(TabletSettings));
                var tabletSettings = gTabletSettings.GetComponent<TabletSettings>();
                tabletSettings.isTabletManager = false;
            }

            if (_state == State.Dropped)
            {
                droppedAnimation.Init(transform.position, Time.timeSinceLevelLoad);
            }

            RectTransform lockScreenRectTransform = lockScreen.transform as RectTransform;
            lockScreenRectTransform.sizeDelta = new Vector2(20, 20);

            if (_locking.lockOnRelease)
            {
                if ((_state == State.Dropped) || (_state == State.Settled))
                {
                    Lock();
                }
            }

            NotifyManager.instance.OnMessage += this.OnMessage;
        }

        private void Update()
        {
            // Bobbing is skipped while a mount tween is active even though the state is still
            // Dropped.
            if ((_state == State.Dropped) && ((_currentSequence == null) || !_currentSequence.IsActive()))
            {
                if (droppedAnimation.active == true)
                {
                    if ((this.interactiveCanvas.raycasterSystem.enabled == false) && (cursorOnFrame == 0))
                    {
                        this.transform.position = droppedAnimation.Animate();
                    }
                    else
                    {
                        droppedAnimation.Pause();
                    }
                }
            }
        }

        public void Grab(Side side, IUser user)
        {
            if (user == null)
            {
                return;
            }
			
			// If the user's Grab gives no device, the method returns before any state, physics or
			// lock change.
			IUserDevice device = user.Grab(side, this.gameObject, false, true);
			if (device == null) {
				return;
			}
			
			this.GetComponent<Collider> ().enabled = true;
            this._state = State.Handled;

            Rigidbody rigidbody = this.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                // The attributes are kept so Release can rebuild an equivalent Rigidbody; they
                // stay null if there was none.
                rigidbodySettings = new RigidbodyAttributes(rigidbody);
                GameObject.Destroy(rigidbody);
            }

            // Hides the pointer ray on the grabbing hand; the "release" message handler shows it
            // again.
            NotifyManager.instance.activeUser.SetRayVisible(side, false);

            if (_locking.unlockOnGrab)
            {
                this.Unlock();
            }

            DeviceTablet tablet = device as DeviceTablet;
            // Any custom offset not enabled defaults to zero on the anchor point.
            if (tablet.applyCustomPosition || tablet.applyCustomRotation)
            {
                if (tablet.anchorPoint == null)
                {
                    tablet.anchorPoint = new GameObject("__DYNAMIC_anchorPoint").transform;
                }
                tablet.anchorPoint.SetParent(transform.parent);

                if (tablet.applyCustomPosition)
                    tablet.anchorPoint.localPosition = tablet.customPosition;
                else
                    tablet.anchorPoint.localPosition = Vector3.zero;

                if (tablet.applyCustomRotation)
                    tablet.anchorPoint.localEulerAngles = tablet.customRotation;
                else
                    tablet.anchorPoint.localEulerAngles = Vector3.zero;
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Release runs only when the message names this tablet's own device, so other devices'
            // releases leave it alone.
            if ((message == "release") && (parameters.Length > 0) && (parameters[0] == _device))
            {
                NotifyManager.instance.activeUser.SetRayVisible(_device.side, true);
                Release();
            }

            // Lock and unlock messages are honoured only while the tablet is held.
            if (this._state == State.Handled)
            {
                if ((_locking.lockOnMessage) && (message == "tablet_lock"))
                {
                    Lock();
                }

                if ((_locking.unlockOnMessage) && (message == "tablet_unlock"))
                {
                    Unlock();
                }
            }

            if (message == "activity_started")
            {
                // Starting an activity drops the previous tracker and all its recorded clicks.
                this.statistics = new TabletStatistics(this.ui);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing is skipped outside play mode or when the NotifyManager is gone.
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated &&  NotifyManager.instance != null)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        public void Release()
        {
            _state = State.Dropped;
            droppedAnimation.Init(transform.position, Time.timeSinceLevelLoad);

            if (_locking.lockOnRelease)
            {
                Lock();
            }

            // The dynamic anchor point created during Grab is destroyed here, so the next grab
            // creates a fresh one.
            var tablet = this.GetComponent<DeviceTablet>();
            if (tablet.anchorPoint != null)
            {
                GameObject.Destroy(tablet.anchorPoint.gameObject);
                tablet.anchorPoint = null;
            }

            TabletMountPoint tabletMountPoint = FindCloserMountPointInRange();
            if (tabletMountPoint != null)
            {
                AttachTo(tabletMountPoint.transform);
            }
            else if (rigidbodySettings != null)
            {
                var rigidbody = gameObject.AddComponent<Rigidbody>();
                rigidbodySettings.CopyTo(rigidbody);

                // Cleared so a second Release without a new grab does not add another Rigidbody.
                rigidbodySettings = null;
            }
        }

        public void AttachTo(Transform pieceMountPoint)
        {
            transform.parent = pieceMountPoint.transform;

            Sequence sequence = DOTween.Sequence();

            // Join runs the 0.5 s rotation in parallel with the 1 s move. The state becomes
            // Settled only in OnComplete.
            sequence.Append(transform.DOLocalMove(Vector3.zero, 1.0f).SetEase(Ease.OutExpo));
            sequence.Join(transform.DOLocalRotate(Vector3.zero, 0.5f).SetEase(Ease.OutExpo));

            sequence.OnComplete(() => this._state = State.Settled);

            _currentSequence = sequence;
        }

        /// <summary>
        /// Takes the first mount point within its own range, then swaps to any later one that is in
        /// range and closer. E.g. A at 0.8 (range 1) then B at 0.5 (range 2) gives B. Returns null
        /// if none is in range.
        /// </summary>
        private TabletMountPoint FindCloserMountPointInRange()
        {
            TabletMountPoint tablet = null;

            for (int i = 0; i < _tabletMountPoints.Length; ++i)
            {
                float localdist = Vector3.Distance(transform.position, _tabletMountPoints[i].transform.position);

                if (tablet == null && localdist < _tabletMountPoints[i].range)
                {
                    tablet = _tabletMountPoints[i];
                    continue;
                }

                if (tablet != null)
                {
                    float globaldist = Vector3.Distance(transform.position, tablet.transform.position);

                    if (localdist < _tabletMountPoints[i].range && localdist < globaldist)
                    {
                        tablet = _tabletMountPoints[i];
                    }
                }
            }

            return tablet;
        }

        public void Kill(bool complete = false)
        {
            if (this._currentSequence != null)
            {
                this._currentSequence.Kill(complete);
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (this._currentSequence != null)
            {
                this._currentSequence.Complete(withCallbacks);
            }
        }

        
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool touched = false;
            touched |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);

            switch (pointer)
            {
                case PointerEvent.OnEnter:
                    cursorOnFrame++;
                    break;
                case PointerEvent.OnExit:
                    cursorOnFrame--;
                    break;
            }

            return touched;
        }

        public override void OnInteract(IUserDevice userDevice)
        {
            if (!Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                return;
            }
            if (!userDevice.input.buttonDown.Contains(ButtonID.GAME))
            {
                return;
            }

            // Stops any mount tween first without completing it, so its OnComplete cannot set
            // Settled after the grab.
            Kill();
            Grab(userDevice.side, userDevice.activeUser);
        }

        /// <summary>
        /// Locked means lockScreen exists and is active; if lockScreen is missing or destroyed the
        /// getter returns false and the setter does nothing.
        /// </summary>
        public Boolean locked
        {
            get
            {
                var lockScreenNotDestroyed = lockScreen;
                var active = false;
                if (lockScreenNotDestroyed)
                {
                    active = lockScreen.activeSelf;
                }
                return active;
            }

            private set
            {
                var lockScreenNotDestroyed = lockScreen;

                if (lockScreenNotDestroyed)
                {
	                // Locking disables both the canvas and its box collider, so the tablet ignores
	                // UI input until unlocked.
	                this.interactiveCanvas.active = !value;
					this.interactiveCanvas.boxCollider.enabled = !value;
					lockScreen.SetActive(value);
                }
            }
        }

        public void Lock()
        {
            this.locked = true;
        }

        public void Unlock()
        {
            this.locked = false;
        }
		
		#region logging

		/// <summary>
		/// Calls are compiled away unless DEBUG_TABLET is defined. "new" hides ContainerItem's
		/// same-named helpers while still using its logger.
		/// </summary>
		[Conditional("DEBUG_TABLET")]
		public new static void Log(string format, params object[] paramList) 
		{
			ContainerItem.logger.Info(format, paramList);
		}

		[Conditional("DEBUG_TABLET")]
		public new static void LogWarning(string format, params object[] paramList) 
		{
			ContainerItem.logger.Warn(format, paramList);
		}

		[Conditional("DEBUG_TABLET")]
		public new static void LogError(string format, params object[] paramList) 
		{
			ContainerItem.logger.Error(format, paramList);
		}

		#endregion
    }
}
