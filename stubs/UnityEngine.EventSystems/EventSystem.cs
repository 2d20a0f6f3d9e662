// Stand-in for Unity's UI event system (UnityEngine.EventSystems): EventSystem (the current one, the selected
// object, and each frame the Process of its input module), BaseInputModule, PointerInputModule, BaseRaycaster.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		/// <summary>The first enabled event system.</summary>
		public static EventSystem current
		{
			get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
		}

		[field: NonSerialized]
		public BaseInputModule currentInputModule { get; private set; }

		[field: NonSerialized]
		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		/// <summary>The current event system lets the first enabled input module on its object process the frame's input.</summary>
		protected virtual void Update()
		{
			if (current != this)
			{
				return;
			}
			currentInputModule = null;
			foreach (BaseInputModule module in GetComponents<BaseInputModule>())
			{
				if (module.isActiveAndEnabled)
				{
					currentInputModule = module;
					break;
				}
			}
			if (currentInputModule != null)
			{
				currentInputModule.Process();
			}
		}
	}

	[RequireComponent(typeof(EventSystem))]
	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem
		{
			get { return GetComponent<EventSystem>(); }
		}

		/// <summary>Reads the frame's input and sends the events; run by the current EventSystem each frame.</summary>
		public abstract void Process();
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public abstract Camera eventCamera { get; }

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}
}
