/*
 * Implements a controller-held XR eraser that deletes movable objects. Each recorded frame,
 * RaycastUpdate casts a ray from the active user's controller. Door and button hits go to an
 * interaction checker. Other hits resolve, directly or through a proxy, to a movable target, which
 * is assigned to the target property. That setter sends hover enter and exit events, and
 * highlights the target green or red depending on whether it and its children may be deleted.
 * Holding the trigger for GRAB_TIME on a deletable target shrinks it to zero scale and then
 * destroys it. For replay, each saved frame stores the target's unique id, and replaying reassigns
 * target from the loaded frame.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Highlight;

using DG.Tweening;


namespace ZALRAZO.Unity.XR {
	public class DeviceEraser : DeviceBase, IReplayable, IGameObject {
		
		public SnappingEvent OnDeleteObject = null;
		
		private GenericInteractionChecker _doorInteractionChecker = null;
		
		/// <summary>
		/// Seconds the trigger must be held before deletion; also the divisor that turns elapsed
		/// time into a 0 to 1 progress value.
		/// </summary>
		private const float GRAB_TIME = 1.0f;
		
		private Highlight.Color _highlightColor = ZALRAZO.Unity.XR.Highlight.Color.Green;
		private Highlight.Color _cantDeleteHighlightColor = ZALRAZO.Unity.XR.Highlight.Color.Red;

        private bool _animation = false;

        /// <summary>
        /// Absolute Time.time at which deletion fires; -1 marks no countdown, and every check tests
        /// for a value above zero.
        /// </summary>
        private float _grabTimer = -1.0f;
		
		/// <summary>
		/// The list is built once on first read and then reused.
		/// </summary>
		public override List<System.Type> targetTypes {
			get {
				if (_targetTypes == null) {
					_targetTypes = new List<System.Type> ();
					_targetTypes.Add (typeof(ITargetMoveObject));
					_targetTypes.Add (typeof(ITargetDefault));
				}
				return _targetTypes;
			}
		}

        /// <summary>
        /// Needs Start to have run, since the door checker is created there.
        /// </summary>
        protected override void ClearTargets() {
            target = null;
			_doorInteractionChecker.ClearTargets();
        }

		public override Highlight.Color highlightColor{
			get{
				return _highlightColor;
			}
			set{
				_highlightColor = value;
			}
		}
		
		private ITargetMoveObject _target = null;
		public ITargetMoveObject target{
			get{
				return _target;
			}
			set{
				// Highlight the new target if it's new
				if (_target != value) {
					#region set grab timer
					_startTimerTarget = value;
					if (activeUser != null && input.buttonPressed.Contains (ButtonID.Trigger)) {
						_grabTimer = (Time.time + GRAB_TIME);
					} else {
						_grabTimer = -1.0f;
					}
				#endregion

				// Can't interact last target
				if ((!_target.IsDestroyed ()) && _target.OnPointer (PointerEvent.HoverExit, this)) {
					activeTargets.Remove (_target);
					NotifyManager.highlight.Off (_target.gameObject);
				}
				_target = value;
					
				// Can interact new target
				if (!_target.IsDestroyed ()) {
					if (_target.OnPointer (PointerEvent.HoverEnter, this)) {
						activeTargets.Add (_target);
						// The red highlight still marks a target that the pointer accepted but
						// AllowDelete refuses, so the user sees why holding the trigger does
						// nothing.
						if (AllowDelete(_target)) {
							NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true);

						} else {
							NotifyManager.highlight.On(_target.gameObject, _cantDeleteHighlightColor, true, true);
						}
					}
				} else {
					// With no live target, the progress display is hidden.
					ClickDelayInstances.instance.GetClickDelay (activeUser, side).SetActive (false, ClickDelay.DisplayType.Recover);

				}
				} else {
				// Target already interacted
				if ((!_target.IsDestroyed ()) && _target.OnPointer (PointerEvent.HoverStay, this)) {
				}
				}
			}
		}
		
		public TransformData initialTransform {
			private set;
			get;
		}
		
		void Start () {
			_collider = GetComponent<Collider> ();
			
			// Registration makes the replay manager call the Replay and SaveData/LoadData members
			// below.
			ReplayManager.instance.Register (this);
			
			initialTransform = new TransformData ();

			_doorInteractionChecker = new GenericInteractionChecker(this, typeof(RotatingDoor), typeof(ControlButton), typeof(SlidingDoor));
		}
		
		void Reset() {
			// Gives each added or reset component a new GUID-based replay id.
			replayId = (string.Format ("_0037_{0}", System.Guid.NewGuid ().ToString ()));
		}
		
		void RaycastUpdate() {
		
			if (ReplayManager.instance.state == ReplayManager.State.Replaying) {
				return;
			}
		
			if ((activeUser == null) || (activeUser.locked)) {
				return;
			}
			
			// The radial menu drops the device. It restores the saved transform, clears targets
			// and shows the controller again, then returns without raycasting.
			if (input.buttonDown.Contains (ButtonID.RadialMenu)){
				ClickDelayInstances.instance.GetClickDelay (activeUser, side).SetActive (false, ClickDelay.DisplayType.Recover);
				#region Release
				initialTransform.Restore();
				initialTransform.Clear ();
				ClearTargets ();
				activeUser.SetControllerVisible (side, true);
				activeUser.Release (gameObject, true);
				#endregion


			NotifyManager.SendMessage (this, "tablet_unlock");
				return;

			}

			UnityEngine.Ray r = _activeUser.GetRay (side, RaycastPass.Buttons);
			RaycastHit hit = new RaycastHit ();
			
			if ((Physics.Raycast(r, out hit, click.distance)) && (hit.collider)) {
				#region If do interaction with the device
				// A true result means a door or button consumed the hit, so nothing is targeted
				// for deletion.
				if (_doorInteractionChecker.SingleRaycastUpdate(hit)) {
					target = null;
				} else {
					// Resolution order: a component on the hit collider first, then a BaseProxy's
					// interactive target. An inactive or missing result clears the target.
					ITargetMoveObject newTarget = hit.collider.transform.GetComponent<ITargetMoveObject> ();
					if ((newTarget == null) || (!newTarget.active)) {
						if (newTarget == null) {
							BaseProxy proxy = hit.collider.transform.GetComponent < BaseProxy > ();
							
							if (proxy != null) {
								newTarget = proxy.interactiveTarget as ITargetMoveObject;
							}
						}
						if ((newTarget == null) || (!newTarget.active)) {
							activeHit = hit;
							target = null;
							return;
						}
					}
					
					// Proxies are unwrapped so the highlight and deletion act on the real object.
					if ((newTarget != null) && (newTarget.isProxy)) {
						newTarget = (newTarget as BaseProxy).interactiveTarget as ITargetMoveObject;
					}
					
					target = newTarget;

						if (AllowDelete(newTarget)) {
							#region Target is an ITargetGrabbable
							if ((target != null) && (!target.IsDestroyed ())) {
								if (input.buttonDown.Contains (ButtonID.Trigger)) {
									ClickDelayInstances.instance.GetClickDelay (activeUser, side).SetActive (true, ClickDelay.DisplayType.Roll);
									_grabTimer = Time.time + GRAB_TIME;
								}
								if ((input.buttonPressed.Contains (ButtonID.Trigger)) && (_grabTimer > 0)) {
									if (Time.time >= _grabTimer) {
										DeleteAnimation ();
									} else {
										// Example: trigger pressed at t=10 sets _grabTimer to 11.
										// At t=10.4 the progress is (10.4 - 10) / 1 = 0.4.
										float progress = (Time.time - (_grabTimer - GRAB_TIME)) / GRAB_TIME;
										// activeHit still holds the previous frame's hit here,
										// because it is only updated at the end of this method.
										ClickDelayInstances.instance.GetClickDelay (activeUser, side).SetProgress (progress, activeHit.point);
									}
								}
								// Releasing early assigns null, which runs the setter's hover exit
								// and timer reset.
								if ((input.buttonUp.Contains (ButtonID.Trigger)) && (_grabTimer > 0)) {
									target = null;
								}
							}
							#endregion
						} else {
							_startTimerTarget = null;
						}
				}
				#endregion
			} else {
				ClearTargets();
				_startTimerTarget = null;
				// On a miss, the hit point is placed at the ray's end so activeHit still has a
				// usable point.
				hit.point = r.origin + r.direction * click.distance;
            }
			
			activeHit = hit;
		}

		/// <summary>
		/// GetComponentsInChildren includes the target's own component and inactive children. If
		/// the target is destroyed on release and children are not checked, deletion is allowed at
		/// once. If children are checked, each component must be deletable or itself destroyed on
		/// release. Otherwise each component must be deletable. The loop stops at the first
		/// failure.
		/// </summary>
		private bool AllowDelete(ITargetMoveObject target){
			bool ret = true;
			if( target.movingObjectData.destroyTransformOnRelease && !target.movingObjectData.checkChildsBeforeDestroyTransformOnRelease ){
				return ret;
			}

			ITargetMoveObject[] targetChilds = target.transform.GetComponentsInChildren< ITargetMoveObject >( true );
			for( int i  = 0; i < targetChilds.Length && ret; i++){

				if( target.movingObjectData.destroyTransformOnRelease ){
					if( !targetChilds[i].movingObjectData.canDelete && !targetChilds[i].movingObjectData.destroyTransformOnRelease ){
						ret = false;
					}
				} else {
					if( !targetChilds[i].movingObjectData.canDelete){
						ret = false;
					}
				}
			}

			return ret;
		}




		
		private void DeleteAnimation(){
	
			// Disabling colliders keeps the shrinking object from being hit by further raycasts.
			foreach( Collider collider in target.gameObject.GetComponentsInChildren< Collider > () ){
				collider.enabled = false;
			}




			NotifyManager.highlight.Off (target.gameObject);
			if(OnDeleteObject != null){
				OnDeleteObject(target.transform, null);
			}


			_animation = true;
			Sequence sequence0 = DOTween.Sequence();
			// Scales to zero over 1.5 seconds before destruction.
			sequence0.Append(target.transform.DOScale(Vector3.zero, 1.5f));
			ClickDelayInstances.instance.GetClickDelay (activeUser, side).SetActive (false, ClickDelay.DisplayType.Recover);

			// The target is captured because the target property is nulled below, before the tween
			// completes.
			ITargetMoveObject tempTarget = target;
			sequence0.OnComplete(() => {
				
				SnappingOptions.Destroy( tempTarget );
				_animation = false;
			});

			target = null;
		}
		
		
		private ITargetMoveObject _startTimerTarget = null;
		
		private Collider _collider = null;
		/// <summary>
		/// Fetches the collider lazily in case Start has not cached it yet.
		/// </summary>
		public void SetColliderActive(bool state){
			if (_collider == null) {
				_collider = GetComponent<Collider> ();
			}
			if(_collider != null){
				_collider.enabled = state;
			}
		}

		public void ReplayPreUpdate () {
		}
		
		public void ReplayUpdate () {
		}
		
		public void ReplayPostUpdate () {
		}
		
		public void ReplayAwake () {
		}
		
		/// <summary>
		/// Input-driven raycasting runs only while frames are being recorded.
		/// </summary>
		public void ReplayUpdateRecording () {
			if ((activeUser != null) && (!activeUser.locked)) {
				RaycastUpdate ();
			}
		}
		
		private FrameData _frameDataCache = null;
		
		private ReplayData<FrameData> data = new ReplayData<FrameData> ();
		
		/// <summary>
		/// Equality compares only the stored target id.
		/// </summary>
		private class FrameData : System.IEquatable<FrameData> {

			public string target = null; //id

			public override bool Equals (System.Object obj) {
				FrameData fd = obj as FrameData;
				if (fd == null) {
					return false;
				}
				if (target != fd.target) {
					return false;
				}
				return true;
			}

			public bool Equals (FrameData other) {
				if (target != other.target) {
					return false;
				}
				return true;
			}

			public override int GetHashCode () {

				int hash = 13;
				hash = (hash * 7) + target.GetHashCode ();

				return hash;
			}

			public override string ToString () {
				return base.ToString ();
			}
		}
		
		/// <summary>
		/// Assigning target runs the setter, so hover events and highlights are reproduced during
		/// replay.
		/// </summary>
		public void ReplayUpdateReplaying () {
			
			if (data.lastFrameLoaded) {
				target = ReplayManager.instance.GetReplayObjectComponent<ITargetMoveObject> (data.fd1.target);
			}
		}
		
		public void SaveData (long tick, long subtick) {

			if (_frameDataCache == null) {
				_frameDataCache = new FrameData ();
			}
			
			_frameDataCache.target = ReplayManager.instance.GetReplayUniqueId (target);

			// After a true return the cache reference is dropped, so the next tick fills a fresh
			// object instead of the one just passed.
			if (data.SaveFrame (tick, subtick, _frameDataCache) == true) {
				_frameDataCache = null;
			}
		}
		
		public void LoadData (long tick, long subtick, float ratio) {
			
			data.LoadFrame (tick, subtick, ratio);
		}
		
		public IReplayData replayData {
			get {
				return data;
			}
			set {
				// An IReplayData of another type makes data null.
				data = value as ReplayData<FrameData>;
			}
		}
		
		public string replayId {
			get {
				return _replayId;
			}
			set {
				_replayId = value;
			}
		}
	}
}
