/*
 * Tests a BasicDistributor built as a 0.3 box at Place whose prefab is a movable cube kept under
 * the inactive prefab parent. Clicking the distributor spawns a copy into the right hand. Dropping
 * the copy back on the distributor or on a SpecialSnappingProxy child, or releasing it in the air,
 * destroys the copy. Spawn() aims, clicks and returns the copy last handed to the right hand. The
 * distributor manager's instance list, the event counters and the logs show each outcome.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Jobs J6 and J7: a distributor spawns copies of its prefab into the hand and takes them back
	/// when they are dropped onto it (a special snapping target).
	/// </summary>
	public class DistributorTests
	{
		static readonly Vector3 Place = new Vector3(0.6f, 1.2f, 1.8f);

		static BasicDistributor Distributor()
		{
			// The box is built at size one and then scaled to 0.3 through localScale, so child
			// offsets in its local space are scaled too.
			GameObject go = World.Box("Distributor", Place, Vector3.one, typeof(BasicDistributor));
			go.transform.localScale = Vector3.one * 0.3f;
			var distributor = go.GetComponent<BasicDistributor>();
			// Rig.AsPrefab parents the cube under the inactive prefab object, so it stays out of
			// play and only serves as the source of copies.
			distributor.prefab = Rig.AsPrefab(Rig.Movable("Spawnable", Vector3.zero));
			return distributor;
		}

		/// <summary>
		/// The hand points at the distributor and clicks (Button1).
		/// </summary>
		static GameObject Spawn(BasicDistributor distributor)
		{
			Rig.Aim(Place);
			PlayerLoop.Step(2);
			Rig.Click();
			return distributor.GetLastSpawnedObject(Side.Right);
		}

		[Fact]
		public void J6_Button1OnTheDistributorPutsACopyOfItsPrefabInTheHand()
		{
			Rig.Start();
			BasicDistributor distributor = Distributor();
			int spawns = 0;
			distributor.OnSpawnObject += target => spawns++;
			PlayerLoop.Step(2);

			GameObject copy = Spawn(distributor);

			Assert.NotNull(copy);
			// The copy is a new object, not the prefab itself.
			Assert.NotSame(distributor.prefab, copy);
			Assert.True(copy.activeInHierarchy);
			Assert.Equal(1, spawns);
			Assert.Single(Rig.options.distributorManager.GetAllInstances(distributor));
			// The right hand's device becomes a DeviceSnapping holding the copy's MovingObject,
			// flagged to destroy the object after release.
			DeviceSnapping device = Assert.IsType<DeviceSnapping>(Rig.user.rightDevice);
			Assert.Same(copy.GetComponent<MovingObject>(), device.selectedTarget);
			Assert.True(device.destroyAfterRelease);
		}

		[Fact]
		public void J7_ACopyDroppedOntoItsDistributorIsTakenBack()
		{
			Rig.Start();
			BasicDistributor distributor = Distributor();
			int destroyed = 0;
			distributor.OnDestroySpawnedObject += (tr, surface) => destroyed++;
			PlayerLoop.Step(2);
			GameObject copy = Spawn(distributor);

			// Aimed back at the distributor, within three frames the held copy sits at Place to
			// within 1e-4 and the mark turns green, unlike the red shown for a refused object.
			Rig.Aim(Place);
			PlayerLoop.Step(3);
			Assert.True(Vector3.Distance(Place, copy.transform.position) < 1e-4f);
			Assert.Equal(Color.green, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Rig.Click();
			// The DeviceSnapping is gone straight after the click, before the copy itself is
			// destroyed.
			Assert.False(Rig.Exists<DeviceSnapping>());
			PlayerLoop.Step(80);

			Assert.True(copy == null);
			Assert.Equal(1, destroyed);
			Assert.Empty(Rig.options.distributorManager.GetAllInstances(distributor));
		}

		[Fact]
		public void ASpecialSnappingProxyTakesBackForItsDistributor()
		{
			Rig.Start();
			BasicDistributor distributor = Distributor();
			// A child collider of the distributor, beside it.
			GameObject tray = new GameObject("Tray");
			tray.transform.SetParent(distributor.transform, false);
			// With the 0.3 scale, local x -4 lies 1.2 m left of the distributor, so the tray is at
			// (-0.6, 1.2, 1.8).
			tray.transform.localPosition = new Vector3(-4, 0, 0);
			tray.AddComponent<BoxCollider>();
			tray.AddComponent<SpecialSnappingProxy>();
			PlayerLoop.Step(2);
			GameObject copy = Spawn(distributor);

			Rig.Aim(tray.transform.position);
			PlayerLoop.Step(3);
			Rig.Click();
			PlayerLoop.Step(80);

			Assert.True(copy == null);
			Assert.Empty(Rig.options.distributorManager.GetAllInstances(distributor));
		}

		[Fact]
		public void ACopyReleasedInTheAirGoesBackToItsDistributor()
		{
			Rig.Start();
			BasicDistributor distributor = Distributor();
			int destroyed = 0;
			distributor.OnDestroySpawnedObject += (tr, surface) => destroyed++;
			PlayerLoop.Step(2);
			GameObject copy = Spawn(distributor);
			PlayerLoop.Step(2);

			// Key R held for 60 frames releases the copy in the air. Until it is destroyed, the
			// copy is parented under the distributor.
			InputState.SetKey(KeyCode.R, true);
			PlayerLoop.Step(60);
			InputState.SetKey(KeyCode.R, false);
			Assert.Same(distributor.transform, copy.transform.parent);
			PlayerLoop.Step(80);

			Assert.True(copy == null);
			Assert.Equal(1, destroyed);
			// The release is logged once among the released-and-destroyed objects.
			Assert.Single(Rig.options.logs.releasedDestroyObjects);
		}

		[Fact]
		public void ADistributorRefusesAnObjectItDidNotSpawn()
		{
			Rig.Start();
			BasicDistributor distributor = Distributor();
			// Made directly from the prefab rather than by the distributor, so the manager has no
			// record of it.
			GameObject stranger = Object.Instantiate(distributor.prefab);
			stranger.transform.position = new Vector3(-0.5f, 1.5f, 1.5f);
			PlayerLoop.Step(2);
			Rig.Grab(stranger);

			Rig.Aim(Place);
			PlayerLoop.Step(3);
			// The red mark means the drop is refused, so the click leaves the object alive and
			// still carried.
			Assert.Equal(Color.red, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			Rig.Click();
			PlayerLoop.Step(80);

			Assert.True(stranger != null);
			Assert.True(Rig.Exists<DeviceSnapping>());
		}
	}
}
