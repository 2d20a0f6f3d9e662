/*
 * Builds Panel objects by hand (a mask holding a footer with Validate and Cancel buttons) and
 * drives them with pointer events, clicks and timed frames. The tests check the buttons' hover
 * animation, where a click is delivered, and the footer's slide. Every button's object name is its
 * FooterButton type, which Button relies on to find it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Dialog;
using ZALRAZO.Unity.XR.Dialog.UI;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 010: the footer of a dialog panel. Its buttons pass the pointer's enter, exit and
	/// click to the panel, which animates them and hands clicks to the dialog controller above it,
	/// or else to its event.
	/// </summary>
	public class DialogPanelTests
	{
		/// <summary>
		/// A panel as the dialog prefab holds it (a footer of buttons under a 40 px mask), under
		/// parent, woken.
		/// </summary>
		static Panel NewPanel(Transform parent = null)
		{
			GameObject go = Loop.Asleep("Panel", parent);
			go.AddComponent<RectTransform>();
			Panel panel = go.AddComponent<Panel>();
			panel.mask = Loop.Child(go, "Mask", typeof(RectTransform), typeof(Mask)).GetComponent<RectTransform>();
			// The 40 px mask height is the distance the footer is expected to slide when hidden.
			panel.mask.sizeDelta = new Vector2(300, 40);
			panel.footer = Loop.Child(panel.mask.gameObject, "Footer", typeof(RectTransform)).GetComponent<RectTransform>();
			foreach (FooterButton.Type type in new[] { FooterButton.Type.Validate, FooterButton.Type.Cancel })
			{
				GameObject button = Loop.Child(panel.footer.gameObject, type.ToString(), typeof(RectTransform), typeof(Button), typeof(FooterButton));
				// Button later finds each child by type.ToString(), so the object name and the
				// type must stay in step.
				button.GetComponent<FooterButton>().type = type;
			}
			go.SetActive(true);
			return panel;
		}

		static GameObject Button(Panel panel, FooterButton.Type type)
		{
			return panel.footer.Find(type.ToString()).gameObject;
		}

		[Fact]
		public void AFooterButtonGrowsUnderThePointerAndItsClickReachesThePanelsEvent()
		{
			Loop.Fresh();
			Panel panel = NewPanel();
			var clicks = new List<FooterButton.Type>();
			panel.OnFooterButtonClickedEvent = type => clicks.Add(type);
			PlayerLoop.Step();
			GameObject validate = Button(panel, FooterButton.Type.Validate);

			ExecuteEvents.Execute(validate, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
			Loop.Seconds(0.3f);
			// After 0.3 s under the pointer the button is at 1.1 scale and z -10; the exit then
			// returns it to scale 1 and z 0.
			Assert.Equal(new Vector3(1.1f, 1.1f, 1), validate.transform.localScale);
			Assert.Equal(-10f, validate.transform.localPosition.z, 3);

			ExecuteEvents.Execute(validate, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
			Loop.Seconds(0.3f);
			Assert.Equal(Vector3.one, validate.transform.localScale);
			Assert.Equal(0f, validate.transform.localPosition.z, 3);

			UIInput.Click(validate);
			UIInput.Click(Button(panel, FooterButton.Type.Cancel));
			Assert.Equal(new List<FooterButton.Type> { FooterButton.Type.Validate, FooterButton.Type.Cancel }, clicks);
		}

		[Fact]
		public void UnderADialogControllerTheClickGoesToItsConversationAndTheMessageBus()
		{
			Loop.Fresh();
			var messages = new List<string>();
			NotifyManager.GetOrCreateInstance(true).OnMessage += (sender, message, parameters) => messages.Add(message);
			GameObject npc = Loop.Asleep("Npc");
			DialogController controller = npc.AddComponent<DialogController>();
			controller.activationRange = 0;
			controller.dialogPanel = NewPanel(npc.transform);
			int validated = 0;
			FooterButtonContent validate = new FooterButtonContent { Type = FooterButton.Type.Validate };
			validate.OnClick.AddListener(() => validated++);
			// Only Validate has content in the conversation, yet Cancel still produces a cancel
			// message, so messages follow the button type whether or not content exists.
			controller.activeConversation.footersButtons.Add(validate);
			bool eventCalled = false;
			// Set only to show that, with a controller above the panel, the panel's own event is
			// not called.
			controller.dialogPanel.OnFooterButtonClickedEvent = type => eventCalled = true;
			npc.SetActive(true);
			PlayerLoop.Step();

			UIInput.Click(Button(controller.dialogPanel, FooterButton.Type.Validate));
			UIInput.Click(Button(controller.dialogPanel, FooterButton.Type.Cancel));

			Assert.Equal(1, validated);
			Assert.Equal(new[] { "validate", "cancel" }, messages);
			Assert.False(eventCalled);
		}

		[Fact]
		public void TheFooterSlidesUnderItsMaskAndBackAndClicksWaitForTheSlide()
		{
			Loop.Fresh();
			Panel panel = NewPanel();
			var clicks = new List<FooterButton.Type>();
			panel.OnFooterButtonClickedEvent = type => clicks.Add(type);
			Mask mask = panel.mask.GetComponent<Mask>();
			PlayerLoop.Step();
			// The mask is off while the footer rests in place.
			Assert.False(mask.enabled);

			panel.HideFooter();
			PlayerLoop.Step();
			// A click made while the footer slides away must not be delivered.
			UIInput.Click(Button(panel, FooterButton.Type.Validate));
			Assert.True(mask.enabled);
			Loop.Seconds(0.3f);
			Assert.Equal(40f, panel.footer.localPosition.y, 3);
			Assert.Empty(clicks);

			panel.ShowFooter();
			// At 0.1 s into the return the mask is still on; by 0.3 s the footer is back at y 0
			// and the mask is off.
			Loop.Seconds(0.1f);
			Assert.True(mask.enabled);
			Loop.Seconds(0.2f);
			Assert.False(mask.enabled);
			Assert.Equal(0f, panel.footer.localPosition.y, 3);

			// HideFooter(false) hides in the same frame without sliding: the mask is on and y is
			// 40 at once, and a click then is delivered.
			panel.HideFooter(false);
			Assert.True(mask.enabled);
			Assert.Equal(40f, panel.footer.localPosition.y, 3);
			UIInput.Click(Button(panel, FooterButton.Type.Validate));
			Assert.Equal(new List<FooterButton.Type> { FooterButton.Type.Validate }, clicks);
		}
	}
}
