using System;

namespace ZALRAZO.Unity.OculusVR
{
	// Oculus controller ids (after OVRInput), so that input code reaches the Oculus runtime only
	// through IOVR_Wrapper. Virtual buttons carry OVRInput's bit values.

	/// <summary>
	/// Buttons (OVRInput.Button).
	/// </summary>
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

	/// <summary>
	/// Capacitive touches of the Touch controllers.
	/// </summary>
	[Flags]
	public enum Touch
	{
		None = 0,
		A = 0x00000001,
		B = 0x00000002,
		X = 0x00000100,
		Y = 0x00000200,
		LThumbRest = 0x00000800,
		RThumbRest = 0x00000008,
	}

	/// <summary>
	/// Raw capacitive touches (OVRInput.RawTouch).
	/// </summary>
	[Flags]
	public enum RawTouch
	{
		None = 0,
	}

	/// <summary>
	/// Proximity of the fingers (OVRInput.NearTouch).
	/// </summary>
	[Flags]
	public enum NearTouch
	{
		None = 0,
	}

	/// <summary>
	/// One-dimensional axes, 0..1 (OVRInput.Axis1D).
	/// </summary>
	[Flags]
	public enum Axis1D
	{
		None = 0,
		PrimaryIndexTrigger = 0x01,
		PrimaryHandTrigger = 0x04,
		SecondaryIndexTrigger = 0x02,
		SecondaryHandTrigger = 0x08,
	}

	/// <summary>
	/// Two-dimensional axes, -1..1 (OVRInput.Axis2D).
	/// </summary>
	[Flags]
	public enum Axis2D
	{
		None = 0,
		PrimaryThumbstick = 0x01,
		SecondaryThumbstick = 0x02,
	}

	/// <summary>
	/// Controllers (OVRInput.Controller).
	/// </summary>
	[Flags]
	public enum Controller
	{
		None = 0,
		LTouch = 0x00000001,
		RTouch = 0x00000002,
		Touch = LTouch | RTouch,
		Active = unchecked((int)0x80000000),
	}
}
