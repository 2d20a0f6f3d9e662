/*
 * Builds cubic areas, which are oriented boxes, either in world space or local to a transform, and
 * checks how AreaManager finds them by name, by hash and by a point inside. It also checks strict
 * inside tests, random points, and areas that follow a transform.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 004's cubic areas (oriented boxes) and the AreaManager that finds them.
	/// </summary>
	public class AreaTests
	{
		static CubicArea Area(string name, Vector3 center, Vector3 rotation, Vector3 size)
		{
			// false and null make an area with no parent transform, so its center and rotation are
			// world values.
			CubicArea area = new CubicArea(center, rotation, size, false, null);
			area.name = name;
			// The hash is computed once the name is set, and the manager test looks an area up by
			// it.
			area.CalculateHash();
			return area;
		}

		[Fact]
		public void TheManagerFindsItsAreasByNameByHashAndByAPointInside()
		{
			Loop.Fresh();
			CubicArea workshop = Area("Workshop", new Vector3(0, 1, 0), Vector3.zero, new Vector3(4, 2, 6));
			CubicArea office = Area("Office", new Vector3(10, 1, 0), new Vector3(0, 45, 0), new Vector3(2, 2, 4));
			GameObject go = Loop.Asleep("Areas");
			AreaManager manager = go.AddComponent<AreaManager>();
			manager.areas = new[] { workshop, office };
			go.SetActive(true);
			PlayerLoop.Step();

			Assert.Same(office, manager.GetArea("Office"));
			Assert.Same(workshop, manager.GetArea(workshop.hash));
			Assert.Null(manager.GetArea("Garden"));
			// Workshop half sizes are 2, 1 and 3 around (0, 1, 0), so (1.9, 0.1, 2.9) lies just
			// inside on every axis.
			Assert.Same(workshop, manager.GetFirstInside(new Vector3(1.9f, 0.1f, 2.9f)));
			Vector3 along = Quaternion.Euler(0, 45, 0) * Vector3.forward;
			// The office's half length is 2 along its turned forward axis, so 1.8 along that axis
			// is inside.
			Assert.Same(office, manager.GetFirstInside(new Vector3(10, 1, 0) + along * 1.8f));
			// 1.8 along world x is about 1.27 on each local axis of the 45° box, beyond its half
			// width of 1.
			Assert.Null(manager.GetFirstInside(new Vector3(11.8f, 1, 0)));
			// The workshop's top is at y = 2.
			Assert.Null(manager.GetFirstInside(new Vector3(0, 2.5f, 0)));

			CubicArea copy = Area("Office", new Vector3(0, 1, 0), Vector3.zero, Vector3.one);
			manager.AddArea(copy);
			// A name already in use is changed when the area is added, and the new name finds the
			// copy.
			Assert.NotEqual("Office", copy.name);
			Assert.Same(copy, manager.GetArea(copy.name));
			// (0, 1, 0) lies in the workshop and the copy but not the office, and the areas are
			// returned in the order they were added.
			Assert.Equal(new[] { workshop, copy }, manager.GetAllInside(new Vector3(0, 1, 0)));
		}

		[Fact]
		public void ABoxHoldsPointsStrictlyInsideItsRandomPointsAndFollowsTheTransformItIsLocalTo()
		{
			Loop.Fresh();
			CubicArea box = Area("Box", new Vector3(1, 1, 1), new Vector3(0, 30, 0), new Vector3(2, 2, 2));
			Quaternion rotation = Quaternion.Euler(0, 30, 0);

			// Half size is 1. A point at 0.99 on every local axis is inside, while exactly 1 on x
			// counts as outside.
			Assert.True(box.isInside(new Vector3(1, 1, 1) + rotation * new Vector3(0.99f, 0.99f, -0.99f)));
			Assert.False(box.isInside(new Vector3(1, 1, 1) + rotation * new Vector3(1f, 0, 0)));
			Assert.False(box.isInside(new Vector3(1, 1, 1) + rotation * new Vector3(0, 0, 1.01f)));
			// The fixed seed makes the 50 points repeatable, and each must fall within the half
			// size of 1 plus a small tolerance.
			Random.InitState(4);
			for (int i = 0; i < 50; i++)
			{
				Vector3 local = Quaternion.Inverse(rotation) * (box.GetRandomPoint() - new Vector3(1, 1, 1));
				Assert.InRange(Mathf.Max(Mathf.Abs(local.x), Mathf.Max(Mathf.Abs(local.y), Mathf.Abs(local.z))), 0f, 1.0001f);
			}

			Transform bench = new GameObject("Bench").transform;
			bench.position = new Vector3(5, 0, 0);
			bench.rotation = Quaternion.Euler(0, 90, 0);
			// The bench at (5, 0, 0) is turned 90°, so local +z points along world +x. The center
			// goes to (7, 0, 0) and the box spans x 5 to 9 with a half width of 0.5 along z.
			CubicArea onBench = new CubicArea(new Vector3(0, 0, 2), Vector3.zero, new Vector3(1, 1, 4), true, bench);
			Assert.True(onBench.isInside(new Vector3(8.8f, 0, 0)));
			Assert.False(onBench.isInside(new Vector3(7, 0, 1.8f)));
			bench.position = new Vector3(5, 0, 10);
			// After the bench moves 10 along z, UpdatePoints shifts the box, so the old point
			// falls outside and the shifted one is inside.
			onBench.UpdatePoints(bench);
			Assert.True(onBench.isInside(new Vector3(8.8f, 0, 10)));
			Assert.False(onBench.isInside(new Vector3(8.8f, 0, 0)));
		}

		[Fact]
		public void ALocalAreaTurnsByItsOwnRotationOnTopOfItsTransform()
		{
			Loop.Fresh();
			Transform bench = new GameObject("Bench").transform;
			bench.rotation = Quaternion.Euler(0, 90, 0);
			// The area's 45° adds to the bench's 90°, so its long axis points at 135°: 1.8 along
			// 135° is inside, 1.8 along 45° is not.
			CubicArea area = new CubicArea(Vector3.zero, new Vector3(0, 45, 0), new Vector3(1, 1, 4), true, bench);

			Assert.True(area.isInside(Quaternion.Euler(0, 135, 0) * Vector3.forward * 1.8f));
			Assert.False(area.isInside(Quaternion.Euler(0, 45, 0) * Vector3.forward * 1.8f));
		}
	}
}
