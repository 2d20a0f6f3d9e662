// Stand-in for the Unity engine's input devices (not a Unity API): the host and the tests set keys, buttons, axes and
// the mouse here at any time; UnityEngine.Input reads them as of the current frame, and the Down/Up of a frame
// compare it with the frame before (both taken by PlayerLoop.Step).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
	public static class InputState
	{
		static readonly HashSet<string> s_Keys = new HashSet<string>();
		static readonly HashSet<string> s_Buttons = new HashSet<string>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static HashSet<string> s_FrameKeys = new HashSet<string>(), s_LastFrameKeys = new HashSet<string>();
		static HashSet<string> s_FrameButtons = new HashSet<string>(), s_LastFrameButtons = new HashSet<string>();
		static Dictionary<string, float> s_FrameAxes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		internal static Vector3 frameMousePosition { get; private set; }

		public static void SetKey(KeyCode key, bool pressed) => SetKey(KeyName(key), pressed);

		public static void SetKey(string keyName, bool pressed)
		{
			if (pressed)
				s_Keys.Add(keyName);
			else
				s_Keys.Remove(keyName);
		}

		public static void SetMouseButton(int button, bool pressed) => SetKey("mouse " + button, pressed);

		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed)
				s_Buttons.Add(buttonName);
			else
				s_Buttons.Remove(buttonName);
		}

		public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

		// Releases everything.
		public static void Reset()
		{
			s_Keys.Clear();
			s_Buttons.Clear();
			s_Axes.Clear();
			s_FrameKeys.Clear();
			s_LastFrameKeys.Clear();
			s_FrameButtons.Clear();
			s_LastFrameButtons.Clear();
			s_FrameAxes.Clear();
			mousePosition = Vector3.zero;
			frameMousePosition = Vector3.zero;
		}

		// The state set so far becomes the new frame's.
		internal static void NextFrame()
		{
			s_LastFrameKeys = s_FrameKeys;
			s_FrameKeys = new HashSet<string>(s_Keys);
			s_LastFrameButtons = s_FrameButtons;
			s_FrameButtons = new HashSet<string>(s_Buttons);
			s_FrameAxes = new Dictionary<string, float>(s_Axes);
			frameMousePosition = mousePosition;
		}

		internal static bool Held(string keyName, bool thisFrame)
		{
			HashSet<string> keys = thisFrame ? s_FrameKeys : s_LastFrameKeys;
			if (keys.Contains(keyName))
				return true;
			// "joystick button N" is button N of any joystick.
			if (keyName.StartsWith("joystick button "))
			{
				string suffix = keyName.Substring("joystick".Length);
				return keys.Any(k => k.StartsWith("joystick ") && k.EndsWith(suffix));
			}
			return false;
		}

		internal static bool ButtonHeld(string buttonName, bool thisFrame) =>
			(thisFrame ? s_FrameButtons : s_LastFrameButtons).Contains(buttonName);

		internal static float Axis(string axisName) => s_FrameAxes.TryGetValue(axisName, out float value) ? value : 0f;

		// Unity's name of a key, as Input.GetKey(string) takes it.
		public static string KeyName(KeyCode key)
		{
			int code = (int)key;
			if (code >= (int)KeyCode.A && code <= (int)KeyCode.Z || code >= (int)KeyCode.Alpha0 && code <= (int)KeyCode.Alpha9)
				return ((char)code).ToString();
			if (code >= (int)KeyCode.Keypad0 && code <= (int)KeyCode.Keypad9)
				return "[" + (code - (int)KeyCode.Keypad0) + "]";
			if (code >= (int)KeyCode.F1 && code <= (int)KeyCode.F15)
				return "f" + (code - (int)KeyCode.F1 + 1);
			if (code >= (int)KeyCode.Mouse0 && code <= (int)KeyCode.Mouse6)
				return "mouse " + (code - (int)KeyCode.Mouse0);
			if (code >= (int)KeyCode.JoystickButton0 && code <= (int)KeyCode.JoystickButton19)
				return "joystick button " + (code - (int)KeyCode.JoystickButton0);
			if (code >= (int)KeyCode.Joystick1Button0 && code <= (int)KeyCode.Joystick8Button19)
				return "joystick " + ((code - (int)KeyCode.Joystick1Button0) / 20 + 1) + " button " + (code - (int)KeyCode.Joystick1Button0) % 20;
			switch (key)
			{
				case KeyCode.Backspace: return "backspace";
				case KeyCode.Tab: return "tab";
				case KeyCode.Clear: return "clear";
				case KeyCode.Return: return "return";
				case KeyCode.Pause: return "pause";
				case KeyCode.Escape: return "escape";
				case KeyCode.Space: return "space";
				case KeyCode.Delete: return "delete";
				case KeyCode.KeypadPeriod: return "[.]";
				case KeyCode.KeypadDivide: return "[/]";
				case KeyCode.KeypadMultiply: return "[*]";
				case KeyCode.KeypadMinus: return "[-]";
				case KeyCode.KeypadPlus: return "[+]";
				case KeyCode.KeypadEnter: return "enter";
				case KeyCode.KeypadEquals: return "equals";
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				case KeyCode.RightArrow: return "right";
				case KeyCode.LeftArrow: return "left";
				case KeyCode.Insert: return "insert";
				case KeyCode.Home: return "home";
				case KeyCode.End: return "end";
				case KeyCode.PageUp: return "page up";
				case KeyCode.PageDown: return "page down";
				case KeyCode.Numlock: return "numlock";
				case KeyCode.CapsLock: return "caps lock";
				case KeyCode.ScrollLock: return "scroll lock";
				case KeyCode.RightShift: return "right shift";
				case KeyCode.LeftShift: return "left shift";
				case KeyCode.RightControl: return "right ctrl";
				case KeyCode.LeftControl: return "left ctrl";
				case KeyCode.RightAlt: return "right alt";
				case KeyCode.LeftAlt: return "left alt";
				case KeyCode.RightCommand: return "right cmd";
				case KeyCode.LeftCommand: return "left cmd";
				case KeyCode.LeftWindows: return "left super";
				case KeyCode.RightWindows: return "right super";
				case KeyCode.AltGr: return "alt gr";
				case KeyCode.Help: return "help";
				case KeyCode.Print: return "print";
				case KeyCode.SysReq: return "sys req";
				case KeyCode.Break: return "break";
				case KeyCode.Menu: return "menu";
				case KeyCode.None: return "";
				default: return ((char)code).ToString();
			}
		}
	}
}
