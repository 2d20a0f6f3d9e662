/*
 * Tests grabbing and letting go of a PassiveItem, a small box placed in front of the user. While
 * held, the item is parented to the right hand and its Rigidbody is removed. The test expects the
 * same mass back on release, so the body's settings survive the grab. With lookAtUser off, the
 * item takes a custom local pose instead, and an item that had no Rigidbody gets none back.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D8: a passive item the user grabs, holds (turned to the head or in a set pose) and lets go.
	/// </summary>
	public class PassiveItemTests
	{
		private static PassiveItem Item()
		{
			return World.Box("Badge", new Vector3(0, 1.2f, 1)).AddComponent<PassiveItem>();
		}

		[Fact]
		public void AGrabbedItemLeavesItsPhysicsLooksAtTheHeadAndGetsItsPhysicsBackWhenLetGo()
		{
			World.New();
			Rig rig = Rig.Create();
			PassiveItem item = Item();
			item.gameObject.AddComponent<Rigidbody>().mass = 3;

			rig.Press(item, ButtonID.Grab);
			// Fifteen frames pass before the hold is checked.
			PlayerLoop.Step(15);
			Assert.Null(item.GetComponent<Rigidbody>());
			Assert.Same(rig.user, item.activeUser);
			Assert.Same(rig.Hand(Side.Right), item.transform.parent);
			Vector3 toHead = (rig.user.head.transform.position - item.transform.position).normalized;
			Assert.True(Vector3.Dot(item.transform.forward, toHead) > 0.999f);

			// Touchpad on the right wand lets the item go, and the Rigidbody returns with its mass
			// of 3.
			rig.Press(Side.Right, ButtonID.Touchpad);
			Assert.Equal(3f, item.GetComponent<Rigidbody>().mass);
			Assert.Null(item.activeUser);
			Assert.Null(item.transform.parent);
		}

		[Fact]
		public void AnItemWithoutPhysicsCanBeHeldInASetPoseAndGetsNoneWhenLetGo()
		{
			World.New();
			Rig rig = Rig.Create();
			PassiveItem item = Item();
			item.lookAtUser = false;
			item.applyCustomRotation = item.applyCustomPosition = true;
			item.customRotation = new Vector3(0, 0, 45);
			item.customPosition = new Vector3(0, 0.1f, 0);

			rig.Press(item, ButtonID.Grab);
			PlayerLoop.Step(15);
			// The custom rotation and position are applied locally, relative to the hand.
			Assert.Equal(45f, item.transform.localEulerAngles.z, 2);
			Assert.Equal(new Vector3(0, 0.1f, 0), item.transform.localPosition);

			rig.Press(Side.Right, ButtonID.Touchpad);
			Assert.Null(item.GetComponent<Rigidbody>());
		}
	}
}
