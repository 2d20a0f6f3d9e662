using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Valve.VR;
using Xunit;
using ZALRAZO.Host;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job D: the headset users (Vive through SteamVR_Wrapper, Rift through OVR_Wrapper) teleport
	/// with the pad or thumbstick of the right controller.
	/// </summary>
	public class HeadsetTests
	{
		/// <summary>
		/// Looks up the right Vive controller by the device index that InputScript keeps for it.
		/// </summary>
		static SteamVR_Controller.Device RightVive
		{
			get { return SteamVR_Controller.Input(InputScript.ViveRight); }
		}

		[Fact]
		public void TheVivePadTeleportsAheadFadingTheHeadsetOutAndIn()
		{
			World.Start(XRUser.Vive);
			PlayerLoop.Step(2);
			var fades = new List<Color>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) =>
			{
				// Records the headset fade colour each time a teleport message is sent, so the
				// test sees black before the move and clear after it.
				if (message == Message.USER_TELEPORT_PRE || message == Message.USER_TELEPORT_POST) fades.Add(SteamVR_Fade.color);
			};

			// Holding the pad for 60 frames and then releasing it must land the feet between 1 and
			// 10 m ahead, still on the floor.
			RightVive.SetPress(EVRButtonId.k_EButton_Axis0, true);
			PlayerLoop.Step(60);
			RightVive.SetPress(EVRButtonId.k_EButton_Axis0, false);
			PlayerLoop.Step(60);

			Assert.InRange(World.activeUser.footPosition.z, 1, 10);
			Assert.Equal(0, World.activeUser.footPosition.y, 3);
			Assert.Equal(new[] { Color.black, Color.clear }, fades);
		}

		[Fact]
		public void AControllerThatIsNotConnectedGivesNoInput()
		{
			World.Start(XRUser.Vive);
			PlayerLoop.Step(2);

			// The press comes after the controller is marked as disconnected, so nothing may reach
			// the input's pressed set.
			RightVive.connected = false;
			RightVive.SetPress(EVRButtonId.k_EButton_Axis1, true);
			PlayerLoop.Step(2);

			Assert.Empty(World.activeUser.input.right.buttonPressed);
		}

		[Fact]
		public void TheViveTriggerIsTheActionButton()
		{
			World.Start(XRUser.Vive);
			PlayerLoop.Step(2);

			RightVive.SetPress(EVRButtonId.k_EButton_Axis1, true);
			PlayerLoop.Step();

			Assert.Contains(ButtonID.action, World.activeUser.input.right.buttonDown);
			Assert.DoesNotContain(ButtonID.action, World.activeUser.input.left.buttonDown);
		}

		[Fact]
		public void TheReplayTurnsTheViveTrackingOff()
		{
			var scene = World.Start(XRUser.Vive);
			PlayerLoop.Step(2);

			// Setting the replay state alone must disable every tracked object under the Vive rig,
			// inactive ones included.
			ReplayManager.instance.state = ReplayManager.State.Replaying;

			Assert.All(scene.vive.GetComponentsInChildren<SteamVR_TrackedObject>(true), tracked => Assert.False(tracked.enabled));
		}

		[Fact]
		public void TheRiftThumbstickTeleportsAhead()
		{
			World.Start(XRUser.Rift);
			PlayerLoop.Step(2);

			OVRInput.SetButton(OVRInput.Button.SecondaryThumbstick, true);
			PlayerLoop.Step(60);
			OVRInput.SetButton(OVRInput.Button.SecondaryThumbstick, false);
			PlayerLoop.Step(60);

			Assert.InRange(World.activeUser.footPosition.z, 1, 10);
		}

		[Fact]
		public void TheRiftButtonsMapToTheirHands()
		{
			World.Start(XRUser.Rift);
			PlayerLoop.Step(2);

			// The primary index trigger belongs to the left hand and must be its only down button;
			// button One must appear as the right hand's A.
			OVRInput.SetButton(OVRInput.Button.PrimaryIndexTrigger, true);
			OVRInput.SetButton(OVRInput.Button.One, true);
			PlayerLoop.Step();

			Assert.Equal(ButtonID.action, Assert.Single(World.activeUser.input.left.buttonDown));
			Assert.Contains(ButtonID.A, World.activeUser.input.right.buttonDown);
			Assert.DoesNotContain(ButtonID.action, World.activeUser.input.right.buttonDown);
		}

		[Fact]
		public void TheRiftGroundOriginIsSavedAndLoadedBack()
		{
			World.Start(XRUser.Rift);
			PlayerLoop.Step(2);
			var user = (RiftUser)World.activeUser;

			user.trackingSettings.groundOrigin = GroundOrigin.TrackedTarget;
			user.Save();
			user.trackingSettings.groundOrigin = GroundOrigin.SystemCenter;
			user.Load();

			Assert.Equal(GroundOrigin.TrackedTarget, user.trackingSettings.groundOrigin);
		}

		[Fact]
		public void TheRiftHeightIsSavedAndLoadedBack()
		{
			World.Start(XRUser.Rift);
			PlayerLoop.Step(2);
			var user = (RiftUser)World.activeUser;

			user.playerSettings.height = 1.65f;
			user.Save();
			user.playerSettings.height = 1.8f;
			user.Load();

			// The height is set through playerSettings but read back through the user's height
			// property after Load.
			Assert.Equal(1.65f, user.height, 3);
		}
	}
}
