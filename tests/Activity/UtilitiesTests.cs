using System.Linq;
using UnityEngine;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J22: the grid positioning utility lays its items out where the rays of its grid meet the
	/// target surface, top row first, facing the surface.
	/// </summary>
	public class UtilitiesTests : ActivityTest
	{
		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
		}

		[Fact]
		public void J22_TheItemsOfAGridArePlacedOnTheWallRowByRow()
		{
			GameObject wall = World.Box("Panneau", new Vector3(0, 1.5f, 3), new Vector3(2, 2, 0.1f));
			GameObject board = new GameObject("Affichage");
			board.transform.position = new Vector3(0, 1.5f, 2);
			GridPositioning grid = board.AddComponent<GridPositioning>();
			grid.find = GridPositioning.FindMode.FindChildrenOnly;
			grid.columnCount = 2;
			grid.rowCount = 2;
			grid.spaceX = 0.5f;
			grid.spaceY = 0.4f;
			grid.gridRaycast = Child("Rayons", board.transform).AddComponent<GridRaycast>();
			grid.gridRaycast.target = wall.GetComponent<Collider>();
			// Named as the editor numbers them; the fourth one is left out (inactive).
			Transform[] items = new[] { "3", "1", "2", "4" }.Select(n => Child(n, board.transform, typeof(GridPosition)).transform).ToArray();
			items[3].gameObject.SetActive(false);

			grid.UpdatePosition();

			Assert.False(wall.GetComponent<Collider>().enabled);
			Transform one = items[1], two = items[2], three = items[0];
			// Top row first, each row from +x to -x (the grid's x is mirrored).
			Near(new Vector3(0.25f, 1.7f, 2.95f), one.position);
			Near(new Vector3(-0.25f, 1.7f, 2.95f), two.position);
			Near(new Vector3(0.25f, 1.3f, 2.95f), three.position);
			Assert.True(Vector3.Angle(Vector3.forward, one.forward) < 0.01f);
			Assert.Equal(Vector3.zero, items[3].localPosition);
		}

		[Fact]
		public void TheItemsOfAGridFollowTheirNumbersPastNine()
		{
			GameObject wall = World.Box("Panneau", new Vector3(0, 1.5f, 3), new Vector3(2, 2, 0.1f));
			GameObject board = new GameObject("Affichage");
			board.transform.position = new Vector3(0, 1.5f, 2);
			GridPositioning grid = board.AddComponent<GridPositioning>();
			grid.find = GridPositioning.FindMode.FindChildrenOnly;
			grid.columnCount = 2;
			grid.rowCount = 5;
			grid.spaceX = 0.5f;
			grid.spaceY = 0.3f;
			grid.gridRaycast = Child("Rayons", board.transform).AddComponent<GridRaycast>();
			grid.gridRaycast.target = wall.GetComponent<Collider>();
			Transform[] items = Enumerable.Range(1, 10).Select(n => Child(n.ToString(), board.transform, typeof(GridPosition)).transform).ToArray();

			grid.UpdatePosition();

			Near(new Vector3(-0.25f, 2.1f, 2.95f), items[1].position);
			Near(new Vector3(0.25f, 1.8f, 2.95f), items[2].position);
			Near(new Vector3(-0.25f, 0.9f, 2.95f), items[9].position);
		}
	}
}
