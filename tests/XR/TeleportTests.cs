using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job J: the teleport arc (Teleporter) of the classic user's hand, held with T and fired on
	/// release, and what it lands on.
	/// </summary>
	public class TeleportTests
	{
		static Teleporter Arc()
		{
			return ((MonoBehaviour)World.activeUser).GetComponentInChildren<Teleporter>();
		}

		/// <summary>
		/// Holds T for frames with the mouse a little under the screen's centre, and returns the arc.
		/// </summary>
		static Teleporter Aim(int frames)
		{
			InputState.mousePosition = new Vector3(960, 400, 0);
			PlayerLoop.Step(2);
			InputState.SetKey(KeyCode.T, true);
			PlayerLoop.Step(frames);
			return Arc();
		}

		[Fact]
		public void TheArcLandsOnTheFloorAndTheUserGoesThereOnRelease()
		{
			World.Start(XRUser.Classic);
			var messages = new List<string>();
			var arc = Aim(60);
			NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (message.StartsWith("user_teleport_")) messages.Add(message); };

			Assert.True(arc.active);
			Assert.True(arc.hit);
			Assert.True(arc.allowed);
			Assert.Equal(0, arc.targetPosition.y, 3);
			Assert.True(arc.targetPosition.z > 1);
			var target = arc.targetPosition;
			InputState.SetKey(KeyCode.T, false);
			PlayerLoop.Step(60);

			Assert.Equal(target.x, World.activeUser.footPosition.x, 3);
			Assert.Equal(target.z, World.activeUser.footPosition.z, 3);
			Assert.Equal(new[] { "user_teleport_call", "user_teleport_init", "user_teleport_pre", "user_teleport_peri", "user_teleport_post" }, messages);
		}

		[Fact]
		public void AWallInTheWayStopsTheArcAndTheUserStays()
		{
			World.Start(XRUser.Classic);
			World.Box("Wall", new Vector3(0, 2, 1), new Vector3(10, 4, 0.2f), typeof(Wall));
			var arc = Aim(60);

			Assert.True(arc.active);
			Assert.False(arc.allowed);
			InputState.SetKey(KeyCode.T, false);
			PlayerLoop.Step(60);

			Assert.Equal(Vector3.zero, World.activeUser.footPosition);
		}

		[Fact]
		public void ARampSteeperThanItsLimitIsRefused()
		{
			World.Start(XRUser.Classic);
			// A plate turned 60 degrees, rising away from the user where the arc comes down.
			GameObject ramp = World.Box("Ramp", new Vector3(0, 0.4f, 4), new Vector3(4, 0.05f, 1), typeof(FloorCustomSlope));
			ramp.transform.rotation = Quaternion.Euler(-60, 0, 0);
			var arc = Aim(60);

			Assert.True(arc.hit);
			Assert.False(arc.allowed);
			Assert.Equal(60, Vector3.Angle(arc.targetNormal, Vector3.up), 1);
			InputState.SetKey(KeyCode.T, false);
			PlayerLoop.Step(60);

			Assert.Equal(Vector3.zero, World.activeUser.footPosition);
		}

		[Fact]
		public void ATeleportAskedDuringAnotherIsRefused()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			var user = World.activeUser;

			Assert.True(user.TeleportTo(new Vector3(3, 0, 3), 0.5f));
			Assert.False(user.TeleportTo(new Vector3(-3, 0, -3), 0.5f));
			PlayerLoop.Step(40);

			Assert.Equal(new Vector3(3, 0, 3), user.footPosition);
			Assert.True(user.TeleportTo(new Vector3(-3, 0, -3)));
			Assert.Equal(new Vector3(-3, 0, -3), user.footPosition);
		}
	}
}
