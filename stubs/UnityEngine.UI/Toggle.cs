// Stand-in for Unity UI (UnityEngine.UI): Toggle and ToggleGroup. Setting isOn (or clicking) raises
// onValueChanged; a toggle turned on in a group turns the group's other toggles off.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleEvent onValueChanged = new ToggleEvent();

		[SerializeField] ToggleGroup m_Group;
		[SerializeField] bool m_IsOn;

		public ToggleGroup group
		{
			get => m_Group;
			set
			{
				SetToggleGroup(value);
				m_Group = value;
			}
		}

		public bool isOn
		{
			get => m_IsOn;
			set => Set(value, true);
		}

		internal void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			// In a group that allows no switch-off, the last toggle on stays on.
			if (m_Group != null && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (sendCallback)
				onValueChanged.Invoke(m_IsOn);
		}

		void SetToggleGroup(ToggleGroup newGroup)
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn)
					newGroup.NotifyToggleOn(this, true);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group);
		}

		protected override void OnDisable()
		{
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
			base.OnDisable();
		}

		/// <summary>A left click on an active, interactable toggle flips it.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;
		readonly List<Toggle> m_Toggles = new List<Toggle>();

		internal bool allowSwitchOff => m_AllowSwitchOff;

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle))
				m_Toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		internal bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);

		internal void NotifyToggleOn(Toggle toggle, bool sendCallback)
		{
			foreach (Toggle other in m_Toggles.ToArray())
				if (other != toggle)
					other.Set(false, sendCallback);
		}

		/// <summary>Turns every toggle of the group off (raising their onValueChanged).</summary>
		public void SetAllTogglesOff()
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			foreach (Toggle toggle in m_Toggles.ToArray())
				toggle.isOn = false;
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}
}
