/*
 * Tests drive doors through a simulated CAVE user: each test starts a fresh world with World.New,
 * creates the Rig (which steps two frames), builds its movers with Door, and only then steps the
 * player loop. It then presses, touches, holds or drags with the rig's hands and asserts on the
 * mover's state, transform, lock and events, and on the messages collected from the bus. World.New
 * must come before Rig.Create, since Create reads the active user of the world just started.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D4: doors and movers opened and closed by the user's hand, locked by a latch or a key.
	/// </summary>
	public class DoorTests
	{
		/// <summary>
		/// Adds T to a 10 cm box at position and makes it start closed. A RotatingDoor opens to 90°
		/// about y, and a SlidingDoor slides from position to 1 m further along +x. Any other
		/// MoverBase gets only the start mode.
		/// </summary>
		private static T Door<T>(string name, Vector3 position) where T : MoverBase
		{
			var door = World.Box(name, position).AddComponent<T>();
			door.onStart = MoverBase.Init.ImmediateClose;
			// Each `as` cast yields null for the other door kind, so at most one of the two
			// branches runs.
			var rotating = door as RotatingDoor;
			if (rotating != null)
			{
				rotating.openedRotation = new Vector3(0, 90, 0);
			}
			var sliding = door as SlidingDoor;
			if (sliding != null)
			{
				// The box has no parent, so its local position equals position, and the sliding
				// door's ends are placed around where it stands.
				sliding.closedPosition = position;
				sliding.openedPosition = position + new Vector3(1, 0, 0);
			}
			return door;
		}

		[Fact]
		public void ARotatingDoorOpensAndClosesWhenPressed()
		{
			World.New();
			Rig rig = Rig.Create();
			var door = Door<RotatingDoor>("Door", new Vector3(0, 1.2f, 1));
			door.portal = door.gameObject.AddComponent<OcclusionPortal>();
			int opened = 0;
			door.OnOpened.AddListener(() => opened++);
			// One frame lets the door take its start state before the asserts; the messages from
			// that start are then cleared so that the sequence checked at the end holds only those
			// from the two presses.
			PlayerLoop.Step();
			Assert.Equal(MoverBase.State.Closed, door.state);
			World.messages.Clear();

			// Press points the right hand at the door's centre, then pushes Item1 down and up,
			// which takes four frames in all. The door must already be Opening and its portal open
			// at the end of the press.
			rig.Press(door, ButtonID.Item1);
			Assert.Equal(MoverBase.State.Opening, door.state);
			Assert.True(door.portal.open);
			PlayerLoop.Step(55);
			Assert.Equal(MoverBase.State.Opened, door.state);
			// The last argument is a precision in decimal places, so the angle must round to
			// 90.00.
			Assert.Equal(90f, door.transform.localEulerAngles.y, 2);
			Assert.Equal(1, opened);

			rig.Press(door, ButtonID.Item1);
			PlayerLoop.Step(55);
			Assert.Equal(MoverBase.State.Closed, door.state);
			Assert.Equal(0f, door.transform.localEulerAngles.y, 2);
			Assert.False(door.portal.open);
			// FindAll keeps only messages starting with "clos" or "open", so other bus traffic is
			// ignored; the four must appear in exactly this order.
			Assert.Equal(new[] { "opening", "opened", "closing", "closed" }, World.messages.FindAll(m => m.StartsWith("clos") || m.StartsWith("open")));
		}

		[Fact]
		public void ADoorRaisesItsEventsInASceneWithoutTheMessageBus()
		{
			// World.New is not called here: the scene holds only what the initializers in
			// MoverBase's assembly create, plus the door. The test asserts that the door still
			// opens and raises OnOpened once while the bus never gets instantiated.
			Application.Quit();
			PlayerLoop.Reset();
			PlayerLoop.RunInitializers(typeof(MoverBase).Assembly);
			var door = Door<RotatingDoor>("Door", new Vector3(0, 1.2f, 1));
			// This overrides the helper's ImmediateClose, so the first frame opens the door
			// outright.
			door.onStart = MoverBase.Init.ImmediateOpen;
			int opened = 0;
			door.OnOpened.AddListener(() => opened++);

			PlayerLoop.Step();

			Assert.False(NotifyManager.isInstantiated);
			Assert.Equal(MoverBase.State.Opened, door.state);
			Assert.Equal(1, opened);
		}

		[Fact]
		public void ADoorLockedByItsLatchCannotBeOpenedUntilUnlatched()
		{
			World.New();
			Rig rig = Rig.Create();
			var door = Door<RotatingDoor>("Door", new Vector3(0, 1.2f, 1));
			// The latch sits 0.5 m to the door's right and acts on the door's GameObject.
			var latch = World.Box("Latch", new Vector3(0.5f, 1.2f, 1)).AddComponent<Latch>();
			latch.target = door.gameObject;
			PlayerLoop.Step();

			// The left hand's A press on the latch. After 30 frames the door is locked and
			// inactive, and the latch has turned to 90° about z.
			rig.Press(latch, ButtonID.A, Side.Left);
			PlayerLoop.Step(30);
			Assert.True(door.locked);
			Assert.False(door.active);
			Assert.Equal(90f, latch.transform.localEulerAngles.z, 2);

			// A press on the locked door leaves it Closed even after 55 frames.
			rig.Press(door, ButtonID.Item1);
			PlayerLoop.Step(55);
			Assert.Equal(MoverBase.State.Closed, door.state);

			// The door is still locked right after the four-frame press; it unlocks only once the
			// following 30 frames have run, and then answers a press at once.
			rig.Press(latch, ButtonID.A, Side.Left);
			Assert.True(door.locked);
			PlayerLoop.Step(30);
			Assert.False(door.locked);
			rig.Press(door, ButtonID.Item1);
			Assert.Equal(MoverBase.State.Opening, door.state);
		}

		[Fact]
		public void ASlidingDoorOpensFromAfarAndFollowsTheHandThatHoldsItUntilItSnaps()
		{
			World.New();
			Rig rig = Rig.Create();
			var door = Door<SlidingDoor>("Door", new Vector3(0, 1.2f, 1));
			// These two settings shape the drag below: the door snaps within 0.3 m, at speed 50.
			door.snapDistance = 0.3f;
			door.speed = 50;
			PlayerLoop.Step();

			rig.Press(door, ButtonID.Item1);
			PlayerLoop.Step(55);
			Assert.Equal(MoverBase.State.Opened, door.state);
			Assert.Equal(door.openedPosition, door.transform.localPosition);

			// Touch puts the right hand just before the door's near face, so holding Item1 grabs
			// it: the device locks its target and the door goes to Moving.
			rig.Touch(Side.Right, door.GetComponent<Collider>());
			rig.Down(Side.Right, ButtonID.Item1);
			Assert.True(rig.right.targetLocked);
			Assert.Equal(MoverBase.State.Moving, door.state);
			// The hand starts at the opened door's x = 1 and moves 25 × 3 cm back, ending at x =
			// 0.25. The door must follow below x = 0.3, within snapDistance of the closed x = 0,
			// so releasing it lands it exactly on closedPosition.
			for (int i = 0; i < 25; i++)
			{
				rig.Hand(Side.Right).position += new Vector3(-0.03f, 0, 0);
				PlayerLoop.Step();
			}
			Assert.True(door.transform.localPosition.x < 0.3f);
			rig.Up(Side.Right, ButtonID.Item1);
			PlayerLoop.Step(55);

			Assert.False(rig.right.targetLocked);
			Assert.Equal(MoverBase.State.Closed, door.state);
			Assert.Equal(door.closedPosition, door.transform.localPosition);
		}

		[Fact]
		public void ARotatingDoorLetGoJustPastItsClosedAngleSnapsShut()
		{
			World.New();
			Rig rig = Rig.Create();
			var door = Door<RotatingDoor>("Door", new Vector3(0, 1.2f, 1));
			door.snapAngle = 10;
			door.speed = 50;
			PlayerLoop.Step();

			rig.Touch(Side.Right, door.GetComponent<Collider>());
			rig.Down(Side.Right, ButtonID.Item1);
			Assert.Equal(MoverBase.State.Moving, door.state);
			// The hand is placed 0.3 m from the pivot along +x, turned −3° about y. After 20
			// frames the door reads 357° (−3°), inside the 10° snapAngle, so letting go snaps it
			// to 0°.
			rig.Hand(Side.Right).position = door.transform.position + Quaternion.Euler(0, -3, 0) * Vector3.right * 0.3f;
			PlayerLoop.Step(20);
			Assert.Equal(357f, door.transform.localEulerAngles.y, 0);
			rig.Up(Side.Right, ButtonID.Item1);
			PlayerLoop.Step(55);

			Assert.Equal(MoverBase.State.Closed, door.state);
			Assert.Equal(0f, door.transform.localEulerAngles.y, 2);
		}

		[Fact]
		public void OpeningADoorFirstOpensTheMoversItIsConstrainedBy()
		{
			World.New();
			Rig rig = Rig.Create();
			var gate = Door<SlidingDoor>("Gate", new Vector3(2, 1.2f, 1));
			var door = Door<RotatingDoor>("Door", new Vector3(0, 1.2f, 1));
			// The door's opening is constrained by the gate being Opened, combined with Append.
			door.openConstraints.Add(new MoverBase.Constraint { mover = gate, state = MoverBase.Constraint.State.Opened, combo = MoverBase.Constraint.Combo.Append });
			PlayerLoop.Step();

			// After the press and 55 frames the gate is Opened while the door is still Opening; 50
			// more frames bring the door to Opened.
			rig.Press(door, ButtonID.Item1);
			PlayerLoop.Step(55);
			Assert.Equal(MoverBase.State.Opening, door.state);
			Assert.Equal(MoverBase.State.Opened, gate.state);
			PlayerLoop.Step(50);
			Assert.Equal(MoverBase.State.Opened, door.state);
		}

		[Fact]
		public void AKeyOfTheKeyHoleLocksAndUnlocksItsDoorAndComesBackToTheHand()
		{
			World.New();
			Rig rig = Rig.Create();
			// The keyhole at x = 0 acts on the door at x = 1. Only keys listed in associatedKeys
			// work, and the right hand holds this key after 15 frames.
			var door = Door<RotatingDoor>("Door", new Vector3(1, 1.2f, 1));
			var hole = World.Box("KeyHole", new Vector3(0, 1.2f, 1)).AddComponent<KeyHole>();
			hole.target = door.transform;
			var key = new GameObject("Key").AddComponent<DeviceKey>();
			hole.associatedKeys.Add(key);
			rig.user.Grab(Side.Right, key.gameObject);
			PlayerLoop.Step(15);
			rig.Touch(Side.Right, hole.GetComponent<Collider>());

			// While the key turns, the user is locked. After 100 frames the door is locked, the
			// user is free again, and the key is back at its hand's local origin, still the right
			// device.
			rig.Press(Side.Right, ButtonID.MainButton);
			Assert.True(rig.user.locked);
			PlayerLoop.Step(100);
			Assert.True(door.locked);
			Assert.False(rig.user.locked);
			Assert.True(key.transform.localPosition.magnitude < 1e-3f);
			Assert.Same(key, rig.user.rightDevice);

			// A second turn of the same key unlocks the door.
			rig.Press(Side.Right, ButtonID.MainButton);
			PlayerLoop.Step(100);
			Assert.False(door.locked);

			// A key missing from associatedKeys does not lock the user and leaves the door
			// unlocked.
			var other = new GameObject("Other key").AddComponent<DeviceKey>();
			rig.user.Grab(Side.Right, other.gameObject);
			PlayerLoop.Step(15);
			rig.Press(Side.Right, ButtonID.MainButton);
			Assert.False(rig.user.locked);
			PlayerLoop.Step(100);
			Assert.False(door.locked);
		}
	}
}
