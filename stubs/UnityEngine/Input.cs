// Stand-in for the Unity engine (UnityEngine): Input, read from the state the host sets through
// UnityEngine.StandIn.InputState (keys, buttons, axes and mouse as of the current frame).
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKey(KeyCode key) => InputState.Held(InputState.KeyName(key), true);
		public static bool GetKeyDown(KeyCode key) => InputState.Held(InputState.KeyName(key), true) && !InputState.Held(InputState.KeyName(key), false);
		public static bool GetKeyUp(KeyCode key) => !InputState.Held(InputState.KeyName(key), true) && InputState.Held(InputState.KeyName(key), false);

		// Key names as Unity's: "a", "left shift", "space", "[+]", "joystick 1 button 0"...
		public static bool GetKey(string name) => InputState.Held(name, true);
		public static bool GetKeyDown(string name) => InputState.Held(name, true) && !InputState.Held(name, false);
		public static bool GetKeyUp(string name) => !InputState.Held(name, true) && InputState.Held(name, false);

		public static bool GetMouseButton(int button) => GetKey("mouse " + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown("mouse " + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp("mouse " + button);

		// The virtual buttons and axes of the Input Manager; one that was never set is released, or 0.
		public static bool GetButton(string buttonName) => InputState.ButtonHeld(buttonName, true);
		public static bool GetButtonDown(string buttonName) => InputState.ButtonHeld(buttonName, true) && !InputState.ButtonHeld(buttonName, false);
		public static bool GetButtonUp(string buttonName) => !InputState.ButtonHeld(buttonName, true) && InputState.ButtonHeld(buttonName, false);

		public static float GetAxis(string axisName) => InputState.Axis(axisName);

		public static Vector3 mousePosition => InputState.frameMousePosition;
	}
}
