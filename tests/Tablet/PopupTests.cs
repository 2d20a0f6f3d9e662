/*
 * Tests for the tablet's popups. Each test starts a fresh scene, builds a message box, a dialog or
 * both the way the tablet prefab would, and runs one frame before using them. `TabletScene.Set`
 * and `Get` reach the popups' private serialized fields by name. Input comes in two ways: pointer
 * clicks through `TabletScene.Click` or `UIInput.Click`, or direct `onClick.Invoke` calls. Text
 * that is typed word by word is checked after a given number of `PlayerLoop.Step` frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Dialog;
using ZALRAZO.Unity.XR.Dialog.UI;
using ZALRAZO.Unity.XR.Tablet;
using Grid = ZALRAZO.Unity.XR.Dialog.UI.Grid;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B10: the popups over the tablet's screen: the message box (its buttons by type, the
	/// text typed word by word, the notification that may be reopened) and the dialog (a
	/// conversation's answers and footer buttons, told on the message bus); one popup at a time.
	/// </summary>
	public class PopupTests
	{
		/// <summary>
		/// Starts the classic user's world and its shared prefab pool, then puts a tablet at (0, 1,
		/// 1). `Start` must run first, since the tablet's objects are made in the world it starts.
		/// </summary>
		static TabletScene Tablet()
		{
			TabletScene.Start();
			return new TabletScene(new Vector3(0, 1, 1));
		}

		// --- Message box --------------------------------------------------------------------------

		static TabletMessageBoxPopup MessageBox(TabletScene tablet)
		{
			// The data name "MessageBox" is the key that `topUIs.ShowPopup` and `GetPopup` look
			// the popup up by.
			var box = tablet.AddPopup<TabletMessageBoxPopup>("MessageBox");
			// The buttons in a row at the foot of the box.
			float x = -350;
			// Eight buttons 100 units apart, starting at -350: "_abort" lands at x = -350 and
			// "_close" at x = 350. The no-buttons test walks the same list of names.
			foreach (string button in new[] { "_abort", "_cancel", "_ignore", "_no", "_ok", "_retry", "_yes", "_close" })
			{
				// The button is stored in the box's private field of the same name; the `Button`
				// helper below reads it back.
				TabletScene.Set(box, button, TabletScene.Button(button, box.transform, new Vector2(x, -220)));
				x += 100;
			}
			// A mono clip of 4410 samples at 44100 Hz, so a tenth of a second long. The first test
			// checks that the tablet's AudioSource is playing once the box opens.
			TabletScene.Set(box, "_popupClip", AudioClip.Create("Popup", 4410, 1, 44100, false));
			TabletScene.Set(box, "_title", TabletScene.UI("Title", box.transform, typeof(TextMeshProUGUI_Wrapper)).transform);
			// The ghosted text types into `textMesh`, so that field has to point at the wrapper on
			// the same object. `Shown` reads the typed text from there.
			box.ghostedText = TabletScene.UI("Text", box.transform, typeof(TextMeshProUGUI_Wrapper), typeof(UIGhostedText)).GetComponent<UIGhostedText>();
			box.ghostedText.textMesh = box.ghostedText.GetComponent<TextMeshProUGUI_Wrapper>();
			TabletScene.Set(box, "_picto", TabletScene.UI("Picto", box.transform, typeof(Image)).GetComponent<Image>());
			// The reopen button is parented to the tablet UI rather than to the box.
			TabletScene.Set(box, "_notificationButton", TabletScene.Button("Notification", tablet.ui.transform).gameObject);
			// Two font assets; the font test expects `fonts[1]` after switching and `fonts[0]`
			// after switching back.
			TabletScene.Set(box, "_fonts", new ScriptableObject[] { ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>(), ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>() });
			return box;
		}

		static Button Button(TabletMessageBoxPopup box, string name)
		{
			return TabletScene.Get<Button>(box, name);
		}

		/// <summary>
		/// Only the part of the text typed so far, not the full message.
		/// </summary>
		static string Shown(TabletMessageBoxPopup box)
		{
			return box.ghostedText.textMesh.text;
		}

		[Fact]
		public void B10_AMessageBoxTypesItsTextAndItsButtonGivesTheAnswer()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			// One frame lets the scene's Start methods run before the tablet is held and the box
			// used.
			PlayerLoop.Step();
			// Grabs with the left hand and steps 15 frames so the tablet reaches the hand.
			tablet.Hold(Side.Left);
			Assert.False(box.gameObject.activeSelf);
			Assert.False(tablet.topUIs.gameObject.activeSelf);
			var answers = new List<DialogResult>();

			// No picto (null), an OK button only, and every answer appended to `answers`.
			box.ShowMessageBox("Attention au sol glissant", "Sécurité", null, MessageBoxButtons.OK, answers.Add);
			Assert.True(box.gameObject.activeSelf);
			Assert.True(tablet.topUIs.gameObject.activeSelf);
			Assert.True(tablet.ui.GetComponent<AudioSource>().isPlaying);
			Assert.Equal("Sécurité", TabletScene.Get<Transform>(box, "_title").GetComponent<TextMeshProUGUI_Wrapper>().text);
			Assert.True(Button(box, "_ok").gameObject.activeSelf);
			Assert.False(Button(box, "_cancel").gameObject.activeSelf);
			// A word every 0.05 s.
			PlayerLoop.Step(6);
			// After six frames only the first two words and their trailing space are shown; six
			// more finish the sentence.
			Assert.Equal("Attention au ", Shown(box));
			PlayerLoop.Step(6);
			Assert.Equal("Attention au sol glissant", Shown(box));

			// Goes through the real pointer path: the mouse aims at the button's world position
			// and the action button is pressed and released.
			TabletScene.Click(Button(box, "_ok"));

			Assert.Equal(DialogResult.OK, Assert.Single(answers));
			Assert.False(box.gameObject.activeSelf);
			Assert.False(tablet.topUIs.gameObject.activeSelf);
			// A plain message box leaves the reopen button hidden, unlike a notification.
			Assert.False(TabletScene.Get<GameObject>(box, "_notificationButton").activeSelf);
		}

		[Fact]
		public void AnAnswerThatOpensAnotherMessageBoxLeavesThatBoxShown()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();
			// The callback opens a second box with the two-argument overload while the first
			// answer is still being handled.
			box.ShowMessageBox("Terminer l'activité ?", "Fin", null, MessageBoxButtons.YesNo, answer => box.ShowMessageBox("Activité terminée", "Fin"));

			// Invokes the listener directly; the tablet is never held in this test, so no aiming
			// is involved.
			Button(box, "_yes").onClick.Invoke();

			Assert.True(box.gameObject.activeSelf);
			Assert.True(tablet.topUIs.gameObject.activeSelf);
			Assert.True(Button(box, "_ok").gameObject.activeSelf);
			Assert.False(Button(box, "_yes").gameObject.activeSelf);
		}

		[Fact]
		public void ANotificationShowsItsButtonsOnceTypedAndMayBeReopenedAfterClosing()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();
			var answers = new List<DialogResult>();

			// Shown on the tablet out of the hand, the box unlocks its screen until it closes.
			box.ShowNotificationMessageBox("Portez vos gants", "Consigne", true, null, true, MessageBoxButtons.YesNo, answers.Add);
			// The tablet starts out of the hand here, so the test expects the screen to be
			// unlocked while the notification is up.
			Assert.False(tablet.behaviour.locked);
			Assert.False(Button(box, "_yes").gameObject.activeSelf);
			// A word every 0.1 s.
			PlayerLoop.Step(20);
			// The Yes and No buttons only appear once the whole text has been typed, 20 frames
			// after opening.
			Assert.True(Button(box, "_yes").gameObject.activeSelf);
			Assert.True(Button(box, "_no").gameObject.activeSelf);
			Button(box, "_no").onClick.Invoke();
			GameObject reopen = TabletScene.Get<GameObject>(box, "_notificationButton");
			Assert.Equal(DialogResult.No, Assert.Single(answers));
			// Closing the notification locks the screen again and shows the reopen button.
			Assert.True(tablet.behaviour.locked);
			Assert.True(reopen.activeSelf);

			// Reopens the last notification with the same buttons; the reopen button hides again.
			box.ShowLastNotification();

			Assert.True(box.gameObject.activeSelf);
			Assert.True(Button(box, "_yes").gameObject.activeSelf);
			Assert.False(reopen.activeSelf);
			PlayerLoop.Step(20);
			// The full text is back after the same 20 frames as the first time.
			Assert.Equal("Portez vos gants", Shown(box));
		}

		[Fact]
		public void ANotificationWithoutButtonsShowsNone()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();

			box.ShowNotificationMessageBox("Rejoignez la zone", "Étape 1", true, null, true, MessageBoxButtons.None);
			PlayerLoop.Step(20);

			// Even after typing ends, `MessageBoxButtons.None` leaves all eight buttons hidden.
			Assert.Equal("Rejoignez la zone", Shown(box));
			foreach (string button in new[] { "_abort", "_cancel", "_ignore", "_no", "_ok", "_retry", "_yes", "_close" })
			{
				Assert.False(Button(box, button).gameObject.activeSelf);
			}
		}

		[Fact]
		public void APressOnTheMessageBoxTypesFaster()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();
			box.ShowMessageBox("un deux trois quatre cinq six sept huit");

			// Eight words in 0.08 s instead of 0.4 s.
			box.OnPointerDown(null);
			// With the pointer held down, eight words are all shown within five frames.
			PlayerLoop.Step(5);
			Assert.Equal("un deux trois quatre cinq six sept huit", Shown(box));
			box.OnPointerUp(null);

			// Releasing the pointer puts the typing speed factor back to 1.
			Assert.Equal(1, box.ghostedText.speedFactor);
		}

		[Fact]
		public void RightShiftWithFPOrMChangesTheFontAndTheSpacingOfTheText()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();
			box.ShowMessageBox("Texte");
			var fonts = TabletScene.Get<ScriptableObject[]>(box, "_fonts");
			// Right Shift stays down for every tap below.
			InputState.SetKey(KeyCode.RightShift, true);

			ZALRAZO.Tests.XR.World.Tap(KeyCode.F);
			ZALRAZO.Tests.XR.World.Tap(KeyCode.P);
			ZALRAZO.Tests.XR.World.Tap(KeyCode.P);
			// After F, P and P the text uses the second font and has a word spacing of 4.
			Assert.Same(fonts[1], box.ghostedText.textMesh.font);
			Assert.Equal(4, box.ghostedText.textMesh.wordSpacing);
			for (int i = 0; i < 3; i++)
			{
				ZALRAZO.Tests.XR.World.Tap(KeyCode.M);
			}
			ZALRAZO.Tests.XR.World.Tap(KeyCode.F);

			// Three M taps bring the spacing from 4 back to 0, and another F returns to the first
			// font.
			Assert.Equal(0, box.ghostedText.textMesh.wordSpacing);
			Assert.Same(fonts[0], box.ghostedText.textMesh.font);
		}

		// --- Dialog -------------------------------------------------------------------------------

		static TabletDialogControlerPopup Dialog(TabletScene tablet, params Conversation[] conversations)
		{
			var dialog = tablet.AddPopup<TabletDialogControlerPopup>("Dialog");
			TabletScene.Set(dialog, "_uiTopUIs", tablet.topUIs);
			// The conversations are stored as an array; the popup-switching test passes none, so
			// the array is empty.
			dialog.data = TabletScene.Child("Conversations", dialog.transform, typeof(DialogData)).GetComponent<DialogData>();
			TabletScene.Set(dialog.data, "conversations", conversations);
			GameObject go = TabletScene.UI("Panel", dialog.transform);
			go.SetActive(false);
			var panel = go.AddComponent<Panel>();
			// The footer sits inside the mask, and the footer buttons inside the footer.
			panel.mask = (RectTransform)TabletScene.UI("Mask", panel.transform, typeof(Mask)).transform;
			panel.footer = (RectTransform)TabletScene.UI("Footer", panel.mask).transform;
			panel.validate = FooterButton("Validate", panel.footer, ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type.Validate);
			panel.cancel = FooterButton("Cancel", panel.footer, ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type.Cancel);
			panel.previous = FooterButton("Previous", panel.footer, ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type.Previous);
			panel.repeat = FooterButton("Repeat", panel.footer, ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type.Repeat);
			panel.text = TabletScene.UI("Text", panel.transform, typeof(TextMeshProUGUI_Wrapper), typeof(UIGhostedText)).GetComponent<UIGhostedText>();
			panel.text.textMesh = panel.text.GetComponent<TextMeshProUGUI_Wrapper>();
			panel.grid = TabletScene.UI("Grid", panel.transform, typeof(Grid)).GetComponent<Grid>();
			// The template for one answer. The grid makes one per answer, so q1 gives two grid
			// children.
			GameObject answer = Tools.Prefab("Answer", typeof(RectTransform), typeof(Toggle), typeof(GridButton));
			answer.GetComponent<GridButton>().toggle = answer.GetComponent<Toggle>();
			answer.GetComponent<GridButton>().label = TabletScene.Text("Label", answer.transform);
			panel.grid.buttonPrefab = answer.GetComponent<GridButton>();
			dialog.dialogPanel = panel;
			go.SetActive(true);
			return dialog;
		}

		/// <summary>
		/// A plain test button tagged with a FooterButton component that carries its type.
		/// </summary>
		static Button FooterButton(string name, Transform parent, ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type type)
		{
			Button button = TabletScene.Button(name, parent);
			button.gameObject.AddComponent<ZALRAZO.Unity.XR.Dialog.UI.FooterButton>().type = type;
			return button;
		}

		/// <summary>
		/// Conversation "q1" has two answers, "oui" and "non", which share the group "reponse",
		/// plus a Validate footer. Each click appends its id, or "validate", to `clicks`.
		/// </summary>
		static Conversation Question(List<string> clicks)
		{
			var conversation = new Conversation { ID = "q1", dialogText = "Le disjoncteur est-il ouvert ?" };
			foreach (string id in new[] { "oui", "non" })
			{
				var answer = new GridButtonContent { ID = id, groupID = "reponse", buttonText = id.ToUpper() };
				// Each foreach iteration captures its own `id`, so the two listeners record
				// different ids.
				answer.OnClick.AddListener(() => clicks.Add(id));
				conversation.gridButtons.Add(answer);
			}
			var validate = new FooterButtonContent { Type = ZALRAZO.Unity.XR.Dialog.UI.FooterButton.Type.Validate };
			validate.OnClick.AddListener(() => clicks.Add("validate"));
			conversation.footersButtons.Add(validate);
			return conversation;
		}

		[Fact]
		public void ADialogShowsItsAnswersAndTellsTheChoiceOnTheBus()
		{
			TabletScene tablet = Tablet();
			var clicks = new List<string>();
			TabletDialogControlerPopup dialog = Dialog(tablet, Question(clicks));
			TabletMessageBoxPopup box = MessageBox(tablet);
			PlayerLoop.Step();
			var messages = new List<string>();
			object[] validated = null;
			// Logs every message sent on the bus, and keeps the parameters of the "validate"
			// message.
			NotifyManager.instance.OnMessage += (sender, message, parameters) =>
			{
				messages.Add(message);
				if (message == "validate")
					validated = parameters;
			};
			// The box is opened first so the test can check that showing the dialog hides it.
			box.ShowMessageBox("Bonjour");

			dialog.UpdateConversationAndShowUIDialog("q1");
			Assert.True(dialog.gameObject.activeSelf);
			Assert.False(box.gameObject.activeSelf);
			// Right after the dialog opens, nothing has been typed; 120 frames later the whole
			// question is shown.
			Assert.Equal("", dialog.dialogPanel.text.textMesh.text);
			PlayerLoop.Step(120);
			Assert.Equal("Le disjoncteur est-il ouvert ?", dialog.dialogPanel.text.textMesh.text);
			Assert.Equal(2, dialog.dialogPanel.grid.transform.childCount);
			Assert.True(dialog.dialogPanel.validate.gameObject.activeSelf);
			Assert.False(dialog.dialogPanel.cancel.gameObject.activeSelf);

			// Selecting the first answer ("oui") fires its OnClick before validation.
			dialog.dialogPanel.grid.transform.GetChild(0).GetComponent<Toggle>().isOn = true;
			UnityEngine.StandIn.UIInput.Click(dialog.dialogPanel.validate.gameObject);

			// The order matters: the answer's listener runs before the Validate footer's.
			Assert.Equal(new[] { "oui", "validate" }, clicks);
			Assert.Contains("clicked.oui", messages);
			// The validate message carries the active conversation first, then the array of
			// selected answers.
			Assert.Same(dialog.activeConversation, validated[0]);
			Assert.Equal("oui", Assert.Single((GridButtonContent[])validated[1]).ID);
		}

		[Fact]
		public void AnAnswerOfTheSameGroupUnselectsTheOther()
		{
			TabletScene tablet = Tablet();
			TabletDialogControlerPopup dialog = Dialog(tablet, Question(new List<string>()));
			PlayerLoop.Step();
			dialog.UpdateConversationAndShowUIDialog("q1");
			Transform grid = dialog.dialogPanel.grid.transform;

			grid.GetChild(0).GetComponent<Toggle>().isOn = true;
			// Turning on "non", which is in the same group, turns "oui" off.
			grid.GetChild(1).GetComponent<Toggle>().isOn = true;

			Assert.False(grid.GetChild(0).GetComponent<Toggle>().isOn);
			Assert.Equal("non", Assert.Single(dialog.dialogPanel.grid.GetSelectedButtons()).ID);
		}

		// --- One popup at a time ----------------------------------------------------------------

		[Fact]
		public void ShowingAPopupHidesTheOthersAndAnUnknownNameShowsNone()
		{
			TabletScene tablet = Tablet();
			TabletMessageBoxPopup box = MessageBox(tablet);
			TabletDialogControlerPopup dialog = Dialog(tablet);
			PlayerLoop.Step();
			bool closed = false;
			// The close callback should run when another popup replaces this one.
			tablet.topUIs.ShowPopup("MessageBox", () => closed = true);

			tablet.topUIs.ShowPopup("Dialog");
			Assert.True(closed);
			Assert.False(box.gameObject.activeSelf);
			Assert.True(dialog.gameObject.activeSelf);
			// A name that matches no popup hides the open dialog but leaves the popup layer itself
			// active.
			tablet.topUIs.ShowPopup("Aucun");

			Assert.False(dialog.gameObject.activeSelf);
			Assert.True(tablet.topUIs.gameObject.activeSelf);
			Assert.Same(box, tablet.topUIs.GetPopup<TabletMessageBoxPopup>("MessageBox"));
			// A popup named "Dialog" exists but is not a message box, so the typed lookup returns
			// null.
			Assert.Null(tablet.topUIs.GetPopup<TabletMessageBoxPopup>("Dialog"));
		}
	}
}
