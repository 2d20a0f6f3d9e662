/*
 * Stores container items in predefined slots. When the base Container accepts an item, it finds
 * the SafetyBoxSlot under slotParent whose reference is that item's GameObject. The item is
 * reparented to that slot and flown in along a raised curved path, while rotation and scale tween
 * in the same sequence. Only the most recent sequence is kept, and Kill, Complete and Remove act
 * on it. Logging is lazy and compiled in only when DEBUG_SAFETYBOX is defined.
 */
using System.Diagnostics;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using DG.Tweening;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/SafetyBox (Container) [ITargetDefault]")]
	public class SafetyBox : Container, ITargetDefault, ISequence
	{
		#region Public Enumerations

		public enum State { Ready }
		public enum Mode { Filling, Using }

		#endregion

		#region Class Serialized Members

		[Header("Safety Box Settings")]

		[SerializeField]
		private bool _active = true;


		public Mode mode;

		[Tooltip("Parent of the SafetyBoxSlots, will take this transform if left void.")]
		public Transform slotParent;

		#endregion

		#region Public Enhanced Properties

		public State state { get { return _state; } }

		#endregion


		#region Private Raw Class Types

		private GameObject mainAnchor;

		#endregion

		#region Private Time Management

		private Sequence currentSequence;

		#endregion

		#region Private Enhanced Properties

		private State _state;

		#endregion

		#region Private Static Fields

		private static ILogger _logger;

		#endregion

		#region Private raw Class Methods

		private void Start()
		{
			// Slots are searched under slotParent, so it defaults to this object.
			if(!slotParent)
			{
				slotParent = this.transform;
			}

			mainAnchor = new GameObject();
			mainAnchor.name = "MainAnchor";
			mainAnchor.transform.parent = this.transform;
			mainAnchor.transform.localPosition = Vector3.zero;
		}

		#endregion

		#region Private Helper Methods

		private Sequence MoveToSlot(ContainerItem item, SafetyBoxSlot slot)
		{
			// Reparenting keeps the world pose, so the local path starts from where the item is
			// and ends at the slot origin.
			item.transform.parent = slot.transform;
			// The midpoint sits 80 to 100 percent of the way to the slot and 0.2 above it along
			// the slot's local y, giving an arc.
			Vector3 middlePosition = Vector3.Lerp(item.transform.localPosition, Vector3.zero, Random.Range(0.8F, 1F));
			middlePosition.y += 0.2F;
			Vector3[] path = new Vector3[] { item.transform.localPosition, middlePosition, Vector3.zero };
			// World distance in units serves as the base duration: a distance of 6 clamps to 4
			// seconds and 0.1 to 0.5.
			float duration = Vector3.Distance(item.transform.position, slot.transform.position);
			duration = Mathf.Clamp(duration, 0.5F, 4F);
			duration = item.ComputeDurationAndResetSpeed(duration);
			Sequence s = DOTween.Sequence();
			// Rotation, scale and path all run together over the same duration.
			s.Append(item.transform.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.InBack));
			s.Join(item.transform.DOScale(slot.transform.lossyScale, duration).SetEase(Ease.InBack));
			s.Join(item.transform.DOLocalPath(path, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.InQuad));
			currentSequence = s;
			return s;
		}

		#endregion

		#region Public Methods

		public override bool Add(ContainerItem item)
		{
			bool result = false;
			if(base.Add(item))
			{
				// Stops tweens already running on the item so they do not fight the slot move.
				item.transform.DOKill(false);
				SafetyBoxSlot[] slots = slotParent.GetComponentsInChildren<SafetyBoxSlot>();
				for(int i = 0; i < slots.Length; ++i)
				{
					// Only the first slot whose reference matches gets the item; with no match the
					// item is still accepted but not moved.
					if(slots[i].reference == item.gameObject)
					{
						MoveToSlot(item, slots[i]);
						break;
					}
				}
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// A stored item is removed (base.Remove sends "removed") and the current move sequence
		/// killed, even when that sequence belongs to another item.
		/// </summary>
		public override bool Remove(ContainerItem item)
		{
			bool result = false;
			bool m1 = base.Remove(item);
			if(m1)
			{
				items.Remove(item);
				Kill(false);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Only the last sequence started is affected; it does nothing before any move.
		/// </summary>
		public void Kill(bool complete = false)
		{
			if(currentSequence != null)
			{
				currentSequence.Kill(complete);
			}
		}

		public void Complete(bool withCallbacks = true)
		{
			if(currentSequence != null)
			{
				currentSequence.Complete(withCallbacks);
			}
		}

		#endregion

		#region Interface Implementations

		public bool active 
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

		public bool allowPicking = true;

		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool result = false;
			// The two checks use |= rather than ||, so both always run, and the pointer is
			// accepted if either interface validates it.
			result |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
			result |= Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);
			return result;
		}

		public void OnInteract(IUserDevice userDevice)
		{
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				if(userDevice.input.buttonDown.Contains(ButtonID.Item1))
				{
				}
			}
			if (Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice))
			{
				if (userDevice.input.buttonDown.Contains(ButtonID.Item1))
				{
				}
			}
		}

		#endregion

		#region Public Static Properties

		public static ILogger logger
		{
			get 
			{ 
				// If no ILogging implementation is registered, _logger stays null and the lookup
				// is repeated on the next access.
				if(_logger == null)
				{
					ILogging loggingImplementator = Implementator.Get<ILogging>();
					if(loggingImplementator != null)
					{
						_logger = loggingImplementator.Get("UnityLogger", "SAFETYBOX");
					}
				}
				return _logger; 
			}
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Without DEBUG_SAFETYBOX defined, calls are removed at compile time, argument evaluation
		/// included.
		/// </summary>
		[Conditional("DEBUG_SAFETYBOX")]
		private static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		#endregion

	}
}
