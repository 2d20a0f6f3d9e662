/*
 * Tests the tablet's UI widgets as a user works them. Held builds a tablet held in the left hand,
 * so the right hand's pointer aims at and presses the tablet's widgets, and Widget adds a 200 by
 * 100 child to the tablet's UI. The pointer tests drive aiming, clicks and mouse-button state
 * through TabletScene and InputState, stepping frames with PlayerLoop so that transitions can run.
 * The time input, the advanced slider and the multiple selector are driven by direct calls to
 * their handlers, and only their values and events are checked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B13: the tablet's widgets, pressed by the user's right hand on the tablet held in the
	/// left one where they take the hand's pointer: the slider button, the advanced button (its
	/// parts restyled on hover and press), the scroll view's drag marks; and the time input, the
	/// advanced slider and the multiple selector.
	/// </summary>
	public class WidgetTests
	{
		/// <summary>
		/// One frame passes before holding, so the tablet has started before the left hand takes
		/// it.
		/// </summary>
		static TabletScene Held()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			PlayerLoop.Step();
			tablet.Hold(Side.Left);
			return tablet;
		}

		static GameObject Widget(TabletScene tablet, string name, params System.Type[] types)
		{
			// Each widget is a child of the tablet's UI with a fixed 200 by 100 size, so the aims
			// and knob positions below are the same in every test.
			GameObject go = TabletScene.UI(name, tablet.ui.transform, types);
			((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
			return go;
		}

		[Fact]
		public void B13_ASliderButtonTurnsOnAndOffAtEachPress()
		{
			TabletScene tablet = Held();
			UISliderButton slider = Tools.Slider("Slider", tablet.ui.transform);
			((RectTransform)slider.transform).sizeDelta = new Vector2(200, 100);
			PlayerLoop.Step();
			var values = new List<bool>();
			// Every value the slider reports is recorded, so the order of the changes can be
			// checked at the end.
			slider.OnValueChanged += values.Add;
			RectTransform knob = (RectTransform)slider.transform.GetChild(0);
			// The knob starts at -50, off; 60 frames after a press it has slid to +50 and the
			// background has taken onColor.
			Assert.Equal(-50, knob.anchoredPosition.x);

			TabletScene.Click(slider);
			Assert.True(slider.value);
			PlayerLoop.Step(60);
			Assert.Equal(50, knob.anchoredPosition.x, 3);
			Assert.Equal(slider.onColor, slider.GetComponent<Image>().color);
			TabletScene.Click(slider);

			Assert.False(slider.value);
			// Each press flips the value and reports it once: first true, then false.
			Assert.Equal(new[] { true, false }, values);
		}

		[Fact]
		public void ASliderButtonThatIsNotInteractableIgnoresPresses()
		{
			TabletScene tablet = Held();
			UISliderButton slider = Tools.Slider("Slider", tablet.ui.transform);
			((RectTransform)slider.transform).sizeDelta = new Vector2(200, 100);
			// Set before the first frame; the press that follows leaves the value off.
			slider.interactable = false;
			PlayerLoop.Step();

			TabletScene.Click(slider);

			Assert.False(slider.value);
		}

		[Fact]
		public void AnAdvancedButtonRestylesItsPartsOnHoverAndPress()
		{
			TabletScene tablet = Held();
			GameObject go = Widget(tablet, "Button", typeof(Image), typeof(Button), typeof(UIAdvancedButton));
			Image icon = TabletScene.UI("Icon", go.transform, typeof(Image), typeof(UISubAdvancedImageEntity)).GetComponent<Image>();
			// Only the icon's transition is set by name; the label is expected to change colour
			// with it.
			TabletScene.Set(icon.GetComponent<UISubAdvancedImageEntity>(), "_transition", Selectable.Transition.ColorTint);
			Text label = TabletScene.UI("Label", go.transform, typeof(Text), typeof(UISubAdvancedTextEntity)).GetComponent<Text>();
			var button = go.GetComponent<UIAdvancedButton>();
			button.button = go.GetComponent<Button>();
			var events = new List<string>();
			button.OnEnter += () => events.Add("enter");
			button.OnDown += () => events.Add("down");
			button.OnClick += () => events.Add("click");
			button.OnExit += () => events.Add("exit");
			PlayerLoop.Step();
			// The button's colours were never changed, so the expected tints are the default
			// block's.
			ColorBlock colors = ColorBlock.defaultColorBlock;

			TabletScene.Aim(go.transform.position);
			Assert.Equal(colors.highlightedColor, icon.color);
			Assert.Equal(colors.highlightedColor, label.color);
			InputState.SetMouseButton(0, true);
			// Two frames let the press reach the button and its parts.
			PlayerLoop.Step(2);
			Assert.Equal(colors.pressedColor, label.color);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(2);
			Assert.Equal(colors.highlightedColor, label.color);
			// A point at (400, -250) in the canvas's local space lies off the button, which makes
			// the exit.
			TabletScene.Aim(tablet.canvasObject.transform.TransformPoint(new Vector3(400, -250, 0)));

			Assert.Equal(colors.normalColor, icon.color);
			Assert.Equal(colors.normalColor, label.color);
			// Hover, press, release and leave give exactly one event each, in this order.
			Assert.Equal(new[] { "enter", "down", "click", "exit" }, events);
		}

		/// <summary>
		/// The hand's input module sends no drag events: the test begins and ends the drag.
		/// </summary>
		[Fact]
		public void ADragBegunByAHandPressingInAScrollViewShowsItsMarkUntilItEnds()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			GameObject view = Widget(tablet, "ScrollView", typeof(Image), typeof(ScrollRect), typeof(UITabletScrollRect));
			var scroll = view.GetComponent<UITabletScrollRect>();
			scroll._scrollRect = view.GetComponent<ScrollRect>();
			// With horizontal scrolling off, only the vertical mark may appear.
			scroll._scrollRect.horizontal = false;
			scroll._verticalSprite = TabletScene.Sprite("Vertical");
			scroll._horizontalSprite = TabletScene.Sprite("Horizontal");
			Button item = TabletScene.Button("Item", view.transform);
			PlayerLoop.Step();
			// The tablet is taken only after the scroll view exists; the view then knows the
			// tablet's UI, and its marks are children of that UI.
			tablet.Hold(Side.Left);
			GameObject mark = tablet.ui.transform.Find("verticalScrollImage").gameObject;
			Assert.Same(tablet.ui, scroll.uiTablet);
			Assert.False(mark.activeSelf);

			TabletScene.Aim(item.transform.position);
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(2);
			// The press on an item inside the view comes first, so the drag counts as one begun by
			// a hand pressing in the view.
			scroll.OnBeginDrag(null);
			Assert.True(mark.activeSelf);
			Assert.False(tablet.ui.transform.Find("horizontalScrollImage").gameObject.activeSelf);
			scroll.OnEndDrag(null);

			Assert.False(mark.activeSelf);
		}

		[Fact]
		public void ADragFromAHandNotPressingInTheScrollViewShowsNoMark()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			GameObject view = Widget(tablet, "ScrollView", typeof(Image), typeof(ScrollRect), typeof(UITabletScrollRect));
			var scroll = view.GetComponent<UITabletScrollRect>();
			scroll._scrollRect = view.GetComponent<ScrollRect>();
			scroll._verticalSprite = TabletScene.Sprite("Vertical");
			scroll._horizontalSprite = TabletScene.Sprite("Horizontal");
			PlayerLoop.Step();
			tablet.Hold(Side.Left);

			// No hand is pressing in the view, so beginning a drag leaves the vertical mark
			// hidden.
			scroll.OnBeginDrag(null);

			Assert.False(tablet.ui.transform.Find("verticalScrollImage").gameObject.activeSelf);
		}

		[Fact]
		public void TheTimeInputKeepsMinutesPositiveAndSecondsUnder60()
		{
			TabletScene.Start();
			var input = new GameObject("Time", typeof(RectTransform), typeof(UITimeInput)).GetComponent<UITimeInput>();
			InputField minutes = TabletScene.UI("Minutes", input.transform, typeof(InputField)).GetComponent<InputField>();
			InputField seconds = TabletScene.UI("Seconds", input.transform, typeof(InputField)).GetComponent<InputField>();
			minutes.onValueChanged.AddListener(input.OnEditMinutes);
			seconds.onValueChanged.AddListener(input.OnEditSeconds);
			TabletScene.Set(input, "_minutes", minutes);
			TabletScene.Set(input, "_seconds", seconds);

			// "-5" becomes "5", and seconds of 75 become "0".
			UIInput.Type(minutes, "-5");
			UIInput.Type(seconds, "75");
			Assert.Equal("5", minutes.text);
			Assert.Equal("0", seconds.text);
			// Two backspaces clear the field before 42 is typed, giving 5 × 60 + 42 = 342 ticks.
			UIInput.Type(seconds, "\b\b42");
			Assert.Equal(5 * 60 + 42, input.ticks);
			// 125 ticks are 2 minutes and 5 seconds.
			input.ticks = 125;

			Assert.Equal("2min 5sec", input.formattedValue);
		}

		[Fact]
		public void AnAdvancedSliderTellsOnlyTheChangesMadeWhilePressed()
		{
			TabletScene.Start();
			GameObject go = new GameObject("Slider", typeof(RectTransform), typeof(Slider));
			// The slider stays inactive while the advanced slider's fields are given, so it wakes
			// with all of them set.
			go.SetActive(false);
			var advanced = go.AddComponent<UIAdvancedSlider>();
			TabletScene.Set(advanced, "_slider", go.GetComponent<Slider>());
			TabletScene.Set(advanced, "_previewObject", TabletScene.UI("Preview", go.transform).transform);
			TabletScene.Set(advanced, "_handle", (RectTransform)TabletScene.UI("Handle", go.transform).transform);
			go.SetActive(true);
			PlayerLoop.Step();
			int changes = 0;
			advanced.OnValueChanged += () => changes++;

			// A change made before the press is not reported at this press: the count stays 0.
			advanced.value = 0.3f;
			PlayerLoop.Step();
			advanced.OnPointerDown(null);
			Assert.Equal(0, changes);
			// While pressed, the slider is moved to 0.6 and 0.1 is then written through the
			// advanced slider; at release one change is reported and the value reads 0.6.
			go.GetComponent<Slider>().value = 0.6f;
			advanced.value = 0.1f;
			advanced.OnPointerUp(null);
			Assert.Equal(1, changes);
			Assert.Equal(0.6f, advanced.value);
			// A change made in the frame of the press, just before it, is told at the press.
			go.GetComponent<Slider>().value = 0.8f;
			advanced.OnPointerDown(null);

			Assert.Equal(2, changes);
		}

		[Fact]
		public void TheMultipleSelectorGivesTheTogglesChosen()
		{
			TabletScene.Start();
			GameObject go = new GameObject("Selector", typeof(RectTransform));
			var selector = go.AddComponent<UIMultipleSelector>();
			selector._highlightText = TabletScene.Text("Highlight", go.transform);
			var advanced = new List<UIAdvancedToggle>();
			foreach (string name in new[] { "Casque", "Gants", "Lunettes" })
			{
				GameObject t = TabletScene.UI(name, go.transform, typeof(Toggle), typeof(UIAdvancedToggle));
				t.GetComponent<UIAdvancedToggle>().toggle = t.GetComponent<Toggle>();
				t.GetComponent<UIAdvancedToggle>().highlightText = name;
				// All three toggles start on.
				t.GetComponent<Toggle>().isOn = true;
				advanced.Add(t.GetComponent<UIAdvancedToggle>());
			}
			TabletScene.Set(selector, "_advancedToggles", advanced);
			TabletScene.Set(selector, "_simpleToggles", new List<Toggle>());
			object chosen = null, indices = null;
			selector.OnClickValidateObjects += o => chosen = o;
			selector.OnClickValidateInts += o => indices = o;
			PlayerLoop.Step();

			// Init hides the selector's object.
			selector.Init();
			Assert.False(go.activeSelf);
			selector.Show();
			// Hovering a toggle shows that toggle's highlight text.
			advanced[1].OnPointerEnter(null);
			Assert.Equal("Gants", selector._highlightText.text);
			advanced[1].OnPointerExit(null);
			// All three started on, yet only 0 and 2 are reported, so after Init and Show the
			// toggles are expected to start off; only these two are turned on.
			advanced[0].toggle.isOn = true;
			advanced[2].toggle.isOn = true;
			// Validating reports the chosen indices and toggles, clears the highlight and hides
			// the selector.
			selector.OnClickValidate();

			Assert.Equal(new[] { 0, 2 }, (List<int>)indices);
			Assert.Equal(new[] { advanced[0], advanced[2] }, (List<UIAdvancedToggle>)chosen);
			Assert.Equal("", selector._highlightText.text);
			Assert.False(go.activeSelf);
		}
	}
}
