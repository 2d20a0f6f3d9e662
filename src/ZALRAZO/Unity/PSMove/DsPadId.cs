namespace ZALRAZO.Unity.PSMove
{
	/// <summary>
	/// Pad slots of the PSMove/DualShock server (one byte in each request). PSMoveClient polls
	/// JOYSTICK_1 up to INVALID (excluded); the panels name the first two slots DualShock_1/2.
	/// </summary>
	public enum DsPadId : byte
	{
		JOYSTICK_1 = 0x00,
		JOYSTICK_2 = 0x01,
		JOYSTICK_3 = 0x02,
		JOYSTICK_4 = 0x03,
		INVALID = 0x04,
		NONE = 0xFF,

		DualShock_1 = JOYSTICK_1,
		DualShock_2 = JOYSTICK_2,
	}

	/// <summary>
	/// Connection state of a pad.
	/// </summary>
	public enum DsState : byte
	{
		Disconnected = 0x00,
		Reserved = 0x01,
		Connected = 0x02,
	}

	/// <summary>
	/// Pad model.
	/// </summary>
	public enum DsModel : byte
	{
		None = 0x00,
		DS3 = 0x01,
		DS4 = 0x02,
	}

	/// <summary>
	/// How the pad is connected.
	/// </summary>
	public enum DsConnection : byte
	{
		None = 0x00,
		USB = 0x01,
		BTH = 0x02,
	}

	/// <summary>
	/// Battery level of a pad.
	/// </summary>
	public enum DsBattery : byte
	{
		BATTERY_NONE = 0x00,
		BATTERY_SHUTDOWN = 0x01,
		BATTERY_01 = 0x02,
		BATTERY_02 = 0x03,
		BATTERY_03 = 0x04,
		BATTERY_04 = 0x05,
		BATTERY_CHARGING = 0xEE,
		BATTERY_CHARGING_DONE = 0xEF,
	}

	/// <summary>
	/// Buttons of a DualShock 3 / Move pad, as bits of the packet's button mask.
	/// </summary>
	[System.Flags]
	public enum Ds3Button : uint
	{
		None = 0,
		Select = 1 << 0,
		L3 = 1 << 1,
		R3 = 1 << 2,
		Start = 1 << 3,
		Up = 1 << 4,
		Right = 1 << 5,
		Down = 1 << 6,
		Left = 1 << 7,
		L2 = 1 << 8,
		R2 = 1 << 9,
		L1 = 1 << 10,
		R1 = 1 << 11,
		Triangle = 1 << 12,
		Circle = 1 << 13,
		Cross = 1 << 14,
		Square = 1 << 15,
		PS = 1 << 16,
	}

	/// <summary>
	/// Steps of a packet poll (IPSMove_Wrapper.Poll): open the client port, read one packet,
	/// close. Start/Get/Stop are the panels' names for the same steps.
	/// </summary>
	public enum PollState
	{
		OPEN,
		POLLING,
		CLOSE,

		Start = OPEN,
		Get = POLLING,
		Stop = CLOSE,
	}
}
