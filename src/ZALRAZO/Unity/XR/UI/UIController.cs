/*
 * Shows battery and connection state for two DualShock pads read through a CaveUser's
 * psmove_Wrapper, and lets the operator assign each pad to the left or right WandNavigation
 * address. Update looks up the battery widgets by child name and refreshes pad details every
 * frame. It also swaps the pads when their addresses are crossed and, while PSL1 is held, polls
 * packets so that pressing PS highlights that pad's widget. Toggle callbacks rewrite the
 * navigation addresses, and _loading mutes them while OnShowBatteryMenu sets the toggles from
 * current state. OnLoadSettings stores the CaveUser that the navigation property reads.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.PSMove;
using DG.Tweening;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIController : UISettings
	{
		[SerializeField]
		private string battery1Name = "Bat1";

		[SerializeField]
		private string battery2Name = "Bat2";

		private UIBattery battery1;

		private UIBattery battery2;

		[SerializeField]
		private Button swapControllers;

		/// <summary>
		/// True between the Poll(Start) and Poll(Stop) calls, so each hold of PSL1 starts and stops
		/// polling exactly once.
		/// </summary>
		private bool polling;

		/// <summary>
		/// Set while toggles are changed from code, so their onValueChanged listeners don't write
		/// addresses back.
		/// </summary>
		private bool _loading;

		/// <summary>
		/// Assigned only by OnLoadSettings; until then navigation returns null.
		/// </summary>
		private CaveUser user;

		/// <summary>
		/// Unscaled time of the last swap, used to keep automatic swaps more than 2 seconds apart.
		/// </summary>
		private float lastSwapTime;

		/// <summary>
		/// Null unless a user is loaded and its active navigation is a WandNavigation.
		/// </summary>
		private WandNavigation navigation
		{
			get
			{
				if (user != null && user.activeNavigation != null && user.activeNavigation is WandNavigation)
				{
					return user.activeNavigation as WandNavigation;
				}
				else
				{
					return null;
				}
			}
		}

		private void Start()
		{
			swapControllers.onClick.AddListener(() =>
			{
				SwapControllers();
			});
		}

		/// <summary>
		/// Transform.Find looks the name up under this transform; the result is null when no such
		/// child exists or it lacks a UIBattery.
		/// </summary>
		private UIBattery FindBattery(string name)
		{
			UIBattery uiBattery = null;

			var battery = transform.Find(name);

			if (battery)
			{
				uiBattery = battery.GetComponent<UIBattery>();
			}

			return uiBattery;
		}

		private void AssignBatteryCallbacks(UIBattery uiBattery)
		{
			uiBattery.assignNone.onValueChanged.AddListener((value) =>
			{
				if (value && !_loading)
				{
					// Whichever side holds this pad's address is given the fixed literal address
					// instead.
					if (navigation.controllerRightAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerRightAddress = "00:00:00:00:00:00";
					}

					if (navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerLeftAddress = "00:00:00:00:00:00";
					}
				}
			});

			uiBattery.assignLeft.onValueChanged.AddListener((value) =>
			{
				if (value && !_loading)
				{
					// If this pad was on the right, the right side takes the old left address, so
					// the two sides trade places. Example: left A, right B, and assigning pad B to
					// the left gives left B, right A.
					if (navigation.controllerRightAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerRightAddress = navigation.controllerLeftAddress;
					}

					navigation.controllerLeftAddress = uiBattery.controllerAddress.text;
				}
			});

			uiBattery.assignRight.onValueChanged.AddListener((value) =>
			{
				if (value && !_loading)
				{
					// Mirror of the left case: a pad moved from left to right hands the old right
					// address to the left.
					if (navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
					{
						navigation.controllerLeftAddress = navigation.controllerRightAddress;
					}

					navigation.controllerRightAddress = uiBattery.controllerAddress.text;
				}
			});

			// Any connection change rebuilds the widget's toggles and address text.
			uiBattery.OnConnected += (connected) =>
			{
				OnShowBatteryMenu(uiBattery);
			};

			uiBattery.gameObject.SetActive(true);
		}

		private void Update()
		{
			// Once the lookup succeeds the field is non-null, so callbacks are attached only on
			// that first frame.
			if (battery1 == null)
			{
				battery1 = FindBattery(battery1Name);
				AssignBatteryCallbacks(battery1);
			}

			if (battery2 == null)
			{
				battery2 = FindBattery(battery2Name);
				AssignBatteryCallbacks(battery2);
			}

			if (NotifyManager.isActiveUserAssigned && battery1 && battery2 && NotifyManager.instance.activeUser is CaveUser)
			{
				CaveUser user = NotifyManager.instance.activeUser as CaveUser;

				if (user.input.psmove_Wrapper != null)
				{
					DsDetail detail1 = user.input.psmove_Wrapper.GetDetail(DsPadId.DualShock_1);
					UpdateBatteryState(detail1, battery1);

					DsDetail detail2 = user.input.psmove_Wrapper.GetDetail(DsPadId.DualShock_2);
					UpdateBatteryState(detail2, battery2);

					if (detail1 != null && detail2 != null && navigation != null)
					{
						// Crossed addresses (pad 1 on the right, pad 2 on the left) trigger an
						// automatic swap when at least one pad is connected, at most once every 2
						// seconds of unscaled time.
						if (detail1.local == navigation.controllerRightAddress && detail2.local == navigation.controllerLeftAddress)
						{
							if (detail1.state == DsState.Connected || detail2.state == DsState.Connected)
							{
								if (Time.unscaledTime - lastSwapTime > 2)
								{
									SwapControllers();
								}
							}
						}
					}

					// Holding PSL1 on either hand keeps polling; releasing it stops polling and
					// clears both identify highlights.
					bool pressed = user.input.right.buttonPressed.Contains(ButtonID.PSL1) || user.input.left.buttonPressed.Contains(ButtonID.PSL1);

					if (pressed)
					{
						if (!polling)
						{
							user.input.psmove_Wrapper.Poll(PollState.Start);
							polling = true;
						}

						DsPacket packet = user.input.psmove_Wrapper.Poll(PollState.Get);

						if (packet != null)
						{
							if (packet.Button(Ds3Button.PS))
							{
								// A packet with PS pressed highlights the sending pad's widget and
								// clears the other.
								battery1.identify = packet.Detail.pad == DsPadId.DualShock_1;
								battery2.identify = packet.Detail.pad == DsPadId.DualShock_2;
							}
						}
					}
					else
					{
						if (polling)
						{
							user.input.psmove_Wrapper.Poll(PollState.Stop);

							battery1.identify = false;
							battery2.identify = false;

							polling = false;
						}
					}
				}
			}
		}

		private void UpdateBatteryState(DsDetail pad, UIBattery battery)
		{
			if (pad != null)
			{
				battery.connected = pad.state == DsState.Connected;

				// BATTERY_CHARGING_DONE shows as full, like BATTERY_04; BATTERY_CHARGING only sets
				// charging and keeps the previous state.
				switch (pad.charge)
				{
					case DsBattery.BATTERY_NONE:
						battery.charging = false;
						battery.state = UIBattery.State.NoBattery;
						break;

					case DsBattery.BATTERY_SHUTDOWN:
						battery.charging = false;
						battery.state = UIBattery.State.EmptyBattery;
						battery.dying = true;
						break;

					case DsBattery.BATTERY_01:
						battery.charging = false;
						battery.state = UIBattery.State.LowBattery;
						break;

					case DsBattery.BATTERY_02:
						battery.charging = false;
						battery.state = UIBattery.State.HalfBattery;
						break;

					case DsBattery.BATTERY_03:
						battery.charging = false;
						battery.state = UIBattery.State.ChargedBattery;
						break;

					case DsBattery.BATTERY_04:
						battery.charging = false;
						battery.state = UIBattery.State.FullBattery;
						break;

					case DsBattery.BATTERY_CHARGING_DONE:
						battery.charging = false;
						battery.state = UIBattery.State.FullBattery;
						break;

					case DsBattery.BATTERY_CHARGING:
						battery.charging = true;
						break;
				}
			}
		}

		public void SwapControllers()
		{
			if (NotifyManager.instance.activeUser is CaveUser)
			{
				CaveUser user = NotifyManager.instance.activeUser as CaveUser;

				if (user.input.psmove_Wrapper != null)
				{
					// The swap is requested through Promote(DualShock_2); the button icon then
					// spins 180 degrees over one second and snaps back to zero rotation.
					user.input.psmove_Wrapper.Promote(DsPadId.DualShock_2);

					swapControllers.targetGraphic.rectTransform.DOLocalRotate(new Vector3(0, 0, -180), 1, RotateMode.FastBeyond360).OnComplete(delegate ()
					{
						swapControllers.targetGraphic.rectTransform.localEulerAngles = Vector3.zero;
					});

					// Manual swaps record the time too, so they also hold off the automatic swap
					// for 2 seconds.
					lastSwapTime = Time.unscaledTime;
				}
			}
		}

		public void OnShowBatteryMenu(UIBattery uiBattery)
		{
			Debug.LogFormat("OnShowBatteryMenu {0}", uiBattery);

			// Only the two known widgets map to a pad; any other widget leaves padId at NONE and
			// is ignored.
			DsPadId padId = DsPadId.NONE;

			if (uiBattery == battery1)
			{
				padId = DsPadId.DualShock_1;
			}
			else if (uiBattery == battery2)
			{
				padId = DsPadId.DualShock_2;
			}

			if (padId != DsPadId.NONE)
			{
				CaveUser user = NotifyManager.instance.activeUser as CaveUser;
				DsDetail detail = user.input.psmove_Wrapper.GetDetail(padId);

				if (detail != null && uiBattery.controllerAddress)
				{
					// Blocks the toggle listeners during the changes below. A disconnected pad
					// leaves every toggle off and non-interactive.
					_loading = true;

					uiBattery.assignGroup.SetAllTogglesOff();

					uiBattery.controllerAddress.text = detail.local;

					bool connected = detail.state == DsState.Connected;

					uiBattery.assignNone.interactable = connected;
					uiBattery.assignLeft.interactable = connected;
					uiBattery.assignRight.interactable = connected;

					if (connected)
					{
						// Right is checked first, so it wins when the address matches both sides.
						if (detail.local == navigation.controllerRightAddress)
						{
							uiBattery.assignRight.isOn = true;
						}
						else if (detail.local == navigation.controllerLeftAddress)
						{
							uiBattery.assignLeft.isOn = true;
						}
						else
						{
							uiBattery.assignNone.isOn = true;
						}
					}

					_loading = false;
				}
			}
		}

		/// <summary>
		/// Only a CaveUser sender is accepted: it is stored for navigation and the panel is
		/// activated; the result tells whether the sender was used.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool hasChanged = false;

			if (sender is CaveUser)
			{
				hasChanged = true;

				_loading = true;

				user = sender as CaveUser;

				gameObject.SetActive(true);

				_loading = false;
			}

			return hasChanged;
		}
	}
}
