/*
 * Defines the pointer events and the target contract. OnPointer receives an event and an optional
 * device and returns a bool; OnInteract receives the interacting device.
 */
namespace ZALRAZO.Unity.XR
{
	public enum PointerEvent : int { Enter, Stay, Exit, Click,
		// Names the devices send and the targets read for the same three events.
		In = Enter, ENTER = Enter, enter = Enter, OnEnter = Enter, OnPointerEnter = Enter, OnInteractionEnter = Enter, HoverEnter = Enter, Start = Enter, Over = Enter, down = Enter, POINTER_DOWN = Enter, onPrePoint = Enter,
		STAY = Stay, stay = Stay, OVER = Stay, Hover = Stay, OnPointerHover = Stay, OnInteractionStay = Stay, HoverStay = Stay, Update = Stay, Trigger = Stay,
		/// <summary>
		/// Each alias sets its value explicitly; a new member with no initializer added after
		/// Release would get Exit plus one, 3, which is Click's value.
		/// </summary>
		Out = Exit, EXIT = Exit, exit = Exit, OnExit = Exit, OnPointerExit = Exit, OnInteractionExit = Exit, HoverExit = Exit, Stop = Exit, Release = Exit }

	public interface IUserTarget : IGameObject, IActivable
	{
		bool OnPointer (PointerEvent pointer, IUserDevice userDevice = null);
		void OnInteract (IUserDevice userDevice);
	}
}
