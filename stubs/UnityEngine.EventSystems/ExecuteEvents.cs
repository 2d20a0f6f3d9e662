// Stand-in for Unity's UI event system (UnityEngine.EventSystems): ExecuteEvents, which calls an event on the
// enabled handler components of an object (Execute) or of its nearest ancestor that has one (ExecuteHierarchy).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler
		{
			get { return (handler, eventData) => handler.OnPointerEnter((PointerEventData)eventData); }
		}

		public static EventFunction<IPointerExitHandler> pointerExitHandler
		{
			get { return (handler, eventData) => handler.OnPointerExit((PointerEventData)eventData); }
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler
		{
			get { return (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData); }
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler
		{
			get { return (handler, eventData) => handler.OnPointerUp((PointerEventData)eventData); }
		}

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData); }
		}

		/// <summary>Calls the event on every enabled component of the target that handles it; true if there was one.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		/// <summary>Executes on the target or its nearest ancestor that handles the event, and returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null)
			{
				Execute(handler, eventData, callbackFunction);
			}
			return handler;
		}

		/// <summary>The object itself or its nearest ancestor that has an enabled handler of the event.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root == null ? null : root.transform; t != null; t = t.parent)
			{
				if (Handlers<T>(t.gameObject).Count > 0)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (target == null || !target.activeInHierarchy)
			{
				return handlers;
			}
			foreach (Component component in target.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
				{
					handlers.Add((T)(object)component);
				}
			}
			return handlers;
		}
	}
}
