using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job C: the desktop (classic) user walks with the axes, looks with a right-drag, and keeps
	/// its settings.
	/// </summary>
	public class ClassicUserTests
	{
		[Fact]
		public void TheVerticalAxisWalksForwardAtTheTranslateSpeed()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			InputState.SetAxis("[XR]Vertical", 1);
			// Fifty frames of full forward axis must end 2 m ahead on z; the host test counts the
			// same 50 frames as one second at the default speed.
			PlayerLoop.Step(50);
			InputState.SetAxis("[XR]Vertical", 0);
			PlayerLoop.Step(2);

			Assert.Equal(0, World.activeUser.footPosition.x, 3);
			Assert.Equal(0, World.activeUser.footPosition.y, 3);
			Assert.Equal(2, World.activeUser.footPosition.z, 1);
		}

		[Fact]
		public void AWallStopsTheWalk()
		{
			World.Start(XRUser.Classic);
			World.Box("Wall", new Vector3(0, 2, 1.5f), new Vector3(10, 4, 0.2f), typeof(Wall));
			PlayerLoop.Step(2);

			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(100);

			float z = World.activeUser.footPosition.z;
			// The wall's near face is at z 1.4 (centre 1.5, half depth 0.1), so the feet must stop
			// at least one user radius short of it, give or take 0.02, and no nearer than z 1.0.
			Assert.InRange(z, 1.0f, 1.4f - World.activeUser.radius + 0.02f);
		}

		[Fact]
		public void TheUserWalkingUpARampRisesOnIt()
		{
			World.Start(XRUser.Classic);
			// A ramp turned 20 degrees, its top rising out of the floor at z 0.5.
			Quaternion turn = Quaternion.Euler(-20, 0, 0);
			// Turning (0, 0, 1.5) by -20 degrees about x lifts its far end. The box centre is then
			// moved 0.1 down along the ramp's own up axis, so the top face, not the middle, passes
			// through this point.
			Vector3 top = new Vector3(0, 0, 0.5f) + turn * new Vector3(0, 0, 1.5f);
			GameObject ramp = World.Box("Ramp", top - turn * new Vector3(0, 0.1f, 0), new Vector3(2, 0.2f, 4), typeof(FloorCustomSlope));
			ramp.transform.rotation = turn;
			PlayerLoop.Step(2);

			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(50);
			InputState.SetAxis("[XR]Vertical", 0);
			PlayerLoop.Step(2);

			Vector3 foot = World.activeUser.footPosition;
			Assert.InRange(foot.y, 0.4f, 1);
			// In the ramp's own space the foot must sit 0.1 up, which is the top face of the 0.2
			// thick box.
			Assert.Equal(0.1f, ramp.transform.InverseTransformPoint(foot).y, 2);
		}

		[Fact]
		public void ARightDragTurnsTheUser()
		{
			World.Start(XRUser.Classic);
			InputState.mousePosition = new Vector3(960, 540, 0);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(1, true);
			// Twenty frames of 10 px each drag the mouse 200 px to the right; the yaw must then
			// land between 1 and 179 degrees, a turn to the right.
			for (int i = 1; i <= 20; i++)
			{
				InputState.mousePosition = new Vector3(960 + 10 * i, 540, 0);
				PlayerLoop.Step();
			}
			InputState.SetMouseButton(1, false);
			PlayerLoop.Step(30);

			float yaw = ((MonoBehaviour)World.activeUser).transform.eulerAngles.y;
			Assert.InRange(yaw, 1, 179);
		}

		[Fact]
		public void WithAltTheHorizontalAxisTurnsTheUserLeftToo()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			World.Tap(KeyCode.LeftAlt);
			InputState.SetAxis("[XR]Horizontal", -1);
			PlayerLoop.Step(50);
			InputState.SetAxis("[XR]Horizontal", 0);

			float yaw = ((MonoBehaviour)World.activeUser).transform.eulerAngles.y;
			// A turn to the left wraps the yaw into the range 181 to 359 degrees.
			Assert.InRange(yaw, 181, 359);
		}

		[Fact]
		public void TheCollaborativeViewTurnsTheCameraOffAndLocksTheUser()
		{
			var scene = World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			var user = (ClassicUser)World.activeUser;

			user.collaborativeView = true;
			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(20);

			Assert.False(user.camera.enabled);
			Assert.True(user.locked);
			Assert.True(user.input.locked);
			Assert.False(scene.classic.GetComponent<ClassicNavigation>().enabled);
			// The forward axis stays at 1 for 20 frames, yet the locked user must not have moved
			// from z 0.
			Assert.Equal(0, user.footPosition.z);
		}

		[Fact]
		public void SavedSettingsAreLoadedBack()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			var user = (ClassicUser)World.activeUser;

			user.collaborativeView = true;
			user.input.left.active = true;
			user.Save();
			user.collaborativeView = false;
			user.input.left.active = false;
			// Both values are changed after Save, so the asserts pass only if Load brings back
			// what Save stored.
			user.Load();

			Assert.True(user.collaborativeView);
			Assert.True(user.input.left.active);
		}
	}
}
