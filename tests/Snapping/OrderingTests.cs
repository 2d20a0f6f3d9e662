/*
 * Tests build an ordering Cube from a box collider, store 0.2 m cubes that carry
 * TargetOrderedObject by grabbing each with the mouse and clicking on the box, and check the box's
 * cells and where each cube ends up. With face priorities set, the face chosen for the next cube
 * follows the priorities; a full box leaves the cube in the hand.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Ordering;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J9: held objects stored in a 3-D ordering box (Cube): the first at its spawn point, each
	/// next one against a face of a stored one, the lowest free place first.
	/// </summary>
	public class OrderingTests
	{
		static Cube Box(Vector3 position, Vector3 size)
		{
			// The collider first: the box takes its size from it when it wakes.
			GameObject go = World.Box("OrderBox", position, size);
			return go.AddComponent<Cube>();
		}

		/// <summary>
		/// Takes a new ordered cube of side 0.2 and clicks with it on the box.
		/// </summary>
		static GameObject Store(Cube box, string name)
		{
			// TargetOrderedObject is added before the two frames, so the cube is an ordered object
			// when it is grabbed.
			GameObject item = Rig.Movable(name, new Vector3(-0.5f, 1.6f, 1.5f));
			item.AddComponent<TargetOrderedObject>();
			PlayerLoop.Step(2);
			Rig.Grab(item);
			Rig.Aim(box.transform.position);
			PlayerLoop.Step(3);
			Rig.Click();
			PlayerLoop.Step();
			return item;
		}

		static void Near(Vector3 expected, Vector3 actual)
		{
			// Tolerance of 1 mm; the message shows both vectors when it fails.
			Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void J9_EachNextObjectIsStoredAgainstAStoredOneInTheLowestFreePlace()
		{
			Rig.Start();
			// The box spans y 1.0 to 1.5. The first cube lands at y 1.35 and the second 0.2 below
			// it, at 1.15, with its bottom at 1.05, still inside: this is the lowest free place.
			Cube box = Box(new Vector3(0, 1.25f, 2), new Vector3(1, 0.5f, 1));
			PlayerLoop.Step(2);

			GameObject first = Store(box, "First");
			Assert.Single(box.cells);
			GameObject second = Store(box, "Second");

			Assert.Equal(2, box.cells.Count);
			Near(new Vector3(0.1f, 1.35f, 2.1f), first.transform.position);
			Near(new Vector3(0.1f, 1.15f, 2.1f), second.transform.position);
			Assert.Same(box, first.GetComponent<TargetOrderedObject>().shape);
			// The stored cube hangs two levels below the box. No DeviceSnapping is left, so the
			// hand is empty, and the first cube keeps its collider enabled.
			Assert.Same(box.transform, second.transform.parent.parent);
			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.True(first.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void TheFaceOfHighestPriorityTakesTheNextObject()
		{
			Rig.Start();
			// A 1 m box spanning y 1.0 to 2.0 leaves room both below and above the first cube at y
			// 1.6. Up has the smallest number, so the second cube goes on top, at 1.8.
			Cube box = Box(new Vector3(0, 1.5f, 2), new Vector3(1, 1, 1));
			box.usePriorities = true;
			box.upPriority = 0;
			box.rightPriority = 1;
			box.leftPriority = 2;
			box.downPriority = 3;
			box.frontPriority = 4;
			box.backPriority = 5;
			box.SetupPriorities();
			PlayerLoop.Step(2);

			GameObject first = Store(box, "First");
			GameObject second = Store(box, "Second");

			Near(new Vector3(0.1f, 1.6f, 2.1f), first.transform.position);
			Near(new Vector3(0.1f, 1.8f, 2.1f), second.transform.position);
		}

		[Fact]
		public void ANegativePriorityComesFirst()
		{
			Rig.Start();
			Cube box = Box(new Vector3(0, 1.5f, 2), new Vector3(1, 1, 1));
			box.usePriorities = true;
			// With up at −5, still the smallest value, the second cube again goes on top.
			box.upPriority = -5;
			box.rightPriority = 1;
			box.leftPriority = 2;
			box.downPriority = 3;
			box.frontPriority = 4;
			box.backPriority = 5;
			box.SetupPriorities();
			PlayerLoop.Step(2);

			Store(box, "First");
			GameObject second = Store(box, "Second");

			Assert.Equal(2, box.cells.Count);
			Near(new Vector3(0.1f, 1.8f, 2.1f), second.transform.position);
		}

		[Fact]
		public void AFullBoxRefusesTheObjectWhichStaysInHand()
		{
			Rig.Start();
			// A 0.25 m box holds a single 0.2 m cube. The second is refused: the box keeps one
			// cell, and the cube stays carried by a DeviceSnapping.
			Cube box = Box(new Vector3(0, 1.25f, 2), Vector3.one * 0.25f);
			box.worldSpawnPoint = box.transform.position - Vector3.one * 0.125f;
			PlayerLoop.Step(2);
			Store(box, "First");

			GameObject second = Store(box, "Second");

			Assert.Single(box.cells);
			Assert.True(second != null);
			Assert.True(Rig.Exists<DeviceSnapping>());
		}
	}
}
