// Stand-in for SteamVR (Valve.VR): the controller input (SteamVR_Controller with its Device), the button ids
// (EVRButtonId) and the headset fade (SteamVR_Fade). No headset or controller is here: what the controllers hold,
// which of them is connected and which is the rightmost/leftmost is plain state that the host sets
// (Device.SetPress, Device.SetAxis, Device.connected, SetDeviceIndex). As in SteamVR, a device takes its new state
// at its first read in a frame, and GetPressDown/Up compare it with the state it had the frame before.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace Valve.VR
{
	public enum EVRButtonId
	{
		k_EButton_System = 0,
		k_EButton_ApplicationMenu = 1,
		k_EButton_Grip = 2,
		k_EButton_DPad_Left = 3,
		k_EButton_DPad_Up = 4,
		k_EButton_DPad_Right = 5,
		k_EButton_DPad_Down = 6,
		k_EButton_A = 7,
		k_EButton_Axis0 = 32,
		k_EButton_Axis1 = 33,
		k_EButton_Axis2 = 34,
		k_EButton_Axis3 = 35,
		k_EButton_Axis4 = 36,
	}

	public class SteamVR_Controller
	{
		public enum DeviceRelation
		{
			First,
			Leftmost,
			Rightmost,
			FarthestLeft,
			FarthestRight,
		}

		public class Device
		{
			readonly HashSet<EVRButtonId> _pressed = new HashSet<EVRButtonId>();
			readonly Dictionary<EVRButtonId, Vector2> _axes = new Dictionary<EVRButtonId, Vector2>();
			HashSet<EVRButtonId> _frame = new HashSet<EVRButtonId>(), _lastFrame = new HashSet<EVRButtonId>();
			Dictionary<EVRButtonId, Vector2> _frameAxes = new Dictionary<EVRButtonId, Vector2>();
			int _frameCount = -1;

			public Device(uint i)
			{
				index = i;
			}

			public uint index { get; private set; }

			/// <summary>Stand-in state: the controller is switched on and tracked.</summary>
			public bool connected { get; set; }

			public bool valid
			{
				get { return connected; }
			}

			/// <summary>Stand-in: presses (true) or releases a button.</summary>
			public void SetPress(EVRButtonId button, bool pressed)
			{
				if (pressed)
					_pressed.Add(button);
				else
					_pressed.Remove(button);
			}

			/// <summary>Stand-in: the value of an axis (pad x/y, trigger in x).</summary>
			public void SetAxis(EVRButtonId button, Vector2 value)
			{
				_axes[button] = value;
			}

			/// <summary>Stand-in: the duration of the last haptic pulse asked, 0 when none.</summary>
			public ushort lastHapticPulse { get; private set; }

			void Update()
			{
				if (_frameCount != Time.frameCount)
				{
					_frameCount = Time.frameCount;
					_lastFrame = _frame;
					_frame = new HashSet<EVRButtonId>(_pressed);
					_frameAxes = new Dictionary<EVRButtonId, Vector2>(_axes);
				}
			}

			public bool GetPress(EVRButtonId buttonId)
			{
				Update();
				return _frame.Contains(buttonId);
			}

			public bool GetPressDown(EVRButtonId buttonId)
			{
				Update();
				return _frame.Contains(buttonId) && !_lastFrame.Contains(buttonId);
			}

			public bool GetPressUp(EVRButtonId buttonId)
			{
				Update();
				return !_frame.Contains(buttonId) && _lastFrame.Contains(buttonId);
			}

			public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0)
			{
				Update();
				Vector2 value;
				return _frameAxes.TryGetValue(buttonId, out value) ? value : Vector2.zero;
			}

			public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0)
			{
				lastHapticPulse = durationMicroSec;
			}
		}

		public const int MaxDeviceCount = 16;

		static Device[] devices = new Device[MaxDeviceCount];
		static readonly Dictionary<DeviceRelation, int> relations = new Dictionary<DeviceRelation, int>();

		static SteamVR_Controller()
		{
			PlayerLoop.onReset += Reset;
		}

		public static Device Input(int deviceIndex)
		{
			if (devices[deviceIndex] == null)
				devices[deviceIndex] = new Device((uint)deviceIndex);
			return devices[deviceIndex];
		}

		/// <summary>The index of the controller in that relation, -1 when none was set.</summary>
		public static int GetDeviceIndex(DeviceRelation relation)
		{
			int index;
			return relations.TryGetValue(relation, out index) ? index : -1;
		}

		/// <summary>Stand-in: which device index is in that relation (the host's controller set-up).</summary>
		public static void SetDeviceIndex(DeviceRelation relation, int deviceIndex)
		{
			relations[relation] = deviceIndex;
		}

		/// <summary>Stand-in: no controller, nothing pressed (run by PlayerLoop.Reset).</summary>
		public static void Reset()
		{
			devices = new Device[MaxDeviceCount];
			relations.Clear();
			SteamVR_Fade.Reset();
		}
	}

	public static class SteamVR_Fade
	{
		/// <summary>Stand-in state: the colour the view fades to and the duration of the last fade asked.</summary>
		public static Color color { get; private set; }
		public static float duration { get; private set; }

		public static void Start(Color newColor, float duration, bool fadeOverlay = false)
		{
			color = newColor;
			SteamVR_Fade.duration = duration;
		}

		internal static void Reset()
		{
			color = Color.clear;
			duration = 0;
		}
	}
}
