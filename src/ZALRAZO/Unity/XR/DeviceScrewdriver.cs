/*
 * Drives an XR screwdriver tool. While recording, it raycasts for an ITargetScrewdriver,
 * highlights that target through the pointer Start/Stop/Update calls in the target setter, and
 * passes interaction to it. During replay it restores the target from a stored replay id instead.
 * Screw and Unscrew build one DOTween sequence that swings the tool around a temporary pivot
 * created for contactPoint, together with each screw or lever under a given object. The active
 * user stays locked until that sequence ends, and the end is signalled through a returned
 * Utils.Sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	using Utils = ZALRAZO.Utils.Sequencing;

	[AddComponentMenu("ZALRAZO/Devices/Screwdriver (DeviceScrewdriver)")]
	public class DeviceScrewdriver : DeviceBase, IReplayable
	{
		/// <summary>
		/// The most recent animation built by Screw or Unscrew; StopAnimation completes it so a new
		/// call doesn't start while it still runs.
		/// </summary>
		Sequence currentSequence;
		
		private ITargetScrewdriver _target;
		public GameObject contactPoint;

		/// <summary>
		/// Temporary parent created for contactPoint during an animation; moving or rotating it
		/// carries the tool with it.
		/// </summary>
		private TransformPivot _pivot;
		/// <summary>
		/// Local pose of the tool taken just before it is reparented, restored when the anchor is
		/// destroyed.
		/// </summary>
		private TransformData _initialData;

		/// <summary>
		/// Completion handles given to callers of Unscrew and Screw; each is completed from its
		/// tween's OnComplete.
		/// </summary>
		private Utils.Sequence _unscrewSequence;
		private Utils.Sequence _screwSequence;
		
		#region DEVICE
		/// <summary>
		/// Goes through the property, not the field, so the old target gets PointerEvent.Stop and
		/// loses its highlight.
		/// </summary>
		protected override void ClearTargets () {
			target = null;
		}

		public override List<Type> targetTypes {
			get {
				// Built on first read and cached; the tool accepts a single target type.
				if (_targetTypes == null) {
					_targetTypes = new List<Type> ();
					_targetTypes.Add (typeof(ITargetScrewdriver));
				}

				return _targetTypes;
			}
		}
		
		/// <summary>
		/// Switching targets sends Stop to the old one and Start to the new one, and toggles the
		/// highlight only when OnPointer returns true. Assigning the same target again sends Update
		/// instead, and assigning null only stops the previous target.
		/// </summary>
		public ITargetScrewdriver target {
			get { return _target; }
			set {
				if (_target != value) {
					if (_target != null && _target.OnPointer (PointerEvent.Stop, this)) {
						NotifyManager.highlight.Off (_target.gameObject);
					}

					_target = value;

					if (_target != null && _target.OnPointer (PointerEvent.Start, this)) {
						NotifyManager.highlight.On (_target.gameObject, highlightColor, true, true);
					}

				} else {
					// same, update anyways
					if (_target != null && _target.OnPointer (PointerEvent.Update, this)) {
						/* NO-OP (INTENDED) */
					}
				}
			}
		}
		
		/// <summary>
		/// Always reports Primary, which the target setter passes to the highlight.
		/// </summary>
		public override Highlight.Color highlightColor {
			get {return Highlight.Color.Primary;} 
			set { Debug.Log("Not implemented"); }
		}
		#endregion
		#region MONOBEHAVIOUR
		void Reset () {
			GenerateReplayId ();
		}
		void Awake () {
			// Without an assigned contactPoint, the tool's own transform is used for the pivot.
			if (!contactPoint) {
				contactPoint = gameObject;
			}
		}

		void Start () {
			// Registration hands the Replay* and SaveData/LoadData calls to ReplayManager; the
			// device has no Update of its own.
			ReplayManager.GetOrCreateInstance ().Register (this);
		}
		#endregion
		
		/// <summary>
		/// Must run before any tween touches _pivot. It records the current local pose, creates a
		/// pivot for contactPoint that remembers the old parent, and reparents the tool under it,
		/// so later moves of the pivot carry the tool.
		/// </summary>
		public void CreateAnimationAnchor () {
			Debug.Log("CreateAnimationAnchor");
			_initialData = new TransformData(transform);
			
			_pivot = new TransformPivot ();
			_pivot.previousTargetParent = transform.parent;
			_pivot.CreateFor (contactPoint.transform);
			
			transform.parent = _pivot.transform;
		}

		/// <summary>
		/// Undoes CreateAnimationAnchor: returns the tool to its previous parent, destroys the
		/// pivot and restores the recorded local position and rotation. Without a pivot it does
		/// nothing.
		/// </summary>
		public void DestroyAnimationAnchor () {
			if (_pivot != null) {
				transform.parent = _pivot.previousTargetParent;
				_pivot.Destroy ();
				
				transform.localPosition = _initialData.localPosition;
				transform.localRotation = _initialData.localRotation;
			}
		}

		/// <summary>
		/// Completes the previous tween sequence so it reaches its final state before a new one is
		/// built.
		/// </summary>
		void StopAnimation()
		{
			if (currentSequence != null) {
				currentSequence.Complete ();
			}
		}
		
		
		/// <summary>
		/// Returns at once; the caller waits on the returned Utils.Sequence, which completes only
		/// after the whole tween has played. Each direct child of go that has a Screw or Lever
		/// component adds steps in child order, and a child with both adds both.
		/// </summary>
		public Utils.Sequence Unscrew (GameObject go) {

			StopAnimation ();
			
			_unscrewSequence = new Utils.Sequence ();
			
			// Locks the user for the whole animation; ReplayUpdate and recording skip interaction
			// while locked, and OnComplete unlocks.
			activeUser.locked = true;

			CreateAnimationAnchor ();
			
			Sequence sequence = DOTween.Sequence ();
			
			// Tool's local position inside the new pivot, used as the base for its back-off at
			// each screw.
			Vector3 ie = transform.localPosition;
			
			foreach (Transform screw in go.transform) {
				
				Screw scd = screw.GetComponent<Screw>();
				if (scd) {
					
					// Travel to the screw, then face along its -forward so the pivot's local Z
					// axis lines up with the screw.
					sequence.Append (_pivot.transform.DOMove (screw.position, 0.8f).SetEase (Ease.InBack));
					
					var direction = -screw.transform.forward;
					
					var rotation = Quaternion.LookRotation (direction); 
					
					sequence.Append (_pivot.transform.DORotate (rotation.eulerAngles, 1, RotateMode.Fast).SetEase (Ease.OutExpo));
					
					// Six 45° steps make 270°, three quarters of a turn, so each step moves 0.75/6
					// of oneTurnOffset. With oneTurnOffset 0.02 that is 0.0025 per step and 0.015
					// in total.
					float currentTurnOffset = scd.oneTurnOffset*0.75f/6;
					
					Vector3 posScrew = screw.localPosition;
					
					// Restarts from the base position for every screw, so the tool's back-off
					// doesn't add up across screws.
					Vector3 posObj = ie;
					
					// Each step appends a pivot rotation and joins the screw's matching rotation
					// and move plus the tool's move, so all four run together for 0.2 s.
					for (int i = 0; i < 6; i++) {
						
						sequence.Append (_pivot.transform.DOLocalRotate (new Vector3 (0, 0, 45), 0.2f, RotateMode.LocalAxisAdd).SetEase (Ease.InBack));
						
						sequence.Join (screw.DOLocalRotate (new Vector3 (0, 0, 45), 0.2f, RotateMode.LocalAxisAdd).SetEase (Ease.InBack));
						
						posScrew += scd.localOffsetDirection * currentTurnOffset;
						
						sequence.Join (screw.DOLocalMove (posScrew, 0.2f).SetEase (Ease.InBack));
						
						
						// The tool moves back along local -Z by the same amount the screw comes
						// out.
						posObj -= Vector3.forward * currentTurnOffset;
						
						sequence.Join (transform.DOLocalMove (posObj, 0.2f).SetEase (Ease.InBack));
						
					}
					
				}
				
				// Handled after any Screw on the same child. The pivot turns toward go's centre
				// while moving onto the lever, then tilts in two steps between the lever's -up and
				// forward, first 80% then 40% toward forward, each direction negated and with the
				// lever's up as up.
				Lever lv = screw.GetComponent<Lever>();
				
				if (lv) {
					
					var direction = go.transform.position - screw.transform.position;
					
					var rotation = Quaternion.LookRotation (direction); 
					
					sequence.Append (_pivot.transform.DORotate (rotation.eulerAngles, 1, RotateMode.Fast).SetEase (Ease.OutExpo));
					
					sequence.Join (_pivot.transform.DOMove (screw.position, 0.8f).SetEase (Ease.InBack));

					direction = Vector3.Slerp (-screw.transform.up, screw.transform.forward, 0.8f)*-1;
					
					rotation = Quaternion.LookRotation (direction,screw.transform.up); 
					
					sequence.Append (_pivot.transform.DORotate (rotation.eulerAngles, 0.5f, RotateMode.Fast).SetEase (Ease.OutExpo));
					
					direction =  Vector3.Slerp (-screw.transform.up, screw.transform.forward, 0.4f)*-1;
					
					rotation = Quaternion.LookRotation (direction,screw.transform.up); 
					
					sequence.Append (_pivot.transform.DORotate (rotation.eulerAngles, 0.25f, RotateMode.Fast).SetEase (Ease.OutExpo));
				}
				
			}
			
			// Runs once the whole tween has played: restore the tool's parent and pose, unlock the
			// user, then complete the handle so callers resume only after this cleanup.
			sequence.OnComplete (() => 
			                     {
				
				
				DestroyAnimationAnchor ();
				
				activeUser.locked = false;
				
				_unscrewSequence.Complete ();
			});

			currentSequence = sequence;
			
			return _unscrewSequence;
		}
		
		/// <summary>
		/// Mirror of Unscrew: screws turn by -45° per step and move against localOffsetDirection,
		/// the tool moves forward, and Lever children are ignored.
		/// </summary>
		public Utils.Sequence Screw (GameObject go) {

			StopAnimation ();
			
			_screwSequence = new Utils.Sequence ();
			
			activeUser.locked = true;

			CreateAnimationAnchor ();
			
			Sequence sequence = DOTween.Sequence ();
			
			Vector3 ie = transform.localPosition;
			
			foreach (Transform screw in go.transform) {
				
				Screw scd = screw.GetComponent<Screw>();
				
				if (scd) {
					
					// Joined rather than appended, so the move starts with the previous insertion:
					// at time zero for the first screw, and alongside the previous screw's last
					// turn step for later ones. The rotation below waits until the sequence's
					// current end.
					sequence.Join (_pivot.transform.DOMove (screw.position, 0.4f).SetEase (Ease.InBack));
					
					
					var direction = -screw.transform.forward;
					
					var rotation = Quaternion.LookRotation (direction); 
					
					
					sequence.Append (_pivot.transform.DORotate (rotation.eulerAngles, 0.5f, RotateMode.Fast).SetEase (Ease.OutExpo));
					
					
					float currentTurnOffset = scd.oneTurnOffset*0.75f/6;
					
					Vector3 posScrew = screw.localPosition;
					
					Vector3 posObj = ie;
					
					for (int i = 0; i < 6; i++) {
						// Pivot turns take 0.15 s while the joined screw turn and moves take 0.2
						// s, so each step still lasts 0.2 s.
						sequence.Append (_pivot.transform.DOLocalRotate (new Vector3 (0, 0, -45), 0.15f, RotateMode.LocalAxisAdd).SetEase (Ease.InBack));
						
						sequence.Join (screw.DOLocalRotate (new Vector3 (0, 0, -45), 0.2f, RotateMode.LocalAxisAdd).SetEase (Ease.InBack));
						
						posScrew -= scd.localOffsetDirection * currentTurnOffset;
						
						sequence.Join (screw.DOLocalMove (posScrew, 0.2f).SetEase (Ease.InBack));
						
						
						// The tool advances along its local +Z as the screw goes in.
						posObj += Vector3.forward * currentTurnOffset;
						
						sequence.Join (transform.DOLocalMove (posObj, 0.2f).SetEase (Ease.InBack));
						
					}
					
				}
				
			}
			
			sequence.OnComplete (() => 
			                     {
				
				
				DestroyAnimationAnchor ();
				
				activeUser.locked = false;
				
				_screwSequence.Complete ();
			});
			
			currentSequence = sequence;
			
			return _screwSequence;
			
		}
		
		#region replay
		
		/// <summary>
		/// One recorded frame, holding only the replay unique id of the current target.
		/// </summary>
		private class FrameData
		{
			public string target;
			
			public FrameData () {}
			
			/// <summary>
			/// Frames compare equal when their target ids match; the hash below is built from the
			/// id alone to agree with this.
			/// </summary>
			public override bool Equals (object obj) {
				bool equals = (obj is FrameData);
				if (equals) {
					if (target != (obj as FrameData).target)
						equals = false;
				}
				return equals;
			}
			
			public override int GetHashCode () {
				int hash = 13;
				hash = (hash * 7) + target.GetHashCode ();
				return hash;
			}
			public override string ToString () {
				return string.Format ("{0} ITargetScrewdriver: {1}", ReplayManager.prefix, target);
			}
		}

		private ReplayData<FrameData> data = new ReplayData<FrameData> ();

		public void ReplayAwake () {

		}
		
		public void ReplayPreUpdate () {
			
		}
		
		public void ReplayUpdateRecording () {
			// Targets are raycast only while the tool is active, its user is present and unlocked,
			// input is active and the target isn't locked; otherwise the last target stays.
			if (active && activeUser != null && !activeUser.locked && input.active && !targetLocked) {
				target = RaycastWith<ITargetScrewdriver>();
			}
		}
		
		public void ReplayUpdateReplaying () {
			if (data.lastFrameLoaded) {
				// Only after a frame has been loaded is the stored id resolved back to a target
				// component. Assigning it goes through the property, so Start/Stop/Update and
				// highlighting run as during recording.
				target = ReplayManager.instance.GetReplayObjectComponent<ITargetScrewdriver>(data.fd1.target);
			}
		}
		
		public void ReplayUpdate () {
			
			// Shared by recording and replay: while the user is unlocked, the target gets
			// OnInteract on every update.
			if (activeUser != null && !activeUser.locked) {
				if (target != null) {
					target.OnInteract (this);
				}
				
				// locked is read again after OnInteract, so a lock set during that call keeps
				// Button1 from releasing the tool in the same update.
				if (!activeUser.locked && input.buttonDown.Contains (ButtonID.Button1)) {
					activeUser.Release (gameObject, true);
				}
			}		
		}
		
		public void ReplayPostUpdate () {
			
		}
		
		public void SaveData (long tick, long subtick) {
			// save current state for this object
			FrameData nfd = new FrameData ();
			// Only the target's id is stored; the tool's pose and animation aren't part of the
			// frame.
			nfd.target = ReplayManager.instance.GetReplayUniqueId(target);
			
			data.SaveFrame (tick, subtick, nfd);
		}
		
		public void LoadData (long tick, long subtick, float ratio) {
			// load 2 closest frameIDs of tick/subtick for this object
			
			data.LoadFrame (tick, subtick, ratio);
		}
		
		/// <summary>
		/// The setter uses an as-cast, so data of another ReplayData type sets data to null.
		/// </summary>
		public IReplayData replayData { get {return data;} set{ data = value as ReplayData<FrameData>; } }
		public string replayId { get { return _replayId; } set { _replayId = value; } }
		
		#endregion
	}
}
