/*
 * Runs the classic user's pick-up, carry, place and release cycle on Rig's 0.2 cube and 2 x 1 x 2
 * table. Rig.Grab aims and clicks, which swaps the right hand's device for a DeviceSnapping and
 * parents the cube under a _snappingOffset object. Each test then reads the visual target's
 * colour, the cube's transform, its events, the bus messages and the logs. Carried() gives the
 * shared start state: the cube held and aimed at the table top for five frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Jobs J1-J4: the classic user's hand picks up a movable object, carries it with the snap
	/// preview, places it on a surface, releases it by holding A.
	/// </summary>
	public class MovingObjectTests
	{
		/// <summary>
		/// The centre of the table's top, since Rig.Table puts the table centre at y 0.5 with
		/// height 1.
		/// </summary>
		static readonly Vector3 TableTop = new Vector3(0, 1, 2);

		[Fact]
		public void J1_TheHandleButtonGrabsTheObjectIntoASnappingDevice()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			var messages = Rig.Messages();

			DeviceSnapping device = Rig.Grab(box);

			Assert.NotNull(device);
			Assert.Equal("deviceSnapping", device.name);
			Assert.Same(device, Rig.user.rightDevice);
			// Grabbing sends tablet_lock, disables the cube's collider, parents the cube under
			// _snappingOffset and logs one taken object.
			Assert.Contains("tablet_lock", messages);
			Assert.False(box.GetComponent<Collider>().enabled);
			Assert.Equal("_snappingOffset", box.transform.parent.name);
			Assert.Single(Rig.options.logs.takenObjects);
		}

		[Fact]
		public void J2_AimedAtASurfaceTheObjectTurnsOntoItsFaceAndRestsOnItWithAGreenMark()
		{
			Rig.Start();
			Rig.Table();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			// A 30 degree tilt, so the test can show that snapping turns the cube upright again.
			box.transform.rotation = Quaternion.Euler(30, 0, 0);
			PlayerLoop.Step(2);
			Rig.Grab(box);

			Rig.Aim(TableTop);
			PlayerLoop.Step(5);

			Assert.True(Vector3.Angle(Vector3.up, box.transform.up) < 0.01f);
			// y 1.1 is the table top at 1 plus the cube's half side of 0.1, checked to 3 decimals.
			Assert.Equal(1.1f, box.transform.position.y, 3);
			Assert.Equal(TableTop.z, box.transform.position.z, 1);
			VisualTarget mark = SnappingOptions.GetVisualTarget(Side.Right);
			Assert.True(mark.isActive());
			Assert.Equal(Color.green, mark.GetColor());
		}

		[Fact]
		public void J3_AClickPlacesTheObjectOnTheSurface()
		{
			Rig.Start();
			SnappingSurface table = Rig.Table();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			var mo = box.GetComponent<MovingObject>();
			int snaps = 0;
			SnappingSurface snappedOn = null;
			mo.OnSnapEvent += (tr, surface) => { snaps++; snappedOn = surface; };
			PlayerLoop.Step(2);
			Rig.Grab(box);
			Rig.Aim(TableTop);
			PlayerLoop.Step(5);
			// Messages() is called here, so only messages from the click onward are gathered.
			var messages = Rig.Messages();

			Rig.Click();
			PlayerLoop.Step();

			Assert.Same(table.transform, box.transform.parent);
			Assert.Equal(1.1f, box.transform.position.y, 3);
			Assert.Equal(1, snaps);
			Assert.Same(table, snappedOn);
			Assert.Contains("snapping_place_object", messages);
			Assert.Single(Rig.options.logs.placedObjects);
			Assert.Contains("tablet_unlock", messages);
			// After placing, the DeviceSnapping is gone and the right hand holds a DeviceDefault
			// again.
			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.IsType<DeviceDefault>(Rig.user.rightDevice);
			Assert.True(box.GetComponent<Collider>().enabled);
			Assert.False(SnappingOptions.GetVisualTarget(Side.Right).isActive());
		}

		[Fact]
		public void J4_HoldingAReleasesTheObjectWhereItIs()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			var mo = box.GetComponent<MovingObject>();
			int releases = 0, snaps = 0;
			mo.OnReleaseEvent += (tr, surface) => releases++;
			mo.OnSnapEvent += (tr, surface) => snaps++;
			PlayerLoop.Step(2);
			Rig.Grab(box);
			PlayerLoop.Step(2);
			var messages = Rig.Messages();
			// The position in hand, compared after release to within 1e-4.
			Vector3 held = box.transform.position;

			// R held for 60 frames releases the cube where it is, with no snap event and no
			// parent.
			InputState.SetKey(KeyCode.R, true);
			PlayerLoop.Step(60);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(2);

			Assert.Equal(1, releases);
			Assert.Equal(0, snaps);
			Assert.Contains("snapping_release_object", messages);
			Assert.Single(Rig.options.logs.releasedObjects);
			Assert.Null(box.transform.parent);
			Assert.True(box.GetComponent<Collider>().enabled);
			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.True(Vector3.Distance(held, box.transform.position) < 1e-4f);
		}

		/// <summary>
		/// The held object, grabbed and aimed at the table top.
		/// </summary>
		static GameObject Carried()
		{
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);
			Rig.Aim(TableTop);
			PlayerLoop.Step(5);
			return box;
		}

		[Fact]
		public void ASurfaceWithoutTheObjectsPermissionShowsARedMarkAndRefusesTheObject()
		{
			Rig.Start();
			// The table accepts only permission 5, which the cube's P bound does not have.
			Rig.Table(5);
			GameObject box = Carried();

			Assert.Equal(Color.red, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Rig.Click();
			PlayerLoop.Step();

			Assert.True(Rig.Exists<DeviceSnapping>());
			// Refused: the cube is still held under _snappingOffset and no placement is logged.
			Assert.Equal("_snappingOffset", box.transform.parent.name);
			Assert.Empty(Rig.options.logs.placedObjects);
		}

		[Fact]
		public void ASurfaceWithAUniqueDirectionRefusesItsOtherFaces()
		{
			Rig.Start();
			SnappingSurface table = Rig.Table();
			table.useUniqueDirection = true;
			table.uniqueDirection = Vector3.up;
			// A metre further, so that its front is in sight.
			table.transform.position += Vector3.forward;
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);

			Rig.Aim(new Vector3(0, 0.8f, 2));
			PlayerLoop.Step(3);
			// The front face is not the surface's unique up direction, so the mark is red.
			Assert.Equal(Color.red, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Rig.Aim(TableTop + Vector3.forward);
			PlayerLoop.Step(3);

			Assert.Equal(Color.green, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Assert.Equal(1.1f, box.transform.position.y, 3);
		}

		[Fact]
		public void AimedAtNothingTheObjectFloatsAtHandDistanceAndIsPlacedOnlyIfAllowedOffColliders()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);
			// A point above and beyond the table, so the ray hits nothing.
			Rig.Aim(new Vector3(0, 3, 4));
			PlayerLoop.Step(3);

			Ray ray = Rig.user.GetRay(Side.Right);
			// With nothing hit, the cube floats handDistance from the ray origin, checked to 2
			// decimals.
			Assert.Equal(box.GetComponent<MovingObject>().movingObjectData.handDistance, Vector3.Distance(ray.origin, box.transform.position), 2);
			Assert.False(SnappingOptions.GetVisualTarget(Side.Right).isActive());
			Rig.Click();
			// The first click in the air places nothing; clearing placeOnlyOnCollider lets the
			// second click place the cube with no parent.
			Assert.True(Rig.Exists<DeviceSnapping>());

			box.GetComponent<SnappingSettings>().placeOnlyOnCollider = false;
			Rig.Click();
			PlayerLoop.Step();

			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.Null(box.transform.parent);
			Assert.Single(Rig.options.logs.placedObjects);
		}

		[Fact]
		public void LettingGoOfABeforeTheReleaseTimeKeepsTheObjectInHand()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			int releases = 0;
			box.GetComponent<MovingObject>().OnReleaseEvent += (tr, surface) => releases++;
			PlayerLoop.Step(2);
			Rig.Grab(box);
			PlayerLoop.Step(2);

			InputState.SetKey(KeyCode.R, true);
			// A hold of 20 frames and then one of 40 add up to the 60 of a release, but letting go
			// in between restarts the count, so neither hold releases.
			PlayerLoop.Step(20);
			Assert.True(ClickDelayInstances.instance.GetClickDelay(Rig.user, Side.Right).gameObject.activeSelf);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(2);
			InputState.SetKey(KeyCode.R, true);
			PlayerLoop.Step(40);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(2);

			Assert.Equal(0, releases);
			Assert.True(Rig.Exists<DeviceSnapping>());
			// After the last let-go, the hold indicator is hidden.
			Assert.False(ClickDelayInstances.instance.GetClickDelay(Rig.user, Side.Right).gameObject.activeSelf);
		}

		[Fact]
		public void AnObjectTakenOffASurfaceIsDetachedAndCanBePlacedAgain()
		{
			Rig.Start();
			SnappingSurface table = Rig.Table();
			GameObject box = Carried();
			Rig.Click();
			PlayerLoop.Step();

			Rig.Grab(box);
			// Grabbing the placed cube takes it off the table's transform.
			Assert.NotSame(table.transform, box.transform.parent);
			// A second spot on the same top, at x 0.5 and z 2.5.
			Rig.Aim(new Vector3(0.5f, 1, 2.5f));
			PlayerLoop.Step(5);
			Rig.Click();
			PlayerLoop.Step();

			Assert.Same(table.transform, box.transform.parent);
			Assert.Equal(0.5f, box.transform.position.x, 1);
			// Two placements and two grabs are logged.
			Assert.Equal(2, Rig.options.logs.placedObjects.Count());
			Assert.Equal(2, Rig.options.logs.takenObjects.Count());
		}

		[Fact]
		public void ASurfaceThatIsDisabledWhenUsedTakesOneObject()
		{
			Rig.Start();
			SnappingSurface table = Rig.Table();
			table.disableWhenUsed = true;
			Carried();
			Rig.Click();
			PlayerLoop.Step();

			// With disableWhenUsed set, a single placement leaves the table inactive.
			Assert.False(table.active);
		}
}
}
