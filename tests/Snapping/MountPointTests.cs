/*
 * Puts one mount point on the Rig table and builds movable cubes whose bottom bound mounts at its
 * face centre. It then checks, through GetTargetOnMountPoint, currentAmountOfItems and active, how
 * objects link to the point. The cases are a pre-placed object, a snapped one, one refused by a
 * full point, and one taken off and released. Shelf() returns the MountPoint it adds, and
 * Surface() gets back to the table through the point's attachedTransform.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J5 and the mount points of a surface: objects pre-placed on them, snapped onto them,
	/// taken off them.
	/// </summary>
	public class MountPointTests
	{
		/// <summary>
		/// The table (top at y = 1) with one mount point at (0.5, 1, 2) of one item.
		/// </summary>
		static MountPoint Shelf(float radius = 0.2f)
		{
			SnappingSurface table = Rig.Table();
			table.useMountPoint = true;
			// maxAllowedItems 1 means a second object finds the point full.
			var point = new MountPoint
			{
				localPosition = new Vector3(0.5f, 0.5f, 0),
				radius = radius,
				maxAllowedItems = 1,
				autoDetectDefaultTargets = true,
			};
			table.mountPointPositions = new[] { point };
			return point;
		}

		/// <summary>
		/// A movable cube whose bottom face mounts by its centre.
		/// </summary>
		static GameObject Mountable(string name, Vector3 position, Transform parent = null)
		{
			GameObject box = Rig.Movable(name, position);
			SnappingBounds bottom = box.GetComponent<SnappingSettings>().bounds[0];
			bottom.useMountPoint = true;
			// (0, -0.5, 0) is the bottom face centre of the unit mesh; with the cube's 0.2 scale
			// it lies 0.1 below the cube's centre.
			bottom.mountPointPosition = new Vector3(0, -0.5f, 0);
			if (parent != null)
				box.transform.SetParent(parent, true);
			return box;
		}

		static SnappingSurface Surface(MountPoint point)
		{
			return point.attachedTransform.GetComponent<SnappingSurface>();
		}

		[Fact]
		public void J5_AnObjectPreplacedOnASurfaceIsLinkedToItsMountPoint()
		{
			Rig.Start();
			MountPoint point = Shelf();
			// A centre at y 1.1 puts the bottom face on the table top at y 1.
			GameObject box = Mountable("Box", new Vector3(0.5f, 1.1f, 2), GameObject.Find("Table").transform);

			PlayerLoop.Step(2);

			Assert.Same(point, Surface(point).GetTargetOnMountPoint(box.GetComponent<MovingObject>()));
			Assert.Equal(1, point.currentAmountOfItems);
			// Holding its one item, the point reports active false.
			Assert.False(point.active);
		}

		[Fact]
		public void APreplacedObjectIsLinkedByItsBoundsFaceEvenWhenTheSurfaceStartsFirst()
		{
			Rig.Start();
			// The surface is made (and starts) before the object: its bottom face is 5 cm from the
			// point, its centre 15 cm.
			MountPoint point = Shelf(0.12f);
			// With its centre at 1.15 and a half side of 0.1, the bottom face is at 1.05, 5 cm
			// from the point at y 1, and the centre is 15 cm away. A radius of 0.12 lies between
			// the two, so only the face is in range.
			GameObject box = Mountable("Box", new Vector3(0.5f, 1.15f, 2), GameObject.Find("Table").transform);

			PlayerLoop.Step(2);

			Assert.Same(point, Surface(point).GetTargetOnMountPoint(box.GetComponent<MovingObject>()));
		}

		[Fact]
		public void AnObjectAimedNearAFreeMountPointSnapsOntoItAndIsLinkedWhenPlaced()
		{
			Rig.Start();
			MountPoint point = Shelf();
			GameObject box = Mountable("Box", new Vector3(-0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);

			// Aimed 0.1 off in x and 0.05 in z, the cube snaps onto the point with its centre at
			// (0.5, 1.1, 2), and the mark turns cyan rather than the plain surface's green.
			Rig.Aim(new Vector3(0.6f, 1, 2.05f));
			PlayerLoop.Step(5);
			Assert.Equal(Color.cyan, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Assert.Equal(new Vector3(0.5f, 1.1f, 2), box.transform.position);
			Rig.Click();
			PlayerLoop.Step();

			Assert.Same(point, Surface(point).GetTargetOnMountPoint(box.GetComponent<MovingObject>()));
			Assert.False(point.active);
		}

		[Fact]
		public void AFullMountPointIsSkipped()
		{
			Rig.Start();
			// Radius 0.5 lets the occupant at x 0.9 still count for the point at x 0.5.
			MountPoint point = Shelf(0.5f);
			Mountable("Occupant", new Vector3(0.9f, 1.1f, 2), GameObject.Find("Table").transform);
			GameObject box = Mountable("Box", new Vector3(-0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Assert.Equal(1, point.currentAmountOfItems);
			Rig.Grab(box);

			Rig.Aim(new Vector3(0.5f, 1, 2));
			PlayerLoop.Step(5);
			// Green rather than cyan: the full point is passed over, and the cube is placed on the
			// surface with no link.
			Assert.Equal(Color.green, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Rig.Click();
			PlayerLoop.Step();

			Assert.Same(Surface(point).transform, box.transform.parent);
			Assert.Null(Surface(point).GetTargetOnMountPoint(box.GetComponent<MovingObject>()));
			Assert.Equal(1, point.currentAmountOfItems);
		}

		[Fact]
		public void AnObjectTakenOffItsMountPointFreesItAndIsLinkedBackWhenReleased()
		{
			Rig.Start();
			MountPoint point = Shelf();
			GameObject box = Mountable("Box", new Vector3(0.5f, 1.1f, 2), GameObject.Find("Table").transform);
			PlayerLoop.Step(2);

			Rig.Grab(box);
			// Taking the object frees the point at once.
			Assert.Equal(0, point.currentAmountOfItems);
			Assert.True(point.active);
			PlayerLoop.Step(2);
			InputState.SetKey(KeyCode.R, true);
			PlayerLoop.Step(60);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(2);

			// Released with R while still over the point, the cube is linked back.
			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.Same(point, Surface(point).GetTargetOnMountPoint(box.GetComponent<MovingObject>()));
			Assert.False(point.active);
		}
	}
}
