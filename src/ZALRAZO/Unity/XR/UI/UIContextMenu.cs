/*
 * Runs context menus that open from a parent Button and close on a press outside them, with at
 * most one focused at a time through the static focusedMenu property. Setting that property hides
 * the previous menu, shows the new one and remembers its GameObject name. A menu whose Start finds
 * a matching name refocuses itself, so a recreated menu with the same name reopens. Start wires
 * click, enter and exit entries into the parent's EventTrigger and hides the menu. Update closes
 * the menu on a mouse or world-pointer press and fades the CanvasGroup alpha, deactivating the
 * object once it has faded.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.EventSystems;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIContextMenu : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler,
		IEventSystemHandler
	{
		/// <summary>
		/// Registry of live menus, filled in Awake and emptied in OnDestroy.
		/// </summary>
		[NonSerialized]
		private static List<UIContextMenu> instances = new List<UIContextMenu>();

		public UnityEngine.Events.UnityEvent OnShow;

		public UnityEngine.Events.UnityEvent OnHide;

		public UnityMonoObjectEvent OnShowArgument;

		public UnityMonoObjectEvent OnHideArgument;

		/// <summary>
		/// True while the pointer is over the menu itself; a press during that time doesn't close
		/// the menu.
		/// </summary>
		bool focused;

		[NonSerialized]
		static UIContextMenu _focusedMenu;

		/// <summary>
		/// Static, so it outlives the menu that set it, letting a new instance with the same name
		/// restore focus in Start.
		/// </summary>
		[NonSerialized]
		static string _focusedMenuName = null;

		public static UIContextMenu focusedMenu
		{
			get { return _focusedMenu; }
			set
			{
				if (_focusedMenu != value)
				{
					if (_focusedMenu)
					{
						_focusedMenu.Hide();
					}

					_focusedMenu = value;

					if (_focusedMenu)
					{
						_focusedMenu.Show();

						_focusedMenuName = _focusedMenu.gameObject.name;
					}
					else
					{
						// With no focused menu, the EventSystem selection is cleared as well.
						EventSystem.current.SetSelectedGameObject(null);
					}
				}

			}
		}

		bool visible;

		/// <summary>
		/// True while the pointer is over the parent button; Update then fades toward full opacity
		/// instead of 0.8.
		/// </summary>
		bool pointerInside;

		CanvasGroup canvasGroup;

		RectTransform rectTransform;

		private void Show()
		{
			visible = true;
			canvasGroup.blocksRaycasts = true;
			gameObject.SetActive(true);
			OnShow.Invoke();
			OnShowArgument.Invoke(null);
		}

		/// <summary>
		/// Hide doesn't deactivate the object; Update does that once the alpha has faded below
		/// 0.01.
		/// </summary>
		private void Hide()
		{
			canvasGroup.blocksRaycasts = false;
			visible = false;
			OnHide.Invoke();
			OnHideArgument.Invoke(null);
		}

		private void Awake()
		{
			instances.Add(this);

			canvasGroup = GetComponent<CanvasGroup>();
			rectTransform = GetComponent<RectTransform>();
		}

		private void OnDestroy()
		{
			instances.Remove(this);
		}

		private void Start()
		{
			rectTransform.anchoredPosition = Vector2.zero;

			if (transform.parent && transform.parent.GetComponent<Button>())
			{
				var trigger = transform.parent.GetComponent<EventTrigger>();
				if (trigger)
				{
					var clickEntry = new EventTrigger.Entry
					{
						eventID = EventTriggerType.PointerClick
					};

					clickEntry.callback.AddListener((eventData) =>
					{
						var pointerEventData = eventData as PointerEventData;
						if (pointerEventData != null)
						{
							if (pointerEventData.button == PointerEventData.InputButton.Left)
							{
								// Only left clicks open the menu.
								UIContextMenu.focusedMenu = this;
							}
						}
					});

					trigger.triggers.Add(clickEntry);

					var enterEntry = new EventTrigger.Entry
					{
						eventID = EventTriggerType.PointerEnter
					};

					enterEntry.callback.AddListener((eventData) =>
					{
						pointerInside = true;

						// While some menu is open, hovering this menu's button moves focus here,
						// as in a menu bar; with nothing open, hovering does nothing.
						if (UIContextMenu.focusedMenu != null)
						{
							UIContextMenu.focusedMenu = this;
						}
					});

					trigger.triggers.Add(enterEntry);

					var exitEntry = new EventTrigger.Entry
					{
						eventID = EventTriggerType.PointerExit
					};

					exitEntry.callback.AddListener((eventData) =>
					{
						pointerInside = false;
					});

					trigger.triggers.Add(exitEntry);

				}
			}

			// Menus start inactive and transparent; Show reactivates the object.
			focused = false;
			gameObject.SetActive(false);
			canvasGroup.alpha = 0;

			// Runs after the hide above, so a menu restored by name is shown again through the
			// focusedMenu setter.
			if (!string.IsNullOrEmpty(_focusedMenuName) && _focusedMenuName == name)
			{
				Debug.Log(_focusedMenuName);

				UIContextMenu.focusedMenu = this;
			}
		}

		void Update()
		{
			if (visible && !focused)
			{
				bool mouseButtonDown = false;

				// Any of the three mouse buttons counts as a press; otherwise any world-space
				// pointer that has input and is down counts.
				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
				{
					mouseButtonDown = true;
				}
				else if (EventSystem.current.currentInputModule is WorldInputModule)
				{
					var inputModule = EventSystem.current.currentInputModule as WorldInputModule;

					foreach (var eventData in inputModule.GetWorldEventDatas())
					{
						if (eventData.Value.input != null)
						{
							if (eventData.Value.isPointerDown)
							{
								mouseButtonDown = true;
								break;
							}
						}
					}
				}

				// Presses are ignored while a modal message is visible, so the menu stays open
				// behind it.
				if (!UIMessage.isVisibleAndModal)
				{
					if (mouseButtonDown)
					{
						// Clearing the static focus goes through the setter, which hides this
						// menu; a visible menu that isn't the focused one is hidden directly.
						if (UIContextMenu.focusedMenu == this)
						{
							UIContextMenu.focusedMenu = null;
						}
						else
						{
							Hide();
						}
					}
				}
			}

			// Target alpha is 1 when shown and hovered, 0.8 when shown without hover (at rate 5),
			// and 0 when hidden. Each frame closes deltaTime times rate of the gap; at 60 fps and
			// rate 10 that is about 17%.
			float a = 0;
			float lerpValue = 10;

			if (visible)
			{
				if (pointerInside)
				{
					a = 1;
				}
				else
				{
					lerpValue = 5;
					a = 0.8f;
				}
			}

			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, a, Time.deltaTime * lerpValue);

			if (!visible)
			{
				if (canvasGroup.alpha < 0.01f)
				{
					gameObject.SetActive(false);
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{

		}

		public void OnPointerExit(PointerEventData eventData)
		{
			focused = false;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			focused = true;
		}
	}
}
