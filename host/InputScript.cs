using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Valve.VR;

namespace ZALRAZO.Host
{
	/// <summary>
	/// The input of a run, one event a line, applied at the start of its frame (frames count
	/// from 1); '#' starts a comment:
	///   &lt;frame&gt; key &lt;KeyCode or Unity key name&gt; down|up      e.g. 5 key T down, 9 key joystick 1 button 3 down
	///   &lt;frame&gt; mouse &lt;button 0|1|2&gt; down|up
	///   &lt;frame&gt; mousepos &lt;x&gt; &lt;y&gt;
	///   &lt;frame&gt; axis &lt;name&gt; &lt;value&gt;                  e.g. 5 axis [XR]Vertical 1
	///   &lt;frame&gt; axis vive.&lt;right|left&gt;.&lt;EVRButtonId&gt; &lt;x&gt; [&lt;y&gt;]
	///   &lt;frame&gt; axis ovr.&lt;Axis1D or Axis2D&gt; &lt;x&gt; [&lt;y&gt;]
	///   &lt;frame&gt; button vive.&lt;right|left&gt;.&lt;EVRButtonId&gt; down|up    (k_EButton_ may be left out)
	///   &lt;frame&gt; button ovr.&lt;Button&gt; down|up                  (OVRInput names, as with Controller.Touch)
	///   &lt;frame&gt; button ovr.touch.&lt;Touch&gt; down|up
	///   &lt;frame&gt; button psmove.&lt;joystick&gt;.&lt;button&gt; down|up    (the wand's joystick button)
	/// </summary>
	public class InputScript
	{
		/// <summary>SteamVR device indices of the Vive controllers.</summary>
		public const int ViveRight = 1, ViveLeft = 2;

		readonly Dictionary<int, List<Action>> _events = new Dictionary<int, List<Action>>();

		public static InputScript Parse(TextReader reader)
		{
			InputScript script = new InputScript();
			string line;
			int number = 0;
			while ((line = reader.ReadLine()) != null)
			{
				number++;
				int comment = line.IndexOf('#');
				if (comment >= 0)
				{
					line = line.Substring(0, comment);
				}
				string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				try
				{
					int frame = int.Parse(words[0], CultureInfo.InvariantCulture);
					Action action = Event(words);
					if (!script._events.ContainsKey(frame))
					{
						script._events[frame] = new List<Action>();
					}
					script._events[frame].Add(action);
				}
				catch (Exception e)
				{
					throw new FormatException(string.Format("input line {0}: \"{1}\": {2}", number, line.Trim(), e.Message));
				}
			}
			return script;
		}

		/// <summary>
		/// Sets the input that the events of frame give.
		/// </summary>
		public void Apply(int frame)
		{
			List<Action> actions;
			if (_events.TryGetValue(frame, out actions))
			{
				foreach (Action action in actions)
				{
					action();
				}
			}
		}

		/// <summary>
		/// Connects the Vive controllers: the SteamVR devices ViveRight and ViveLeft.
		/// </summary>
		public static void ConnectDevices()
		{
			SteamVR_Controller.SetDeviceIndex(SteamVR_Controller.DeviceRelation.Rightmost, ViveRight);
			SteamVR_Controller.SetDeviceIndex(SteamVR_Controller.DeviceRelation.Leftmost, ViveLeft);
			SteamVR_Controller.Input(ViveRight).connected = true;
			SteamVR_Controller.Input(ViveLeft).connected = true;
		}

		static Action Event(string[] words)
		{
			string kind = words[1];
			switch (kind)
			{
				case "key":
					{
						bool down = Down(words.Last());
						string name = string.Join(" ", words.Skip(2).Take(words.Length - 3));
						KeyCode key;
						if (Enum.TryParse(name, out key))
						{
							return () => InputState.SetKey(key, down);
						}
						return () => InputState.SetKey(name, down);
					}
				case "mouse":
					{
						int button = int.Parse(words[2], CultureInfo.InvariantCulture);
						bool down = Down(words[3]);
						return () => InputState.SetMouseButton(button, down);
					}
				case "mousepos":
					{
						Vector3 position = new Vector3(Float(words[2]), Float(words[3]), 0);
						return () => InputState.mousePosition = position;
					}
				case "axis":
					return Axis(words[2], Float(words[3]), words.Length > 4 ? Float(words[4]) : 0);
				case "button":
					return Button(words[2], Down(words[3]));
			}
			throw new FormatException("unknown event " + kind);
		}

		static Action Axis(string name, float x, float y)
		{
			string[] parts = name.Split('.');
			if (parts[0] == "vive" && parts.Length == 3)
			{
				int index = Hand(parts[1]);
				EVRButtonId button = ViveButton(parts[2]);
				return () => SteamVR_Controller.Input(index).SetAxis(button, new Vector2(x, y));
			}
			if (parts[0] == "ovr" && parts.Length == 2)
			{
				OVRInput.Axis1D axis1D;
				if (Enum.TryParse(parts[1], out axis1D))
				{
					return () => OVRInput.SetAxis1D(axis1D, x);
				}
				OVRInput.Axis2D axis2D = (OVRInput.Axis2D)Enum.Parse(typeof(OVRInput.Axis2D), parts[1]);
				return () => OVRInput.SetAxis2D(axis2D, new Vector2(x, y));
			}
			return () => InputState.SetAxis(name, x);
		}

		static Action Button(string name, bool down)
		{
			string[] parts = name.Split('.');
			switch (parts[0])
			{
				case "vive":
					{
						int index = Hand(parts[1]);
						EVRButtonId button = ViveButton(parts[2]);
						return () => SteamVR_Controller.Input(index).SetPress(button, down);
					}
				case "ovr":
					if (parts[1] == "touch")
					{
						OVRInput.Touch touch = (OVRInput.Touch)Enum.Parse(typeof(OVRInput.Touch), parts[2]);
						return () => OVRInput.SetTouch(touch, down);
					}
					else
					{
						OVRInput.Button button = (OVRInput.Button)Enum.Parse(typeof(OVRInput.Button), parts[1]);
						return () => OVRInput.SetButton(button, down);
					}
				case "psmove":
					{
						string key = string.Format("joystick {0} button {1}", int.Parse(parts[1]), int.Parse(parts[2]));
						return () => InputState.SetKey(key, down);
					}
			}
			throw new FormatException("unknown device of button " + name);
		}

		static int Hand(string side)
		{
			switch (side)
			{
				case "right":
					return ViveRight;
				case "left":
					return ViveLeft;
			}
			throw new FormatException("side is right or left, not " + side);
		}

		static EVRButtonId ViveButton(string name)
		{
			if (!name.StartsWith("k_EButton_"))
			{
				name = "k_EButton_" + name;
			}
			return (EVRButtonId)Enum.Parse(typeof(EVRButtonId), name);
		}

		static bool Down(string word)
		{
			switch (word)
			{
				case "down":
					return true;
				case "up":
					return false;
			}
			throw new FormatException("expected down or up, not " + word);
		}

		static float Float(string word)
		{
			return float.Parse(word, CultureInfo.InvariantCulture);
		}
	}
}
