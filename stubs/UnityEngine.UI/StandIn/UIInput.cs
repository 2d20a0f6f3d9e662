// Stand-in for a user at the UI (not a Unity API): the host and the tests type into input fields, end an edit
// and click UI objects through the event system's handlers.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
	public static class UIInput
	{
		/// <summary>Focuses the field and types the characters at its caret; '\b' is a backspace.</summary>
		public static void Type(InputField field, string characters)
		{
			field.m_Focused = true;
			foreach (char c in characters)
			{
				if (c == '\b')
					field.Backspace();
				else
					field.Append(c);
			}
		}

		/// <summary>Ends the edit of a focused field (Enter, or a click elsewhere): raises onEndEdit with its text.</summary>
		public static void EndEdit(InputField field)
		{
			if (!field.m_Focused)
				return;
			field.m_Focused = false;
			field.onEndEdit.Invoke(field.text);
		}

		/// <summary>A left click on the object: its nearest click handler (the object or an ancestor) gets OnPointerClick.</summary>
		public static void Click(GameObject target)
		{
			PointerEventData eventData = new PointerEventData(EventSystem.current)
			{
				button = PointerEventData.InputButton.Left,
				pointerPress = target,
				rawPointerPress = target
			};
			ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerClickHandler);
		}
	}
}
