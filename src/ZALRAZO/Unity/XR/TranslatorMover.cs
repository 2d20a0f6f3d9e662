using UnityEngine;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// The translating twin of RotatorMover (base of SlidingDoor): the object slides in its
	/// parent's space between closedPosition and openedPosition. A press toggles it with a tween;
	/// a grab makes it follow the hand along the closed-opened line and snap on release.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Target/Translator (Mover) [ITargetDefault]")]
	public class TranslatorMover : MoverBase
	{
		#region Public Fields

		[Tooltip("Local position when opened.")]
		public Vector3 openedPosition;
		[Tooltip("Local position when closed.")]
		public Vector3 closedPosition;

		[Tooltip("On release, the mover snaps to the nearer end when it is within this distance of it; 0 leaves it where it was released.")]
		public float snapDistance;

		#endregion

		#region Private Fields

		// Offset along the closed-opened line between the mover and the hand, taken at grab time
		// so the mover does not jump to the hand.
		private float grabOffset;
		private bool grabStarted;

		#endregion

		#region Private raw class methods

		protected void Start()
		{
			switch (this.onStart)
			{
				case Init.ImmediateClose:
					transform.localPosition = closedPosition;
					state = State.Closed;
					break;
				case Init.AnimateClose:
					Close(spring: Spring.None);
					break;
				case Init.ImmediateOpen:
					transform.localPosition = openedPosition;
					state = State.Opened;
					break;
				case Init.AnimateOpen:
					Open(spring: Spring.None);
					break;
			}
		}

		#endregion

		#region Private Helper Tools

		/// <summary>
		/// Where a local point lies on the closed-opened line: 0 at closedPosition, 1 at
		/// openedPosition (not clamped).
		/// </summary>
		private float GetRatio(Vector3 localPoint)
		{
			Vector3 line = openedPosition - closedPosition;
			float sqrLength = line.sqrMagnitude;
			if (sqrLength <= 0F)
			{
				return 0F;
			}
			return Vector3.Dot(localPoint - closedPosition, line) / sqrLength;
		}

		private Vector3 ToLocal(Vector3 worldPoint)
		{
			return transform.parent ? transform.parent.InverseTransformPoint(worldPoint) : worldPoint;
		}

		/// <summary>
		/// Opens when the mover is within snapDistance of the opened end and nearer to it than to
		/// the closed end, otherwise closes when within snapDistance of the closed end.
		/// </summary>
		private void Snap()
		{
			float distanceToOpen = Vector3.Distance(transform.localPosition, openedPosition);
			float distanceToClose = Vector3.Distance(transform.localPosition, closedPosition);
			if (distanceToOpen <= snapDistance && distanceToOpen <= distanceToClose)
			{
				if (PlayMode.application.isPlaying)
				{
					Open(spring);
				}
				else
				{
					ManualOpen();
				}
			}
			else if (distanceToClose <= snapDistance)
			{
				if (PlayMode.application.isPlaying)
				{
					Close(spring);
				}
				else
				{
					ManualClose();
				}
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Moves the mover toward the hand projected on the closed-opened line (kept between both
		/// ends), smoothed by speed times deltaTime.
		/// </summary>
		protected override void GrabMover(IUserDevice userDevice)
		{
			base.GrabMover(userDevice);

			float handRatio = GetRatio(ToLocal(userDevice.activeUser.GetHand(userDevice.side).transform.position));
			if (!grabStarted)
			{
				grabOffset = GetRatio(transform.localPosition) - handRatio;
				grabStarted = true;
			}
			float ratio = Mathf.Clamp01(handRatio + grabOffset);
			Vector3 desiredPosition = Vector3.Lerp(closedPosition, openedPosition, ratio);
			transform.localPosition = Vector3.Lerp(transform.localPosition, desiredPosition, Time.deltaTime * speed);
		}

		#endregion

		#region Public Methods

		public override Sequence Open(Spring spring)
		{
			state = State.Opening;
			bool isNewSequence = false;
			Sequence s = base.Open(spring);
			// As in RotatorMover: the move is joined into a fresh sequence, or appended after the
			// constraints' steps.
			if (s == null)
			{
				s = DOTween.Sequence();
				isNewSequence = true;
			}

			Tweener t = transform.DOLocalMove(openedPosition, openingSpeed).SetEase(openingEase);
			if (isNewSequence)
			{
				s.Join(t);
			}
			else
			{
				s.Append(t);
			}

			s.OnComplete(() =>
			{
				state = State.Opened;
				if (spring == Spring.Close)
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

			Tweener t = transform.DOLocalMove(closedPosition, closingSpeed).SetEase(closingEase);
			if (isNewSequence)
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

		public override void ManualOpen()
		{
			if (PlayMode.application.isPlaying)
			{
				Kill(false);
				Open(Spring.None);
			}
			else
			{
				transform.localPosition = openedPosition;
				state = State.Opened;
			}
		}

		public override void ManualClose()
		{
			if (PlayMode.application.isPlaying)
			{
				Kill(false);
				Close(Spring.None);
			}
			else
			{
				transform.localPosition = closedPosition;
				state = State.Closed;
			}
		}

		public override void SetAsOpen()
		{
			openedPosition = transform.localPosition;
		}

		public override void SetAsClosed()
		{
			closedPosition = transform.localPosition;
		}

		#endregion

		#region Interface Implementations

		/// <summary>
		/// Same buttons as RotatorMover: Item1 on a grab follows the hand until Item1 is released,
		/// then snaps; Item1 otherwise toggles open and closed.
		/// </summary>
		public override void OnInteract(IUserDevice userDevice)
		{
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				if (userDevice.input.buttonDown.Contains(ButtonID.Item1))
				{
					if (userDevice.targetGrabbed)
					{
						userDevice.targetLocked = true;
						Kill(false);
						grabStarted = false;
					}
					else
					{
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
					grabStarted = false;
					if (snapDistance > 0F)
					{
						Snap();
					}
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
