namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Buttons of a controller. UserInput writes the physical ids (BUTTON_xx, ZONE_*, EXIT, RESET)
	/// through each mapping, ControllerInput.AxisMap writes the axis ids (AxisHorizontal,
	/// AxisVertical, Trigger, SwipeHorizontal, SwipeVertical). The other names are the ones the
	/// readers use; each one is an alias of the value written for it, so a set holding BUTTON_01
	/// also answers Contains(action).
	/// ControllerInput.AxisMap starts a timer per id, so an axis id must never alias a physical
	/// one.
	/// </summary>
	public enum ButtonID
	{
		None = 0,

		// Physical buttons (UserInput mappings)
		BUTTON_01 = 1,
		BUTTON_02 = 2,
		BUTTON_03 = 3,
		BUTTON_04 = 4,
		BUTTON_05 = 5,
		BUTTON_06 = 6,
		BUTTON_07 = 7,
		BUTTON_08 = 8,
		BUTTON_09 = 9,
		BUTTON_10 = 10,
		BUTTON_11 = 11,
		BUTTON_12 = 12,
		BUTTON_13 = 13,
		BUTTON_14 = 14,
		BUTTON_15 = 15,
		BUTTON_16 = 16,
		BUTTON_3D = 17,

		// Pad zones (UserInput.GetButtonFromAxis, Rift thumbstick directions and touches)
		ZONE_CENTER = 20,
		ZONE_TOP = 21,
		ZONE_BOTTOM = 22,
		ZONE_LEFT = 23,
		ZONE_RIGHT = 24,

		// Application keys
		EXIT = 30,
		RESET = 31,

		// Axis buttons (ControllerInput.AxisMap, |value| above 0.2)
		AxisHorizontal = 40,
		AxisVertical = 41,
		Trigger = 42,
		SwipeHorizontal = 43,
		SwipeVertical = 44,

		// Read but written by no mapping
		Swapper = 50,
		System = 51,
		PSL1 = 52,
		Y = 53,
		Back = 54,
		LeftTrigger = 55,
		RightTrigger = 56,
		LeftGrip = 57,
		RightGrip = 58,
		LeftNotification = 59,
		RightNotification = 60,
		LeftPad = 61,
		RightPad = 62,

		// Aliases: action button (mouse left, index trigger, PSMove/XBox fire 1)
		action = BUTTON_01,
		Action = BUTTON_01,
		Action0 = BUTTON_01,
		Action1 = BUTTON_01,
		Button1 = BUTTON_01,
		Button_1 = BUTTON_01,
		Click = BUTTON_01,
		Item1 = BUTTON_01,
		Main = BUTTON_01,
		MainButton = BUTTON_01,
		Primary = BUTTON_01,
		GAME = BUTTON_01,
		Handle = BUTTON_01,
		B = BUTTON_01,
		trigger = BUTTON_01,
		TRIGGER_1 = BUTTON_01,
		TRIGGER_CLASSIC = BUTTON_01,
		TRIGGER_POINTER = BUTTON_01,
		LEFT_TRIGGER = BUTTON_01,

		// Aliases: grab/release button (grip, mouse middle, PSMove/XBox fire 2)
		grab = BUTTON_02,
		Grab = BUTTON_02,
		Grip = BUTTON_02,
		grip = BUTTON_02,
		GripButton = BUTTON_02,
		Release = BUTTON_02,
		Action2 = BUTTON_02,
		Secondary = BUTTON_02,
		Button_ItemRight = BUTTON_02,
		TRIGGER_2 = BUTTON_02,

		// Aliases: teleport (key T, Vive pad press, Rift thumbstick up/press)
		touchpad = BUTTON_11,
		Touchpad = BUTTON_11,
		CONTROLLERPAD = BUTTON_11,
		DPadClick = BUTTON_11,
		Thumbstick = BUTTON_11,
		Teleport = BUTTON_11,
		Teleporter = BUTTON_11,
		TeleportTrigger = BUTTON_11,

		// Aliases: Rift A (Button.One) / Vive application menu / restart modifier
		A = BUTTON_05,
		ApplicationMenu = BUTTON_05,
		RadialMenu = BUTTON_05,
		RestartModifier1 = BUTTON_05,

		// Aliases: Rift X (Button.Three) / restart key
		X = BUTTON_06,
		RestartModifier2 = BUTTON_06,

		// Aliases: other physical buttons
		BUMPER = BUTTON_04,
		CalibrateSeatedPosition = BUTTON_07,
		Switch = BUTTON_13,
		Start = BUTTON_16,

		// Aliases: pad directions
		DPadUp = ZONE_TOP,
		Up = ZONE_TOP,
		DPadDown = ZONE_BOTTOM,
		Down = ZONE_BOTTOM,
		DPadLeft = ZONE_LEFT,
		Left = ZONE_LEFT,
		DPadRight = ZONE_RIGHT,
		Right = ZONE_RIGHT,

		// Aliases: analog trigger
		TRIGGER = Trigger,

		none = None,
	}
}
