// Stand-in for Unity UI (UnityEngine.UI): InputField. Setting text runs onValidateInput on each character and
// raises onValueChanged; typing and ending an edit go through UnityEngine.StandIn.UIInput (no keyboard here).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public enum ContentType
		{
			Standard
		}

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] bool m_ReadOnly;
		[SerializeField] ContentType m_ContentType = ContentType.Standard;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[NonSerialized] int m_CaretPosition;
		[NonSerialized] internal bool m_Focused;

		public OnValidateInput onValidateInput { get; set; }

		public OnChangeEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public SubmitEvent onEndEdit
		{
			get => m_OnEndEdit;
			set => m_OnEndEdit = value;
		}

		public bool readOnly
		{
			get => m_ReadOnly;
			set => m_ReadOnly = value;
		}

		/// <summary>Held only: typed and set text are not checked against it.</summary>
		public ContentType contentType
		{
			get => m_ContentType;
			set => m_ContentType = value;
		}

		/// <summary>Set text: each character goes through onValidateInput (a 0 drops it), the caret goes to the end.</summary>
		public string text
		{
			get => m_Text;
			set
			{
				if (m_Text == value)
					return;
				value = value ?? string.Empty;
				if (onValidateInput != null)
				{
					m_Text = string.Empty;
					foreach (char c in value)
					{
						char validated = onValidateInput(m_Text, m_Text.Length, c);
						if (validated != 0)
							m_Text += validated;
					}
				}
				else
				{
					m_Text = value;
				}
				m_CaretPosition = m_Text.Length;
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		public int caretPosition
		{
			get => m_CaretPosition;
			set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
		}

		/// <summary>Gives the field the keyboard focus, with the caret at the end of the text.</summary>
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_Focused = true;
			m_CaretPosition = m_Text.Length;
		}

		/// <summary>A typed character, as Unity's InputField takes it: validated, inserted at the caret.</summary>
		internal void Append(char c)
		{
			if (m_ReadOnly)
				return;
			if (onValidateInput != null)
				c = onValidateInput(m_Text, m_CaretPosition, c);
			if (c == 0)
				return;
			m_Text = m_Text.Insert(m_CaretPosition, c.ToString());
			m_CaretPosition++;
			m_OnValueChanged.Invoke(m_Text);
		}

		/// <summary>A typed backspace: removes the character before the caret.</summary>
		internal void Backspace()
		{
			if (m_ReadOnly || m_CaretPosition == 0)
				return;
			m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
			m_CaretPosition--;
			m_OnValueChanged.Invoke(m_Text);
		}
	}
}
