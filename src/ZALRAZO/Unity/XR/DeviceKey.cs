using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Key held in the hand: it points at ITargetKey targets (KeyHole) and calls their OnInteract
	/// each frame. When a KeyHole accepts it, the key goes into the hole, turns about its Z axis
	/// (the hole's axis), locks or unlocks the hole's ILockable, and comes back to the hand. The
	/// user is locked while the key is away; Release lets the key go.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Devices/Key (DeviceKey)")]
	public class DeviceKey : DeviceBase, IReplayable
	{
		[Tooltip("Angle the key turns about its Z axis to lock; unlocking turns it the other way.")]
		public float turnAngle = 90f;

		[Tooltip("Duration of each step: into the hole, the turn, back to the hand.")]
		public float stepDuration = 0.5f;

		private ITargetKey _target;

		private Sequence currentSequence;

		#region DEVICE
		protected override void ClearTargets()
		{
			target = null;
		}

		public override List<Type> targetTypes
		{
			get
			{
				if (_targetTypes == null)
				{
					_targetTypes = new List<Type>();
					_targetTypes.Add(typeof(ITargetKey));
				}
				return _targetTypes;
			}
		}

		/// <summary>
		/// A new target gets Enter (and the highlight when it accepts), the old one Exit; the same
		/// target gets Stay.
		/// </summary>
		public ITargetKey target
		{
			get { return _target; }
			set
			{
				if (_target != value)
				{
					if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Exit, this))
					{
						activeTargets.Remove(_target);
						NotifyManager.highlight.Off(_target.gameObject);
					}

					_target = value;

					if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Enter, this))
					{
						activeTargets.Add(_target);
						NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true);
					}
				}
				else
				{
					if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Stay, this))
					{
					}
				}
			}
		}

		public override Highlight.Color highlightColor
		{
			get { return Highlight.Color.Primary; }
			set { }
		}
		#endregion

		#region MONOBEHAVIOUR
		void Reset()
		{
			GenerateReplayId();
		}

		void Start()
		{
			ReplayManager.GetOrCreateInstance().Register(this);
		}
		#endregion

		#region KEY
		/// <summary>
		/// Locks the hole's lockable with this key (called by KeyHole.OnInteract).
		/// </summary>
		public void Lock(KeyHole keyHole)
		{
			Turn(keyHole, true);
		}

		/// <summary>
		/// Unlocks the hole's lockable with this key (called by KeyHole.OnInteract).
		/// </summary>
		public void Unlock(KeyHole keyHole)
		{
			Turn(keyHole, false);
		}

		/// <summary>
		/// Completing the running animation first applies its lock change and gives the key back
		/// to the hand (completing the insert step starts the way back, which is completed too)
		/// before a new one starts.
		/// </summary>
		private void StopAnimation()
		{
			while (currentSequence != null)
			{
				Sequence sequence = currentSequence;
				currentSequence = null;
				sequence.Complete();
			}
		}

		private void Turn(KeyHole keyHole, bool lockIt)
		{
			StopAnimation();

			ILockable lockable = keyHole.lockable;
			if (lockable == null)
			{
				Debug.LogErrorFormat("{0} Key hole {1} has no ILockable target", ReplayManager.prefix, keyHole.name);
				return;
			}

			Transform hole = keyHole.hole ? keyHole.hole : keyHole.transform;
			IUser user = activeUser;
			if (user != null)
			{
				user.locked = true;
			}

			// The pose in the hand, to come back to.
			Vector3 localPosition = transform.localPosition;
			Quaternion localRotation = transform.localRotation;

			Sequence insert = DOTween.Sequence();
			insert.Append(transform.DOMove(hole.position, stepDuration).SetEase(Ease.OutQuad));
			insert.Join(transform.DORotate(hole.rotation.eulerAngles, stepDuration, RotateMode.Fast).SetEase(Ease.OutQuad));
			insert.Append(transform.DOLocalRotate(new Vector3(0f, 0f, lockIt ? turnAngle : -turnAngle), stepDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InQuad));
			insert.OnComplete(() =>
			{
				if (lockIt)
				{
					lockable.Lock();
				}
				else
				{
					lockable.Unlock();
				}

				Sequence back = DOTween.Sequence();
				back.Append(transform.DOLocalMove(localPosition, stepDuration).SetEase(Ease.OutQuad));
				back.Join(transform.DOLocalRotate(localRotation.eulerAngles, stepDuration, RotateMode.Fast).SetEase(Ease.OutQuad));
				back.OnComplete(() =>
				{
					if (user != null)
					{
						user.locked = false;
					}
				});
				currentSequence = back;
			});

			currentSequence = insert;
		}
		#endregion

		#region replay
		private class FrameData
		{
			public string target;

			public override bool Equals(object obj)
			{
				bool equals = obj is FrameData;
				if (equals && target != (obj as FrameData).target)
				{
					equals = false;
				}
				return equals;
			}

			public override int GetHashCode()
			{
				int hash = 13;
				hash = (hash * 7) + (target == null ? 0 : target.GetHashCode());
				return hash;
			}

			public override string ToString()
			{
				return string.Format("{0} ITargetKey: {1}", ReplayManager.prefix, target);
			}
		}

		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		public void ReplayAwake() { }

		public void ReplayPreUpdate() { }

		/// <summary>
		/// The target is searched only while the key can target and is not held on a target.
		/// </summary>
		public void ReplayUpdateRecording()
		{
			if (targeterReady)
			{
				if (!targetLocked)
				{
					target = RaycastWith<ITargetKey>();
				}
			}
			else
			{
				target = null;
			}
		}

		public void ReplayUpdateReplaying()
		{
			if (data.lastFrameLoaded)
			{
				target = ReplayManager.instance.GetReplayObjectComponent<ITargetKey>(data.fd1.target);
			}
		}

		/// <summary>
		/// While the key is turning the user is locked: no interaction and no release.
		/// </summary>
		public void ReplayUpdate()
		{
			if (activeUser != null && !activeUser.locked)
			{
				if (target != null)
				{
					target.OnInteract(this);
				}

				if (!activeUser.locked && input.buttonDown.Contains(ButtonID.Release))
				{
					activeUser.Release(gameObject, true);
				}
			}
		}

		public void ReplayPostUpdate() { }

		public void SaveData(long tick, long subtick)
		{
			FrameData nfd = new FrameData();
			nfd.target = ReplayManager.instance.GetReplayUniqueId(target);
			data.SaveFrame(tick, subtick, nfd);
		}

		public void LoadData(long tick, long subtick, float ratio)
		{
			data.LoadFrame(tick, subtick, ratio);
		}

		public IReplayData replayData { get { return data; } set { data = value as ReplayData<FrameData>; } }
		public string replayId { get { return _replayId; } set { _replayId = value; } }
		#endregion
	}
}
