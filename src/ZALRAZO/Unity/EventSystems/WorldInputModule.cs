using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.EventSystems
{
	/// <summary>
	/// Input module of the XR scene (on the EventSystem): the mouse drives the operator's screen
	/// UI, and each hand device of the active user drives the world-space UI with its pointing
	/// ray and its action button. Every frame each pointer is raycast through every raycaster of
	/// the scene and gets enter/exit, down/up and click events on what it hits first.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Event/World Input Module")]
	public class WorldInputModule : PointerInputModule
	{
		[NonSerialized]
		readonly SortedList<int, WorldEventData> _worldEventDatas = new SortedList<int, WorldEventData>();

		[NonSerialized]
		PointerEventData _mouseData;

		[NonSerialized]
		readonly List<RaycastResult> _results = new List<RaycastResult>();

		/// <summary>
		/// Pointer data of the hand controllers, by controller pointerId; the list is kept and
		/// updated in place.
		/// </summary>
		public SortedList<int, WorldEventData> GetWorldEventDatas()
		{
			IUser user = NotifyManager.isActiveUserAssigned ? NotifyManager.instance.activeUser : null;
			if (user != null && user.input != null)
			{
				GetWorldEventData(user.input.right);
				GetWorldEventData(user.input.left);
			}
			return _worldEventDatas;
		}

		/// <summary>
		/// The pointer data of id: the mouse for kMouseLeftId, else a hand controller's.
		/// </summary>
		public PointerEventData GetPointerEventData(int id)
		{
			if (id == kMouseLeftId)
			{
				return mouseData;
			}
			WorldEventData data;
			_worldEventDatas.TryGetValue(id, out data);
			return data;
		}

		PointerEventData mouseData
		{
			get
			{
				if (_mouseData == null)
				{
					_mouseData = new PointerEventData(eventSystem);
					_mouseData.pointerId = kMouseLeftId;
				}
				return _mouseData;
			}
		}

		WorldEventData GetWorldEventData(IControllerInput input)
		{
			if (input == null)
			{
				return null;
			}
			WorldEventData data;
			if (!_worldEventDatas.TryGetValue(input.pointerId, out data))
			{
				data = new WorldEventData(eventSystem);
				data.pointerId = input.pointerId;
				_worldEventDatas.Add(input.pointerId, data);
			}
			data.input = input;
			return data;
		}

		public override void Process()
		{
			ProcessMouse();

			IUser user = NotifyManager.isActiveUserAssigned ? NotifyManager.instance.activeUser : null;
			if (user == null || user.input == null)
			{
				return;
			}
			ProcessDevice(user, Side.Right, GetWorldEventData(user.input.right));
			ProcessDevice(user, Side.Left, GetWorldEventData(user.input.left));
		}

		void ProcessMouse()
		{
			PointerEventData data = mouseData;
			data.position = Input.mousePosition;
			Raycast(data);
			HandlePointer(data, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
		}

		void ProcessDevice(IUser user, Side side, WorldEventData data)
		{
			if (data == null)
			{
				return;
			}
			IUserDevice device = user.GetDevice(side);
			data.device = device;

			bool ready = device != null && !device.Equals(null) && device.targeterReady && data.input.active;
			if (!ready)
			{
				data.isPointerDown = false;
				data.pointerCurrentRaycast = new RaycastResult();
				HandlePointer(data, false, data.pointerPress != null);
				return;
			}

			data.ray = device.GetRay(side, RaycastPass.Click);
			Raycast(data);

			bool down = data.input.buttonDown.Contains(ButtonID.action);
			bool up = data.input.buttonUp.Contains(ButtonID.action);
			data.isPointerDown = data.input.buttonPressed.Contains(ButtonID.action) || (down && !up);
			HandlePointer(data, down, up);
		}

		/// <summary>
		/// Nearest hit of every raycaster of the scene.
		/// </summary>
		void Raycast(PointerEventData data)
		{
			_results.Clear();
			foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
			{
				if (raycaster.isActiveAndEnabled)
				{
					try
					{
						raycaster.Raycast(data, _results);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
			_results.Sort((a, b) => a.distance.CompareTo(b.distance));

			RaycastResult first = new RaycastResult();
			foreach (RaycastResult result in _results)
			{
				if (result.gameObject != null)
				{
					first = result;
					break;
				}
			}
			data.pointerCurrentRaycast = first;
		}

		/// <summary>
		/// Enter/exit on the object under the pointer, down on press, up and click on release.
		/// </summary>
		void HandlePointer(PointerEventData data, bool pressed, bool released)
		{
			GameObject current = data.pointerCurrentRaycast.gameObject;
			GameObject entered = ExecuteEvents.GetEventHandler<IPointerEnterHandler>(current);
			if (_hovered.ContainsKey(data.pointerId) ? _hovered[data.pointerId] != entered : entered != null)
			{
				GameObject previous;
				if (_hovered.TryGetValue(data.pointerId, out previous) && previous != null)
				{
					ExecuteEvents.ExecuteHierarchy(previous, data, ExecuteEvents.pointerExitHandler);
				}
				_hovered[data.pointerId] = entered;
				if (entered != null)
				{
					ExecuteEvents.ExecuteHierarchy(entered, data, ExecuteEvents.pointerEnterHandler);
				}
			}

			if (pressed)
			{
				data.pressPosition = data.position;
				data.pointerPressRaycast = data.pointerCurrentRaycast;
				data.rawPointerPress = current;
				GameObject press = ExecuteEvents.ExecuteHierarchy(current, data, ExecuteEvents.pointerDownHandler);
				if (press == null)
				{
					press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
				}
				data.pointerPress = press;
				if (EventSystem.current != null)
				{
					EventSystem.current.SetSelectedGameObject(press);
				}
			}

			if (released)
			{
				if (data.pointerPress != null)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
					GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
					if (clickHandler != null && clickHandler == data.pointerPress)
					{
						ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
					}
				}
				data.pointerPress = null;
				data.rawPointerPress = null;
			}
		}

		[NonSerialized]
		readonly Dictionary<int, GameObject> _hovered = new Dictionary<int, GameObject>();
	}
}
