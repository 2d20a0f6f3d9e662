using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// A world-space canvas the hand devices point at (the tablet screen, panels). Its box
	/// collider stops the device rays; the UI under a device's ray gets its events from
	/// WorldInputModule through the canvas's raycaster. The canvas takes pointers while active.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Interactive Canvas [ITargetInteractive]")]
	public class InteractiveCanvas : MonoBehaviour, ITargetInteractive
	{
		[SerializeField]
		private bool _active = true;

		private BoxCollider _boxCollider;
		private BaseRaycaster _raycasterSystem;

		/// <summary>
		/// An inactive canvas takes no pointer, and its raycaster is off so the UI gets no event.
		/// </summary>
		public bool active
		{
			get { return _active; }
			set
			{
				_active = value;
				if (raycasterSystem != null)
				{
					raycasterSystem.enabled = value;
				}
			}
		}

		public BoxCollider boxCollider
		{
			get
			{
				if (_boxCollider == null)
				{
					_boxCollider = GetComponent<BoxCollider>();
				}
				return _boxCollider;
			}
		}

		/// <summary>
		/// The raycaster that finds the UI under the pointers.
		/// </summary>
		public BaseRaycaster raycasterSystem
		{
			get
			{
				if (_raycasterSystem == null)
				{
					_raycasterSystem = GetComponentInChildren<BaseRaycaster>(true);
				}
				return _raycasterSystem;
			}
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		/// <summary>
		/// True while the canvas is active; an exit is always taken.
		/// </summary>
		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			if (pointer == PointerEvent.Exit)
			{
				return true;
			}
			return active;
		}

		/// <summary>
		/// The clicks of the device reach the UI through WorldInputModule; nothing more here.
		/// </summary>
		public void OnInteract(IUserDevice userDevice)
		{
		}

		Transform IGameObject.transform
		{
			get { return transform; }
		}

		GameObject IGameObject.gameObject
		{
			get { return gameObject; }
		}

		bool IGameObject.enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
	}
}
