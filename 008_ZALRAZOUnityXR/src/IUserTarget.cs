namespace ZALRAZO.Unity.XR
{
	public enum PointerEvent : int { Enter, Stay, Exit }

	/// <summary>
	/// Object that reacts to a device pointing at it and interacting with it.
	/// </summary>
	public interface IUserTarget : IGameObject, IActivable
	{
		/// <summary>
		/// Device is optional; the return value reports whether the event was handled.
		/// </summary>
		bool OnPointer (PointerEvent pointer, IUserDevice userDevice = null);
		void OnInteract (IUserDevice userDevice);
	}
}
