using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job H: the controller input of the users (UserInput, ControllerInput), sampled each frame.
	/// </summary>
	public class InputTests
	{
		/// <summary>
		/// Always reads the input of the current active user, so it follows a user that a restart
		/// has replaced.
		/// </summary>
		static IUserInput Input
		{
			get { return World.activeUser.input; }
		}

		[Fact]
		public void AClickIsADownThenAPressThenAnUpOfTheActionButton()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();
			Assert.Contains(ButtonID.action, Input.right.buttonDown);
			// One frame later the button must have moved from the down set to the pressed set.
			PlayerLoop.Step();
			Assert.DoesNotContain(ButtonID.action, Input.right.buttonDown);
			Assert.Contains(ButtonID.action, Input.right.buttonPressed);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step();
			Assert.Contains(ButtonID.action, Input.right.buttonUp);
			Assert.DoesNotContain(ButtonID.action, Input.right.buttonPressed);
		}

		[Fact]
		public void APressHeldForTheLongPressTimeIsALongPress()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			// After 45 held frames there is no long press yet, and after 55 there is one, so the
			// threshold lies between those two counts.
			PlayerLoop.Step(45);
			Assert.DoesNotContain(ButtonID.action, Input.right.buttonLongPress);
			PlayerLoop.Step(10);
			Assert.Contains(ButtonID.action, Input.right.buttonLongPress);
		}

		[Theory]
		[InlineData(10, true)]
		[InlineData(30, false)]
		public void TwoDownsWithinTheDoubleDownTimeAreADouble(int framesBetween, bool isDouble)
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(0, false);
			// The second down comes framesBetween frames after the first: 10 frames apart must
			// count as a double, and 30 must not.
			PlayerLoop.Step(framesBetween - 1);
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();

			Assert.Equal(isDouble, Input.right.buttonDouble.Contains(ButtonID.action));
		}

		[Fact]
		public void AButtonHeldByTwoSourcesStaysPressedWhenOneLetsGo()
		{
			World.Start(XRUser.Rift);
			PlayerLoop.Step(2);

			// The Rift's B button is touched while pressed, and both map to ZONE_CENTER: letting the
			// press go keeps the touch.
			OVRInput.SetTouch(OVRInput.Touch.Two, true);
			OVRInput.SetButton(OVRInput.Button.Two, true);
			PlayerLoop.Step(3);
			OVRInput.SetButton(OVRInput.Button.Two, false);
			PlayerLoop.Step();

			// Releasing the press must neither clear pressed nor report an up, because the touch
			// still holds ZONE_CENTER.
			Assert.Contains(ButtonID.ZONE_CENTER, Input.right.buttonPressed);
			Assert.DoesNotContain(ButtonID.ZONE_CENTER, Input.right.buttonUp);
		}

		[Fact]
		public void EscapeSavesTheUserAndQuits()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			World.Tap(KeyCode.Escape);
			// Right after the tap either flag is accepted. One frame later both the quit request
			// and the saved classic settings file must be there.
			Assert.True(NotifyManager.instance.isQuitting || PlayerLoop.quitRequested);
			PlayerLoop.Step();

			Assert.True(PlayerLoop.quitRequested);
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(World.folder, "Default", "user_classic_settings.json")));
		}

		[Fact]
		public void RHeldForTheModifierTimeRestartsTheScene()
		{
			var scene = World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			var first = World.activeUser;

			InputState.SetKey(KeyCode.R, true);
			// After 90 frames the same user is still active; by 110 held frames the scene has been
			// rebuilt.
			PlayerLoop.Step(90);
			Assert.Same(first, World.activeUser);
			PlayerLoop.Step(20);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(2);

			// Unity's == treats a destroyed object as null, so this checks that the old player
			// object was destroyed.
			Assert.True(scene.player == null);
			Assert.IsType<ClassicUser>(World.activeUser);
			Assert.NotSame(first, World.activeUser);
			Assert.False(NotifyManager.instance.isRestarting);
		}

		[Fact]
		public void TabSwitchesTheActiveHandAndALongTabActivatesBoth()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			Assert.True(Input.right.active);
			Assert.False(Input.left.active);

			// A short tap swaps the active hand; holding Tab for 60 frames then turns both hands
			// on.
			World.Tap(KeyCode.Tab);
			Assert.False(Input.right.active);
			Assert.True(Input.left.active);

			InputState.SetKey(KeyCode.Tab, true);
			PlayerLoop.Step(60);
			InputState.SetKey(KeyCode.Tab, false);
			PlayerLoop.Step();
			Assert.True(Input.right.active);
			Assert.True(Input.left.active);
		}

		[Fact]
		public void ALockedInputSamplesNothing()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			Input.locked = true;
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();

			Assert.Empty(Input.right.buttonDown);
			Assert.Empty(Input.right.buttonPressed);
		}
	}
}
