// Stand-in for the Oculus Utilities' input (OVRInput): the buttons, touches and axes of the Touch controllers, with
// OVRInput's names and bit values. No controller is here: what they hold is plain state that the host sets
// (SetButton, SetTouch, SetAxis1D, SetAxis2D), named as with Controller.Touch (Primary = left hand, Secondary = right
// hand; One/Two = A/B, Three/Four = X/Y). Read for LTouch or RTouch alone, Primary and One/Two mean that hand's own,
// as in OVRInput. As in OVRInput, the state of a frame is taken at its first read, and GetDown/GetUp compare it with
// the frame before.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public static class OVRInput
{
	[Flags]
	public enum Button
	{
		None = 0,
		One = 0x00000001,
		Two = 0x00000002,
		Three = 0x00000004,
		Four = 0x00000008,
		Start = 0x00000100,
		PrimaryIndexTrigger = 0x00002000,
		PrimaryHandTrigger = 0x00004000,
		PrimaryThumbstick = 0x00008000,
		PrimaryThumbstickUp = 0x00010000,
		PrimaryThumbstickDown = 0x00020000,
		PrimaryThumbstickLeft = 0x00040000,
		PrimaryThumbstickRight = 0x00080000,
		SecondaryIndexTrigger = 0x00200000,
		SecondaryHandTrigger = 0x00400000,
		SecondaryThumbstick = 0x00800000,
		SecondaryThumbstickUp = 0x01000000,
		SecondaryThumbstickDown = 0x02000000,
		SecondaryThumbstickLeft = 0x04000000,
		SecondaryThumbstickRight = 0x08000000,
	}

	[Flags]
	public enum Touch
	{
		None = 0,
		One = 0x00000001,
		Two = 0x00000002,
		PrimaryThumbRest = 0x00001000,
		Three = 0x00000004,
		Four = 0x00000008,
		SecondaryThumbRest = 0x00100000,
	}

	[Flags]
	public enum RawTouch
	{
		None = 0,
	}

	[Flags]
	public enum NearTouch
	{
		None = 0,
	}

	[Flags]
	public enum Axis1D
	{
		None = 0,
		PrimaryIndexTrigger = 0x01,
		SecondaryIndexTrigger = 0x02,
		PrimaryHandTrigger = 0x04,
		SecondaryHandTrigger = 0x08,
	}

	[Flags]
	public enum Axis2D
	{
		None = 0,
		PrimaryThumbstick = 0x01,
		SecondaryThumbstick = 0x02,
	}

	[Flags]
	public enum Controller
	{
		None = 0,
		LTouch = 0x00000001,
		RTouch = 0x00000002,
		Touch = LTouch | RTouch,
		Active = unchecked((int)0x80000000),
	}

	class State
	{
		public int buttons, touches;
		public Dictionary<Axis1D, float> axes1D = new Dictionary<Axis1D, float>();
		public Dictionary<Axis2D, Vector2> axes2D = new Dictionary<Axis2D, Vector2>();

		public State Copy()
		{
			return new State { buttons = buttons, touches = touches, axes1D = new Dictionary<Axis1D, float>(axes1D), axes2D = new Dictionary<Axis2D, Vector2>(axes2D) };
		}
	}

	static State set = new State(), frame = new State(), lastFrame = new State();
	static int frameCount = -1;

	static OVRInput()
	{
		PlayerLoop.onReset += Reset;
	}

	/// <summary>Stand-in: presses (true) or releases a button (named as with Controller.Touch).</summary>
	public static void SetButton(Button button, bool pressed)
	{
		set.buttons = pressed ? set.buttons | (int)button : set.buttons & ~(int)button;
	}

	/// <summary>Stand-in: touches (true) or leaves a capacitive sensor (named as with Controller.Touch).</summary>
	public static void SetTouch(Touch touch, bool touched)
	{
		set.touches = touched ? set.touches | (int)touch : set.touches & ~(int)touch;
	}

	/// <summary>Stand-in: the value of a trigger, 0..1.</summary>
	public static void SetAxis1D(Axis1D axis, float value)
	{
		set.axes1D[axis] = value;
	}

	/// <summary>Stand-in: the value of a thumbstick, -1..1.</summary>
	public static void SetAxis2D(Axis2D axis, Vector2 value)
	{
		set.axes2D[axis] = value;
	}

	/// <summary>Stand-in: nothing pressed (run by PlayerLoop.Reset).</summary>
	public static void Reset()
	{
		set = new State();
		frame = new State();
		lastFrame = new State();
		frameCount = -1;
	}

	static void Update()
	{
		if (frameCount != Time.frameCount)
		{
			frameCount = Time.frameCount;
			lastFrame = frame;
			frame = set.Copy();
		}
	}

	// Primary/Secondary/One..Four as named with Controller.Touch, for a read with that controller.
	static int Resolve(Button button, Controller controller)
	{
		int b = (int)button;
		if ((controller & Controller.Touch) == Controller.RTouch)
		{
			// The right hand alone: its own (Primary) is the Secondary of the pair; One/Two stay A/B.
			return (b & 0x3) | ((b & 0x000FE000) << 8);
		}
		if ((controller & Controller.Touch) == Controller.LTouch)
		{
			// The left hand alone: One/Two are X/Y (Three/Four of the pair); Primary stays Primary.
			return ((b & 0x3) << 2) | (b & 0x000FE000) | (b & 0x100);
		}
		return b;
	}

	static int Resolve(Touch touch, Controller controller)
	{
		int t = (int)touch;
		if ((controller & Controller.Touch) == Controller.RTouch)
			return (t & 0x3) | ((t & (int)Touch.PrimaryThumbRest) != 0 ? (int)Touch.SecondaryThumbRest : 0);
		if ((controller & Controller.Touch) == Controller.LTouch)
			return ((t & 0x3) << 2) | (t & (int)Touch.PrimaryThumbRest);
		return t;
	}

	static T Resolve<T>(T axis, Controller controller, T primary, T secondary)
	{
		if ((controller & Controller.Touch) == Controller.RTouch && axis.Equals(primary))
			return secondary;
		return axis;
	}

	public static bool Get(Button button, Controller controller = Controller.Active)
	{
		Update();
		return (frame.buttons & Resolve(button, controller)) != 0;
	}

	public static bool GetDown(Button button, Controller controller = Controller.Active)
	{
		Update();
		int b = Resolve(button, controller);
		return (frame.buttons & b) != 0 && (lastFrame.buttons & b) == 0;
	}

	public static bool GetUp(Button button, Controller controller = Controller.Active)
	{
		Update();
		int b = Resolve(button, controller);
		return (frame.buttons & b) == 0 && (lastFrame.buttons & b) != 0;
	}

	public static bool Get(Touch touch, Controller controller = Controller.Active)
	{
		Update();
		return (frame.touches & Resolve(touch, controller)) != 0;
	}

	public static bool GetDown(Touch touch, Controller controller = Controller.Active)
	{
		Update();
		int t = Resolve(touch, controller);
		return (frame.touches & t) != 0 && (lastFrame.touches & t) == 0;
	}

	public static bool GetUp(Touch touch, Controller controller = Controller.Active)
	{
		Update();
		int t = Resolve(touch, controller);
		return (frame.touches & t) == 0 && (lastFrame.touches & t) != 0;
	}

	public static bool Get(RawTouch touch, Controller controller = Controller.Active) { return false; }
	public static bool GetDown(RawTouch touch, Controller controller = Controller.Active) { return false; }
	public static bool GetUp(RawTouch touch, Controller controller = Controller.Active) { return false; }
	public static bool Get(NearTouch touch, Controller controller = Controller.Active) { return false; }
	public static bool GetDown(NearTouch touch, Controller controller = Controller.Active) { return false; }
	public static bool GetUp(NearTouch touch, Controller controller = Controller.Active) { return false; }

	public static float Get(Axis1D axis, Controller controller = Controller.Active)
	{
		Update();
		axis = Resolve(axis, controller, Axis1D.PrimaryIndexTrigger, Axis1D.SecondaryIndexTrigger);
		axis = Resolve(axis, controller, Axis1D.PrimaryHandTrigger, Axis1D.SecondaryHandTrigger);
		float value;
		return frame.axes1D.TryGetValue(axis, out value) ? value : 0;
	}

	public static Vector2 Get(Axis2D axis, Controller controller = Controller.Active)
	{
		Update();
		axis = Resolve(axis, controller, Axis2D.PrimaryThumbstick, Axis2D.SecondaryThumbstick);
		Vector2 value;
		return frame.axes2D.TryGetValue(axis, out value) ? value : Vector2.zero;
	}
}
