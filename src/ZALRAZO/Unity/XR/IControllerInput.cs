namespace ZALRAZO.Unity.XR
{
	public interface IControllerInput : IActivable
	{
		string name { get; }

		int pointerId { get; }

		/// <summary>
		/// The other device, left or right.
		/// </summary>
		IControllerInput opposite { get; }

		// button events
		ButtonSet buttonDouble { get; }
		/// <summary>
		/// Each set holds the buttons in that state for the current frame.
		/// </summary>
		ButtonSet buttonDown { get; }
		ButtonSet buttonUp { get; }
		ButtonSet buttonPressed { get; }
		ButtonSet buttonLongPress { get; }

		// axis events
		float axisHorizontal { get; }
		float axisVertical { get; }
		float axisTrigger { get; }

		// pad events
		float padHorizontal { get; }
		float padVertical { get; }

		/// <summary>
		/// The touchpad and axis swap informations.
		/// </summary>
		Swapping.Info axisSwapResult { get; }

		/// <summary>
		/// Touchpad alt whole enabling.
		/// </summary>
		bool padAltEnabled { get; set; }

		/// <summary>
		/// Touchpad alt switch lock.
		/// </summary>
		bool lockedPadAltSwitch { get; set; }

		/// <summary>
		/// Device alt padain when pressing the trigger.
		/// </summary>
		ButtonID overlayButton { get; set; }

		/// <summary>
		/// Joystick index this controller reads from; settable so devices can be reassigned.
		/// </summary>
		int joystickID { get; set; }

		/// <summary>
		/// When set, button events are locked for this controller.
		/// </summary>
		bool lockedButton { get; set; }

		bool lockedAxis { get; set; }

		/// <summary>
		/// Duration is in microseconds; 500 gives a half-millisecond pulse.
		/// </summary>
		void HapticFeedback (ushort durationMicroSec = 500);
	}
}
