using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job A5: with vertex snapping on, a point of the measuring tape aimed near a corner of an
	/// object goes onto that corner (within 20 cm), and the corners in range are marked. A cube
	/// of 40 cm stands 1.5 m before the user.
	/// </summary>
	public class VertexSnappingTests
	{
		// The cube's front top right corner.
		static readonly Vector3 Corner = new Vector3(0.2f, 1.7f, 1.3f);

		static Vector3[] Markers()
		{
			return GameObject.Find("__DYNAMIC_VERTEX_PARENT").GetComponentsInChildren<Transform>().Where(t => t.parent != null && t.parent.name == "__DYNAMIC_VERTEX_PARENT").Select(t => t.position).ToArray();
		}

		[Fact]
		public void A5_APointAimedNearACornerGoesOntoItAndTheCornersInRangeAreMarked()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(-1, 1, 1));
			DeviceMeasuringTape tape = Tools.MeasuringTape(tablet, new Vector3(0.3f, 1.5f, 0.6f));
			Tools.Cube(new Vector3(0, 1.5f, 1.5f));
			PlayerLoop.Step();
			Tools.Take(tape);
			var popup = tablet.topUIs.GetPopup<TabletMeasuringTapePopup>();
			popup.p2pSlider.OnPointerDown(null);
			TabletScene.Get<UISliderButton>(popup, "_useSnapSlider").OnPointerDown(null);
			Assert.True(tape.useVertexSnapping);

			TabletScene.Aim(Corner + new Vector3(-0.05f, -0.04f, 0));
			TabletScene.Trigger();

			Ruler ruler = TabletScene.Get<List<Ruler>>(tape, "_rulers")[0];
			Assert.Equal(0, Vector3.Distance(Corner, ruler.pointer01Position), 4);
			// The cube's corners within 20 cm of that one: itself and the three along its edges
			// are 40 cm away; the markers show it alone.
			Assert.Equal(0, Vector3.Distance(Corner, Assert.Single(Markers())), 4);
		}

		[Fact]
		public void AHitFartherThanTheRadiusFromEveryCornerStaysWhereItIs()
		{
			TabletScene.Start();
			VertexVisualizer visualizer = Tools.VertexVisualizer();
			Tools.Cube(new Vector3(0, 1.5f, 1.5f));
			PlayerLoop.Step();
			RaycastHit near, far;
			Physics.Raycast(new Ray(new Vector3(0.15f, 1.65f, 0), Vector3.forward), out near);
			Physics.Raycast(new Ray(new Vector3(0, 1.5f, 0), Vector3.forward), out far);

			Assert.Equal(0, Vector3.Distance(Corner, visualizer.CheckVertexSnapping(near)), 4);
			Assert.Equal(far.point, visualizer.CheckVertexSnapping(far));
		}

		[Fact]
		public void AMovableObjectSnapsToTheCornersOfItsWholeGroup()
		{
			TabletScene.Start();
			VertexVisualizer visualizer = Tools.VertexVisualizer();
			MovingObject crate = Tools.Crate(new Vector3(0, 1.5f, 1.5f));
			crate.GetComponent<SnappingSettings>().ResetGUID();
			// The crate's mesh is on a child; the hit is on the crate's own collider.
			GameObject body = TabletScene.Child("Body", crate.transform, typeof(MeshFilter));
			body.transform.localScale = Vector3.one * 0.4f;
			body.GetComponent<MeshFilter>().sharedMesh = ZALRAZO.Tests.Snapping.Rig.CubeMesh();
			PlayerLoop.Step();
			RaycastHit hit;
			Physics.Raycast(new Ray(new Vector3(0.15f, 1.65f, 0), Vector3.forward), out hit);

			Assert.Same(crate.gameObject, hit.collider.gameObject);
			Assert.Equal(0, Vector3.Distance(Corner, visualizer.CheckVertexSnapping(hit)), 4);
			Assert.Equal(0, Vector3.Distance(Corner, visualizer.CheckVertexSnapping(hit)), 4);
		}
	}
}
