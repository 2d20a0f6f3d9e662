using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job A2: the surface tool, taken with the action button, puts a point where the user aims
	/// at each press; from three points on it fills the polygon and shows its area. The grip
	/// clears it and puts the tool back. A wall stands 2 m before the user.
	/// </summary>
	public class SurfaceTests
	{
		static readonly Vector3 Place = new Vector3(0.3f, 1.5f, 0.6f);

		// The corners of a 1 m square on the wall.
		static readonly Vector3[] Square =
		{
			new Vector3(-0.5f, 1.3f, 1.95f), new Vector3(0.5f, 1.3f, 1.95f), new Vector3(0.5f, 2.3f, 1.95f), new Vector3(-0.5f, 2.3f, 1.95f),
		};

		static DeviceSurface Surface(out TabletScene tablet, float wall = 2)
		{
			TabletScene.Start();
			tablet = new TabletScene(new Vector3(-1, 1, 1));
			DeviceSurface surface = Tools.Surface(tablet, Place);
			Tools.Wall("Wall", wall);
			PlayerLoop.Step();
			TabletScene.Aim(Place);
			TabletScene.Press(0);
			return surface;
		}

		static void Point(Vector3 point)
		{
			TabletScene.Aim(point);
			TabletScene.Press(0);
		}

		static Tooltip Tooltip(DeviceSurface surface)
		{
			return TabletScene.Get<Transform>(surface, "_tooltipParent").GetComponentInChildren<Tooltip>();
		}

		[Fact]
		public void A2_FourPointsAtTheCornersOfASquareMetreShowOneSquareMetre()
		{
			TabletScene tablet;
			DeviceSurface surface = Surface(out tablet);
			var popup = tablet.topUIs.GetPopup<TabletSurfacePopup>();
			Assert.Same(surface, TabletScene.user.rightDevice);
			Assert.True(popup.gameObject.activeSelf);

			Point(Square[0]);
			Point(Square[1]);
			Assert.Equal("0m²", Tooltip(surface).text);
			Assert.False(Tooltip(surface).enabled);
			Point(Square[2]);
			Assert.Equal("0.50m²", Tooltip(surface).text);
			Point(Square[3]);

			Assert.Equal(4, surface.pointersCount);
			Assert.Equal("1.00m²", Tooltip(surface).text);
			Assert.True(Tooltip(surface).enabled);
			Assert.Equal("1.00m²", surface.toolModelUI.text);
			Assert.Equal("Surface actuelle 1.00m²", popup.surfaceLabel.text);
			Assert.Equal(4, GameObject.Find("SurfaceMesh").GetComponent<MeshFilter>().sharedMesh.vertexCount);
		}

		[Fact]
		public void TheGripClearsTheSurfaceAndPutsTheToolBack()
		{
			TabletScene tablet;
			DeviceSurface surface = Surface(out tablet);
			foreach (Vector3 corner in Square)
			{
				Point(corner);
			}

			TabletScene.Press(2);

			Assert.Equal(0, surface.pointersCount);
			Assert.Equal("0m²", Tooltip(surface).text);
			Assert.NotSame(surface, TabletScene.user.rightDevice);
			Assert.Equal(Place, surface.transform.position);
			Assert.False(tablet.topUIs.gameObject.activeSelf);
		}

		[Fact]
		public void APointWithin5cmOfAnotherOrCrossingAnEdgeIsRefused()
		{
			// Near the wall: the markers (a 40th of their distance to the user in radius) stay
			// under 5 cm.
			TabletScene tablet;
			DeviceSurface surface = Surface(out tablet, 1.2f);
			Vector3[] triangle = { new Vector3(-0.3f, 1.5f, 1.15f), new Vector3(0.3f, 1.5f, 1.15f), new Vector3(0.3f, 2.1f, 1.15f) };
			Point(triangle[0]);
			Point(triangle[0] + new Vector3(0.03f, 0, 0));
			Assert.Equal(1, surface.pointersCount);
			Point(triangle[1]);
			Point(triangle[2]);

			// From the right of the triangle, its edge back to the first point crosses the second edge.
			Point(new Vector3(0.5f, 1.8f, 1.15f));

			Assert.Equal(3, surface.pointersCount);
			Assert.Equal("0.18m²", Tooltip(surface).text);
		}

		[Fact]
		public void APointCanBeDraggedAlongThePlane()
		{
			TabletScene tablet;
			DeviceSurface surface = Surface(out tablet);
			for (int i = 0; i < 3; i++)
			{
				Point(Square[i]);
			}

			TabletScene.Aim(Square[2]);
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(2);
			TabletScene.Aim(new Vector3(0.5f, 1.8f, 1.95f));
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(2);

			Assert.Equal(3, surface.pointersCount);
			Assert.Equal("0.25m²", Tooltip(surface).text);
		}

		[Fact]
		public void ThePopupDeletesTheLastPointThenAll()
		{
			TabletScene tablet;
			DeviceSurface surface = Surface(out tablet);
			var popup = tablet.topUIs.GetPopup<TabletSurfacePopup>();
			Assert.False(popup.deleteLastPoint.interactable);
			foreach (Vector3 corner in Square)
			{
				Point(corner);
			}
			Assert.True(popup.deleteLastPoint.interactable);

			popup.OnClickDeleteLast();
			PlayerLoop.Step();
			Assert.Equal(3, surface.pointersCount);
			Assert.Equal("0.50m²", Tooltip(surface).text);
			popup.OnClickDeleteAll();

			Assert.Equal(0, surface.pointersCount);
			Assert.Equal("0m²", Tooltip(surface).text);
			Assert.False(popup.deleteSurface.interactable);
			Assert.Same(surface, TabletScene.user.rightDevice);
		}
	}
}
