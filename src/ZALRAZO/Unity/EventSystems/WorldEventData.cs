using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.EventSystems
{
	/// <summary>
	/// Pointer data of one hand controller for the world-space UI (WorldInputModule): the
	/// pointer id is the controller's pointerId, the pointer is the ray of the hand's device.
	/// World raycasters read ray; screen ones have nothing to hit with it.
	/// </summary>
	public class WorldEventData : PointerEventData
	{
		public WorldEventData(EventSystem eventSystem)
			: base(eventSystem)
		{
		}

		/// <summary>
		/// The controller of this pointer; null while no user holds it.
		/// </summary>
		public IControllerInput input { get; set; }

		/// <summary>
		/// The device pointing.
		/// </summary>
		public IUserDevice device { get; set; }

		/// <summary>
		/// World ray of the pointer this frame.
		/// </summary>
		public Ray ray { get; set; }

		/// <summary>
		/// True while the action button is held.
		/// </summary>
		public bool isPointerDown { get; set; }
	}
}
