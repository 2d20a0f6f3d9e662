// Stand-in for Unity UI (UnityEngine.UI): Selectable (interactable, colours, selection; it takes the presses on it) and
// Button, whose onClick runs when it is clicked through the event system (IPointerClickHandler) or invoked.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;
		[SerializeField] Color m_PressedColor;
		[SerializeField] Color m_DisabledColor;

		public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
		public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
		public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
		public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }

		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			m_NormalColor = Color.white,
			m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
			m_PressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
			m_DisabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f)
		};
	}

	[Serializable]
	public struct SpriteState
	{
		[SerializeField] Sprite m_HighlightedSprite;
		[SerializeField] Sprite m_PressedSprite;

		public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
		public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public bool interactable
		{
			get => m_Interactable;
			set => m_Interactable = value;
		}

		public Graphic targetGraphic
		{
			get => m_TargetGraphic;
			set => m_TargetGraphic = value;
		}

		public Image image
		{
			get => m_TargetGraphic as Image;
			set => m_TargetGraphic = value;
		}

		public ColorBlock colors
		{
			get => m_Colors;
			set => m_Colors = value;
		}

		public virtual bool IsInteractable() => m_Interactable;

		/// <summary>Takes the press, as Unity's does, so that the click of its release comes back to it and not to a
		/// parent that handles presses.</summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		/// <summary>Makes this object the selected one of the current event system.</summary>
		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get => m_OnClick;
			set => m_OnClick = value;
		}

		/// <summary>A left click on an active, interactable button invokes onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}
}
