/*
 * Tests ControlButton by its type. A Switch moves in and stays on until it is pressed again. A
 * MonoPushButton turns on and comes back off by itself. A NoMovement button switches at once
 * without moving. Each button's callback records the state it sees when called. A press during the
 * movement is ignored, and Complete ends the movement at once with its callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J10: a control button pressed with the trigger, by the kind of button it is.
	/// </summary>
	public class ControlButtonTests
	{
		static readonly Vector3 Place = new Vector3(-1, 1.2f, 2);

		static ControlButton Button(ControlButton.Type type, out List<string> calls)
		{
			// The button is a 20 cm collider at Place, which the rig can aim at.
			GameObject go = new GameObject("Button", typeof(BoxCollider), typeof(ReplayBehaviour));
			go.transform.position = Place;
			go.transform.localScale = Vector3.one * 0.2f;
			ControlButton button = go.AddComponent<ControlButton>();
			button.type = type;
			// With positionMovement set, an on switch moves along z from 2 to 1.95.
			button.positionMovement = true;
			var list = new List<string>();
			// The listener reads button.state at call time, so the NoMovement test logging off
			// while its state ends on shows that the callback runs before the switch.
			button.callback.AddListener(() => list.Add(button.state ? "on" : "off"));
			calls = list;
			return button;
		}

		static void Press(ControlButton button)
		{
			Rig.Interact(button, ButtonID.trigger);
		}

		[Fact]
		public void J10_AClickOnASwitchMovesItInAndSwitchesItOn()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.Switch, out calls);
			PlayerLoop.Step(2);
			var messages = Rig.Messages();

			Rig.Aim(Place);
			PlayerLoop.Step(2);
			// After the click, the switch ends on at z 1.95, 5 cm in from Place.
			Rig.Click();
			PlayerLoop.Step(20);

			Assert.True(button.state);
			Assert.Equal(1.95f, button.transform.position.z, 3);
			Assert.Contains("switched_on", messages);
			Assert.Equal(new[] { "on" }, calls);
			// The press is also logged, under the element named Door.
			var events = Rig.options.logEventsManager.GetElements().Single(e => e.name == "Door");
			Assert.Equal("Pressing controlButton", events.elements.Single().name);
		}

		[Fact]
		public void ASwitchPressedAgainMovesBackAndSwitchesOff()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.Switch, out calls);
			PlayerLoop.Step(2);
			var messages = Rig.Messages();

			Press(button);
			PlayerLoop.Step(20);
			Press(button);
			PlayerLoop.Step(20);

			Assert.False(button.state);
			Assert.Equal(2, button.transform.position.z, 3);
			Assert.Equal(new[] { "switched_on", "switched_off" }, messages.Where(m => m.StartsWith("switched")).ToArray());
			Assert.Equal(new[] { "on", "off" }, calls);
		}

		[Fact]
		public void APressDuringTheMovementIsIgnored()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.Switch, out calls);
			PlayerLoop.Step(2);

			Press(button);
			// Three frames in, the switch is still moving, so this second press is dropped; the
			// switch ends on with a single callback.
			PlayerLoop.Step(3);
			Press(button);
			PlayerLoop.Step(20);

			Assert.True(button.state);
			Assert.Equal(1.95f, button.transform.position.z, 3);
			Assert.Single(calls);
		}

		[Fact]
		public void APushButtonIsOnWhilePressedAndComesBackOff()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.MonoPushButton, out calls);
			PlayerLoop.Step(2);
			var messages = Rig.Messages();

			Press(button);
			// Five frames in, the push button is on; thirty frames later it is back off at z 2,
			// with a single on callback.
			PlayerLoop.Step(5);
			Assert.True(button.state);
			Assert.Contains("switched_on", messages);
			PlayerLoop.Step(30);

			Assert.False(button.state);
			Assert.Equal(2, button.transform.position.z, 3);
			Assert.Equal(new[] { "on" }, calls);
		}

		[Fact]
		public void AButtonWithoutMovementSwitchesAtOnce()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.NoMovement, out calls);
			PlayerLoop.Step(2);
			var messages = Rig.Messages();

			// No frame runs after the press: the NoMovement button has already switched when Press
			// returns.
			Press(button);

			Assert.True(button.state);
			Assert.Contains("clicked", messages);
			Assert.Equal(new[] { "off" }, calls);
			Assert.Equal(2, button.transform.position.z, 3);
		}

		[Fact]
		public void CompleteEndsTheRunningMovementWithItsCallbacks()
		{
			Rig.Start();
			List<string> calls;
			ControlButton button = Button(ControlButton.Type.Switch, out calls);
			PlayerLoop.Step(2);

			Press(button);
			PlayerLoop.Step();
			// Called one frame into the movement, Complete puts the switch at its end and fires
			// the on callback, so the next press is not ignored and turns it off.
			button.Complete();

			Assert.True(button.state);
			Assert.Equal(1.95f, button.transform.position.z, 3);
			Assert.Equal(new[] { "on" }, calls);
			Press(button);
			PlayerLoop.Step(20);
			Assert.False(button.state);
		}
	}
}
