/*
 * Rotates an object between a closed and an opened Euler pose, either by DOTween animation or by
 * hand while a device grabs it. Rotation is read and written through GetPivotRotation and
 * SetPivotRotation. These express the pose relative to root, and when a pivot is set they swing
 * the object about that pivot's position. OnInteract drives everything: a press while grabbed
 * locks the device and builds a plane through the grab transform, each later call steers the
 * rotation toward the projected hand, and release may snap to the nearer limit. A press without
 * grabbing toggles Open and Close according to state.
 */
using UnityEngine;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/Rotator (Mover) [ITargetDefault]")]
	public class RotatorMover : MoverBase
	{
		#region Public Enumerations

		public enum Axis { X, Y, Z }

		#endregion

		#region Public Fields

		[Tooltip("The rotation will occur aroud this local axis.")]
		public Axis axis = Axis.Y;
		/// <summary>
		/// Euler angles of the pose in root space, applied whole with Quaternion.Euler, so all
		/// three axes are set.
		/// </summary>
		public Vector3 openedRotation;
		public Vector3 closedRotation;
		[Validator.Optional]
		public Transform root;
		[Validator.Optional]
		public Transform pivot;

		public bool useQuaternions;
		public float snapAngle;
		public bool inverseDirection;
		public bool inverseLimitsDirection;

		#endregion

		#region Public enhanced properties

		/// <summary>
		/// Reads or writes the pose through the root/pivot reparenting helpers, so every assignment
		/// (including the tween setter) moves the pivot when one exists.
		/// </summary>
		public Quaternion pivotRotation
		{
			get { return GetPivotRotation(); }
			set { SetPivotRotation(value); }
		}

		#endregion

		#region Private Fields

		private Transform grabTransform;

		/// <summary>
		/// Built on the first locked press and cleared on release, so each new grab measures
		/// against the current pose.
		/// </summary>
		private Plane plane;

		#endregion

		#region Private raw class methods

		/// <summary>
		/// Unity calls this in the editor when the component is added or reset.
		/// </summary>
		protected void Reset()
		{
			root = transform.parent;
		}

		protected void Start()
		{
			// onStart comes from the base class; Immediate cases set the pose and final state at
			// once, Animate cases go through the tween without spring.
			switch (this.onStart)
			{
				case Init.ImmediateClose:
					SetPivotRotation(Quaternion.Euler(closedRotation));
					state = State.Closed;
					break;
				case Init.AnimateClose:
					Close(spring: Spring.None);
					break;
				case Init.ImmediateOpen:
					SetPivotRotation(Quaternion.Euler(openedRotation));
					state = State.Opened;
					break;
				case Init.AnimateOpen:
					Open(spring: Spring.None);
					break;
			}
		}

		protected void OnDrawGizmos()
		{
			if (plane != null)
			{
				plane.DrawNormal();
			}
		}

		#endregion

		#region Private Helper Tools

		/// <summary>
		/// Folds any angle into [0, 360): -90 becomes 270, 450 becomes 90, and 0 passes through 360
		/// and back to 0.
		/// </summary>
		private float BindAngle(float angle)
		{
			angle %= 360F;
			angle = angle > 0F ? angle : 360F + angle;
			return angle % 360F;
		}

		/// <summary>
		/// Signed shortest step from angle to limit, in [-180, 180]: angle 350, limit 10 gives
		/// delta -340, returned as 20.
		/// </summary>
		private float AngleBetween(float angle, float limit)
		{
			float delta = limit - angle;
			float result;
			if (delta < -180F)
			{
				result = 360F + delta;
			}
			else if (delta > 180F)
			{
				result = delta - 360F;
			}
			else
			{
				result = delta;
			}
			return result;
		}

		/// <summary>
		/// Clamps only along the given axis. Example with closed 0, opened 90 and current 350:
		/// closedDelta is 10 and openedDelta is 100. Closed is nearer and its sign +1 matches the
		/// default direction, so the whole closed pose is restored.
		/// </summary>
		private void ClampToLimits(Axis axis)
		{
			int a = (int)axis;
			float angle = BindAngle(pivotRotation.eulerAngles[a]);
			float closed = BindAngle(closedRotation[a]);
			float opened = BindAngle(openedRotation[a]);
			float closedDelta = 0F;
			float openedDelta = 0F;
			closedDelta = AngleBetween(angle, closed);
			openedDelta = AngleBetween(angle, opened);

			float currentDirection = 1F;
			if (inverseLimitsDirection)
			{
				currentDirection = -1F;
			}
			if (Mathf.Abs(closedDelta) < Mathf.Abs(openedDelta))
			{
				if (Mathf.Sign(closedDelta) == currentDirection)
				{
					pivotRotation = Quaternion.Euler(closedRotation);
				}
			}
			else
			{
				if (Mathf.Sign(openedDelta) == -currentDirection)
				{
					pivotRotation = Quaternion.Euler(openedRotation);
				}
			}
		}

		/// <summary>
		/// Picks the nearer pose when it is within snapAngle. Each distance is the absolute value
		/// of the summed signed per-axis deltas. For current (0,80,0), opened (0,90,0) and closed
		/// (0,0,0) it gives 10 and 80, so with snapAngle 15 it opens.
		/// </summary>
		[ContextMenu("Snap")]
		private void Snap()
		{
			Vector3 current = GetPivotRotation().eulerAngles;
			float distanceToOpen = Mathf.DeltaAngle(current.x, openedRotation.x) + Mathf.DeltaAngle(current.y, openedRotation.y) + Mathf.DeltaAngle(current.z, openedRotation.z);
			float distanceToClose = Mathf.DeltaAngle(current.x, closedRotation.x) + Mathf.DeltaAngle(current.y, closedRotation.y) + Mathf.DeltaAngle(current.z, closedRotation.z);
			distanceToOpen = Mathf.Abs(distanceToOpen);
			distanceToClose = Mathf.Abs(distanceToClose);
			if (distanceToOpen <= snapAngle && distanceToOpen <= distanceToClose)
			{
				// In play mode it animates with the inherited spring setting; in edit mode it sets
				// the pose directly.
				if(PlayMode.application.isPlaying)
				{
					Open(spring);
				}
				else
				{
					ManualOpen();
				}
			}
			if(distanceToClose <= snapAngle && distanceToClose <= distanceToOpen)
			{
				if(PlayMode.application.isPlaying)
				{
					Close(spring);
				}
				else
				{
					ManualClose();
				}
			}
		}

		private Tweener DOInternalRotate(Quaternion rotation, float duration)
		{
			Tweener t;
			// Getter and setter closures make every tween step pass through the pivot logic
			// instead of writing a Transform directly.
			t = DOTween.To(DG.Tweening.CustomPlugins.PureQuaternionPlugin.Plug(), () => { return GetPivotRotation(); }, (x) => { SetPivotRotation(x); }, rotation, duration);
			// The tween is targeted at whichever transform actually rotates.
			if(pivot)
			{
				t.SetTarget(pivot);
			}
			else
			{
				t.SetTarget(transform);
			}
			return t;
		}

		private Quaternion GetPivotRotation()
		{
			Quaternion rotation;
			if (pivot)
			{
				// SetParent keeps the world pose, so briefly moving the pivot under root makes
				// localRotation read relative to root; the original parent is restored afterward.
				Transform pivotParent = pivot.parent;
				pivot.SetParent(root);
				rotation = pivot.localRotation;
				pivot.SetParent(pivotParent);
			}
			else
			{
				rotation = transform.localRotation;
			}
			return rotation;
		}

		private void SetPivotRotation(Quaternion rotation)
		{
			if (pivot)
			{
				Transform transformParent = transform.parent;
				Transform pivotParent = pivot.parent;
				Vector3 localScale = transform.localScale;
				Vector3 pivotLocalScale = pivot.localScale;
				// The pivot must leave this transform first, since a pivot made by CreatePivot is
				// its child and parenting this transform under it would otherwise be circular.
				pivot.SetParent(root);
				transform.SetParent(pivot);
				// With this object temporarily a child, rotating the pivot carries it around the
				// pivot's position.
				pivot.localRotation = rotation;
				transform.SetParent(transformParent);
				// Reparenting keeps world scale and rewrites localScale, so both local scales are
				// put back explicitly.
				transform.localScale = localScale;
				pivot.SetParent(pivotParent);
				pivot.localScale = pivotLocalScale;
			}
			else
			{
				transform.localRotation = rotation;
			}
		}

		#endregion

		#region Protected Methods

		protected override void GrabMover(IUserDevice userDevice)
		{
			base.GrabMover(userDevice);

			if (plane != null)
			{
				// The hand is projected onto the rotation plane, and the object's right axis is
				// turned toward the projected point. The turn is a fraction Time.deltaTime * speed
				// per call, so it eases toward the hand.
				Vector3 grabPoint = Math3d.ProjectPointOnPlane(plane.planeNormal, plane.planePoint, userDevice.activeUser.GetHand(userDevice.side).transform.position);
				Vector3 rotationAxis = grabTransform.right;
				if(inverseDirection)
				{
					rotationAxis = -rotationAxis;
				}
				Vector3 desiredAxis = (grabPoint - grabTransform.position).normalized;
				Quaternion desiredRotation = Quaternion.FromToRotation(rotationAxis, desiredAxis) * pivotRotation;
				pivotRotation = Quaternion.Slerp(pivotRotation, desiredRotation, Time.deltaTime * speed);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Only creates a pivot when none is set; it returns null if one already existed. The new
		/// pivot copies this object's world pose and is parented under it.
		/// </summary>
		public GameObject CreatePivot()
		{
			GameObject pivot = null;
			if (this.pivot == null)
			{
				pivot = new GameObject();
				this.pivot = pivot.transform;
				this.pivot.position = transform.position;
				this.pivot.rotation = transform.rotation;
				pivot.name = "[AUTOGEN] Pivot@" + name;
				this.pivot.parent = transform;
			}
			return pivot;
		}

		public override Sequence Open(Spring spring)
		{
			state = State.Opening;
			bool isNewSequence = false;
			// A sequence returned by the base class gets the rotation appended after its own
			// steps; otherwise a fresh sequence holds just the rotation.
			Sequence s = base.Open(spring);
			if (s == null)
			{
				s = DOTween.Sequence();
				isNewSequence = true;
			}

			Tweener t = DOInternalRotate(Quaternion.Euler(openedRotation), openingSpeed).SetEase(openingEase);
			if (isNewSequence)
			{
				s.Join(t);
			}
			else
			{
				s.Append(t);
			}

			// When complete, a Spring.Close request bounces straight back with Close; Close
			// mirrors this with Spring.Open.
			s.OnComplete(() => 
			{ 
				state = State.Opened;
				if(spring == Spring.Close)
				{
					Close(spring);
				}
			});

			_currentSequence = s;
			return s;
		}

		public override Sequence Close(Spring spring)
		{
			state = State.Closing;
			bool isNewSequence = false;
			Sequence s = base.Close(spring);
			if (s == null)
			{
				s = DOTween.Sequence();
				isNewSequence = true;
			}

			Tweener t = DOInternalRotate(Quaternion.Euler(closedRotation), closingSpeed).SetEase(closingEase);
			if(isNewSequence)
			{
				s.Join(t); 
			}
			else
			{
				s.Append(t);
			}

			s.OnComplete(() =>
			{ 
				state = State.Closed;
				if (spring == Spring.Open)
				{
					Open(spring);
				}
			});

			_currentSequence = s;
			return s;
		}

		// direct opening with no animation
		public override void ManualOpen()
		{
			// In play mode this still runs the tweened Open after killing what is running; only in
			// edit mode is the pose set instantly.
			if(PlayMode.application.isPlaying)
			{
				Kill(false);
				Open(Spring.None);
			}
			else
			{
				SetPivotRotation(Quaternion.Euler(openedRotation));
				state = State.Opened;
			}
		}

		// direct closure with no animation
		public override void ManualClose()
		{
			if(PlayMode.application.isPlaying)
			{
				Kill(false);
				Close(Spring.None);
			}
			else
			{
				SetPivotRotation(Quaternion.Euler(closedRotation));
				state = State.Closed;
			}
		}

		public override void SetAsOpen()
		{
			// Stores the current root-relative pose as the new limit.
			openedRotation = GetPivotRotation().eulerAngles;
		}

		public override void SetAsClosed()
		{
			closedRotation = GetPivotRotation().eulerAngles;
		}
		#endregion

		#region Interface Implementations

		public override void OnInteract(IUserDevice userDevice)
		{
			if(Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				if (userDevice.input.buttonDown.Contains(ButtonID.Item1))
				{
					if(userDevice.targetGrabbed)
					{
						// Locking the device makes later calls in this method steer by hand, and
						// any running tween is killed so it does not fight the hand.
						userDevice.targetLocked = true;
						Kill(false);
						if (plane == null)
						{
							if (pivot)
							{
								grabTransform = pivot;
							}
							else
							{
								grabTransform = transform;
							}
							Vector3 normal = Vector3.zero; 
							// The plane normal is the grab transform's axis that matches the
							// chosen axis, so the hand is tracked in the plane of rotation.
							switch(axis)
							{
								case Axis.X:
									normal = grabTransform.right;
									break;
								case Axis.Y:
									normal = grabTransform.up;
									break;
								case Axis.Z:
									normal = grabTransform.forward;
									break;
							}
							plane = new Plane(normal, grabTransform.position);
						}
					}
					else
					{
						// Presses while a tween runs kill it and reverse direction; Moving is
						// treated like Opened.
						switch (state)
						{
							case State.Opened:
								Close(spring);
								break;
							case State.Opening:
								Kill(false);
								Close(spring);
								break;
							case State.Closed:
								Open(spring);
								break;
							case State.Closing:
								Kill(false);
								Open(spring);
								break;
							case State.Moving:
								Close(spring);
								break;
						}
					}
				}
				if (userDevice.input.buttonUp.Contains(ButtonID.Item1) && userDevice.targetLocked)
				{
					userDevice.targetLocked = false;
					if (snapAngle > 0F)
					{
						Snap();
					}
					// Clearing the plane makes GrabMover do nothing until the next locked press
					// rebuilds it.
					plane = null;
				}
				if (userDevice.targetLocked)
				{
					GrabMover(userDevice);
				}
			}
		}

		#endregion
	}

}
