/*
 * Tests storing a held BasicSnappingContainerItem in a BasicSnappingContainer. The item is grabbed
 * and the hand aims at the crate. After a few frames the item shows at the crate's anchor. A click
 * then stores it, or, if the crate refuses filling, leaves it in the hand.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J8: a held container item is stored in a snapping container by pointing at it.
	/// </summary>
	public class ContainerTests
	{
		static readonly Vector3 Place = new Vector3(-0.6f, 1.2f, 2.5f);

		static BasicSnappingContainer Crate()
		{
			// The crate is scaled to 0.4, so its anchor, one unit up in local space, lands 0.4
			// above Place: (-0.6, 1.6, 2.5) in world space.
			GameObject go = World.Box("Crate", Place, Vector3.one, typeof(BasicSnappingContainer));
			go.transform.localScale = Vector3.one * 0.4f;
			var crate = go.GetComponent<BasicSnappingContainer>();
			crate.anchor = new Vector3(0, 1, 0);
			return crate;
		}

		static BasicSnappingContainerItem Item()
		{
			GameObject go = Rig.Movable("Stored", new Vector3(0.5f, 1.5f, 1.5f));
			var item = go.AddComponent<BasicSnappingContainerItem>();
			item.pickNearestContainer = false;
			return item;
		}

		[Fact]
		public void J8_AnItemPointedAtAContainerIsStoredOnClick()
		{
			Rig.Start();
			BasicSnappingContainer crate = Crate();
			BasicSnappingContainerItem item = Item();
			PlayerLoop.Step(2);
			Rig.Grab(item.gameObject);
			var messages = Rig.Messages();

			Rig.Aim(Place);
			PlayerLoop.Step(3);
			// The item snaps to the anchor while aimed, before any click.
			Assert.Equal(crate.transform.TransformPoint(crate.anchor), item.transform.position);
			Rig.Click();

			Assert.Contains("added", messages);
			Assert.Same(crate, item.container);
			Assert.Equal(SnappingContainerItem.State.Stored, item.state);
			// Once stored, the snapping device is gone from the hand and exactly one release is
			// logged.
			Assert.False(Rig.Exists<DeviceSnapping>());
			Assert.Single(Rig.options.logs.releasedObjects);
		}

		[Fact]
		public void AContainerThatRefusesFillingLeavesTheItemInHand()
		{
			Rig.Start();
			BasicSnappingContainer crate = Crate();
			crate.allowFilling = false;
			BasicSnappingContainerItem item = Item();
			PlayerLoop.Step(2);
			Rig.Grab(item.gameObject);
			var messages = Rig.Messages();

			Rig.Aim(Place);
			PlayerLoop.Step(3);
			// With allowFilling off, the same click adds nothing: the item keeps no container and
			// the snapping device stays.
			Rig.Click();
			PlayerLoop.Step();

			Assert.DoesNotContain("added", messages);
			Assert.Null(item.container);
			Assert.True(Rig.Exists<DeviceSnapping>());
		}
	}
}
