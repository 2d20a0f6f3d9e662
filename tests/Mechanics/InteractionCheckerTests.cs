using UnityEngine;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D10: the GenericInteractionChecker a tool uses to pass its own ray hits on to doors.
	/// </summary>
	public class InteractionCheckerTests
	{
		[Fact]
		public void AHitOnADoorOfAListedTypeIsPassedOnOthersAreRefused()
		{
			World.New();
			Rig rig = Rig.Create();
			var door = World.Box("Door", new Vector3(2, 1.2f, 1)).AddComponent<RotatingDoor>();
			door.onStart = MoverBase.Init.ImmediateClose;
			door.openedRotation = new Vector3(0, 90, 0);
			UnityEngine.StandIn.PlayerLoop.Step();
			RaycastHit onDoor, onWall;
			Assert.True(Physics.Raycast(new Ray(new Vector3(2, 1.2f, 0), Vector3.forward), out onDoor, 10));
			World.Box("Wall", new Vector3(3, 1.2f, 1));
			Assert.True(Physics.Raycast(new Ray(new Vector3(3, 1.2f, 0), Vector3.forward), out onWall, 10));
			var checker = new GenericInteractionChecker(rig.right, typeof(RotatingDoor), typeof(SlidingDoor));

			Assert.False(new GenericInteractionChecker(rig.right, typeof(SlidingDoor), typeof(RotatorMover)).SingleRaycastUpdate(onDoor));
			// The press that UserInput has just read, which the device passes on in this frame.
			rig.Down(Side.Right, ButtonID.Item1, 1);
			Assert.True(checker.SingleRaycastUpdate(onDoor));
			rig.Up(Side.Right, ButtonID.Item1);
			Assert.Same(door, checker.target);
			Assert.Contains(door, rig.right.activeTargets);
			Assert.Equal(MoverBase.State.Opening, door.state);

			Assert.False(checker.SingleRaycastUpdate(onWall));
			Assert.Null(checker.target);
			Assert.DoesNotContain(door, rig.right.activeTargets);

			door.Lock();
			Assert.False(checker.SingleRaycastUpdate(onDoor));
		}
	}
}
