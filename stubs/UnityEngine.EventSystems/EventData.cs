// Stand-in for Unity's UI event system (UnityEngine.EventSystems): the data given to event handlers
// (BaseEventData, PointerEventData, AxisEventData) and RaycastResult.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0
		}

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public GameObject rawPointerPress { get; set; }
		public InputButton button { get; set; }

		public GameObject pointerPress { get; set; }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		/// <summary>The camera of the raycaster that found the pressed object.</summary>
		public Camera pressEventCamera
		{
			get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
		}
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public BaseRaycaster module;
		public float distance;
		public Vector2 screenPosition;

		public GameObject gameObject { get; set; }
	}
}
