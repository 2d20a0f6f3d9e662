using System;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Battery and connection of one PSMove pad in the controller panel (UIController), with the
	/// toggles that give the pad to no hand, the left or the right hand. Each state shows the
	/// child object of the same name (NoBattery, EmptyBattery, ...).
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/UI/UI Battery")]
	public class UIBattery : MonoBehaviour
	{
		public enum State
		{
			NoBattery,
			EmptyBattery,
			LowBattery,
			HalfBattery,
			ChargedBattery,
			FullBattery,
		}

		public Toggle assignNone;
		public Toggle assignLeft;
		public Toggle assignRight;
		public ToggleGroup assignGroup;

		/// <summary>
		/// Bluetooth address of the pad shown.
		/// </summary>
		public Text controllerAddress;

		[Header("Feedback")]
		public GameObject connectedFeedback;
		public GameObject chargingFeedback;
		public GameObject dyingFeedback;
		public GameObject identifyFeedback;

		/// <summary>
		/// Raised when the pad connects or disconnects.
		/// </summary>
		public event Action<bool> OnConnected;

		[SerializeField]
		State _state = State.NoBattery;
		bool _connected;
		bool _charging;
		bool _dying;
		bool _identify;

		public bool connected
		{
			get { return _connected; }
			set
			{
				if (_connected != value)
				{
					_connected = value;
					Show(connectedFeedback, value);
					if (OnConnected != null)
					{
						OnConnected(value);
					}
				}
			}
		}

		public bool charging
		{
			get { return _charging; }
			set
			{
				_charging = value;
				Show(chargingFeedback, value);
			}
		}

		public bool dying
		{
			get { return _dying; }
			set
			{
				_dying = value;
				Show(dyingFeedback, value);
			}
		}

		/// <summary>
		/// Set while the pad's PS button is pressed during identification.
		/// </summary>
		public bool identify
		{
			get { return _identify; }
			set
			{
				_identify = value;
				Show(identifyFeedback, value);
			}
		}

		public State state
		{
			get { return _state; }
			set
			{
				_state = value;
				foreach (State item in Enum.GetValues(typeof(State)))
				{
					Transform icon = transform.Find(item.ToString());
					if (icon != null)
					{
						icon.gameObject.SetActive(item == value);
					}
				}
			}
		}

		static void Show(GameObject feedback, bool visible)
		{
			if (feedback != null)
			{
				feedback.SetActive(visible);
			}
		}
	}
}
