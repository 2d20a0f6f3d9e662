/*
 * Tests that the CAVE operator panel is shown only when the active user is the CAVE user. Once
 * shown, it reflects that user's navigation, eye separation and height, and its toggles and slider
 * write back to the wand navigation and the stereo eye separation. Panel builds the panel inactive
 * under the UI root, with one child control for each public Toggle or Slider field. Each test then
 * steps two frames before reading the panel.
 */
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job F: the CAVE operator's panel (UICave) under the UI root gets the CAVE user once it has
	/// loaded its settings; its controls then set the wand navigation and the stereo rendering.
	/// </summary>
	public class OperatorPanelTests
	{
		static UICave Panel(GameObject ui)
		{
			var go = new GameObject("UICave");
			// Created inactive so that the component's startup code does not run before the loop
			// below has assigned its controls.
			go.SetActive(false);
			go.transform.SetParent(ui.transform, false);
			var panel = go.AddComponent<UICave>();
			// GetFields() with no flags returns only public fields. Fields of any other type are
			// left unset.
			foreach (var field in typeof(UICave).GetFields())
			{
				if (field.FieldType == typeof(Toggle) || field.FieldType == typeof(Slider))
				{
					var control = new GameObject(field.Name, field.FieldType);
					control.transform.SetParent(go.transform, false);
					field.SetValue(panel, control.GetComponent(field.FieldType));
				}
			}
			// With the default minimum of 0, this gives a range of 0 to 0.1, which holds the 0.07
			// written later.
			panel.eyeSeparationSlider.maxValue = 0.1f;
			// The test reads the shown height through this component's Text and expects "1.80".
			panel.height = new GameObject("Height", typeof(Text), typeof(ZALRAZO.Unity.UI.UIValue)).GetComponent<ZALRAZO.Unity.UI.UIValue>();
			return panel;
		}

		[Fact]
		public void ThePanelShowsTheUserAndItsControlsSetTheNavigationAndTheStereo()
		{
			var scene = World.Start(XRUser.Cave);
			var panel = Panel(scene.ui);
			PlayerLoop.Step(2);
			var cave = (CaveUser)World.activeUser;
			var navigation = (WandNavigation)cave.activeNavigation;

			Assert.True(panel.gameObject.activeSelf);
			Assert.True(panel.classicNavigationToggle.isOn);
			Assert.Equal(cave.multiFacer.eyeSeparation, panel.eyeSeparationSlider.value);
			Assert.Equal("1.80", panel.height.text.text);

			// Changing isOn and value is expected to reach the user through the panel. The checks
			// below read the user's navigation and stereo, not the controls.
			panel.teleportationNavigationToggle.isOn = true;
			panel.handForwardToggle.isOn = true;
			panel.eyeSeparationSlider.value = 0.07f;

			Assert.Equal(Navigation.Type.Teleport, navigation.navigationType);
			Assert.Equal(Navigation.ForwardDirection.Hand, navigation.forwardDirection);
			// Compared to four decimals, because the value passes through a float slider.
			Assert.Equal(0.07f, cave.multiFacer.eyeSeparation, 4);
		}

		[Fact]
		public void ThePanelIgnoresAnotherUser()
		{
			var scene = World.Start(XRUser.Classic);
			var panel = Panel(scene.ui);
			PlayerLoop.Step(2);

			// With a classic user, the panel stays hidden.
			Assert.False(panel.gameObject.activeSelf);
		}
	}
}
