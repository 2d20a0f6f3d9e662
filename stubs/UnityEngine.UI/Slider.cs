// Stand-in for Unity UI (UnityEngine.UI): Slider (value clamped to minValue..maxValue, onValueChanged raised
// when it changes) and Scrollbar (value in 0..1).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		public SliderEvent onValueChanged = new SliderEvent();

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] float m_Value;

		public float minValue
		{
			get => m_MinValue;
			set
			{
				m_MinValue = value;
				Set(m_Value);
			}
		}

		public float maxValue
		{
			get => m_MaxValue;
			set
			{
				m_MaxValue = value;
				Set(m_Value);
			}
		}

		public virtual float value
		{
			get => m_Value;
			set => Set(value);
		}

		public float normalizedValue
		{
			get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
		}

		void Set(float input)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			onValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] float m_Value;

		/// <summary>
		/// The value is only clamped and stored here, unlike Unity's Scrollbar, which also raises
		/// its onValueChanged event when the value changes.
		/// </summary>
		public float value
		{
			get => m_Value;
			set => m_Value = Mathf.Clamp01(value);
		}
	}
}
