/*
 * Drives a tablet scene frame by frame to check how the tablet is taken and let go. Button 0 aimed
 * at the tablet puts it in the right hand and unlocks it. Button 2 held long enough lets it go and
 * locks it, and it then settles on a mount point in range or floats free. Each test starts a fresh
 * scene through TabletScene.Start and steps the player loop so the components' updates run before
 * the assertions read their state.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B1: the user takes the tablet with the trigger (it unlocks), holds the grip for a
	/// second to let it go (it locks), and it settles on a mount point in range or floats.
	/// </summary>
	public class HoldTests
	{
		/// <summary>
		/// Starting position of the tablet, shared by the tests that build it through Tablet or
		/// directly.
		/// </summary>
		static readonly Vector3 Place = new Vector3(0.1f, 1.6f, 0.7f);

		/// <summary>
		/// Builds a tablet at Place with one mount point per given position, each with a range of
		/// 1. With no positions the mount list is empty.
		/// </summary>
		static TabletScene Tablet(params Vector3[] mountPoints)
		{
			TabletScene.Start();
			var tablet = new TabletScene(Place);
			var mounts = new TabletMountPoint[mountPoints.Length];
			for (int i = 0; i < mountPoints.Length; i++)
			{
				mounts[i] = new GameObject("Mount" + i, typeof(TabletMountPoint)).GetComponent<TabletMountPoint>();
				mounts[i].transform.position = mountPoints[i];
				mounts[i].range = 1;
			}
			// The behaviour's private mount list is written by field name, so the string must
			// match that field.
			TabletScene.Set(tablet.behaviour, "_tabletMountPoints", mounts);
			// Two frames let the components start up with the mount list already in place.
			PlayerLoop.Step(2);
			return tablet;
		}

		static void Take(TabletScene tablet)
		{
			// Aiming at the tablet's root before pressing button 0 is what puts the press on the
			// tablet.
			TabletScene.Aim(tablet.root.transform.position);
			TabletScene.Press(0);
		}

		/// <summary>
		/// The right hand's click-delay indicator; its game object is active while a grip is being
		/// held toward letting go.
		/// </summary>
		static ClickDelay RightClickDelay
		{
			get { return ClickDelayInstances.instance.GetUserClickDelay(Side.Right); }
		}

		[Fact]
		public void B1_TheTriggerTakesTheTabletAndAOneSecondGripPutsItOnTheNearestMountPoint()
		{
			// Both mounts lie within range 1 of Place, about 0.83 m for Mount0 and 0.49 m for
			// Mount1, and the nearer Mount1 is expected to win.
			TabletScene tablet = Tablet(new Vector3(0.8f, 1.2f, 0.5f), new Vector3(0.3f, 1.2f, 0.5f));
			Assert.True(tablet.behaviour.locked);
			Assert.False(tablet.canvas.active);

			Take(tablet);
			Assert.Same(tablet.device, TabletScene.user.rightDevice);
			Assert.True(tablet.device.isDeviceInHand());
			Assert.False(tablet.behaviour.locked);
			Assert.True(tablet.canvas.active);

			// After 45 frames of grip the tablet is still held and the indicator shows. 10 frames
			// more complete the hold, so releasing then lets the tablet go.
			InputState.SetMouseButton(2, true);
			PlayerLoop.Step(45);
			Assert.Same(tablet.device, TabletScene.user.rightDevice);
			Assert.True(RightClickDelay.gameObject.activeSelf);
			PlayerLoop.Step(10);
			InputState.SetMouseButton(2, false);
			Assert.NotSame(tablet.device, TabletScene.user.rightDevice);
			Assert.False(RightClickDelay.gameObject.activeSelf);
			Assert.True(tablet.behaviour.locked);

			// Once let go, the tablet is reparented to the chosen mount and sits at its origin.
			PlayerLoop.Step(60);
			Assert.Equal("Mount1", tablet.root.transform.parent.name);
			Assert.Equal(Vector3.zero, tablet.root.transform.localPosition);
		}

		[Fact]
		public void AGripLetGoBeforeOneSecondKeepsTheTablet()
		{
			TabletScene tablet = Tablet();
			Take(tablet);

			// Button 2 held for 40 frames is short of the 55 frames that let go in the B1 test, so
			// the tablet stays held and unlocked.
			TabletScene.Hold(2, 40);
			PlayerLoop.Step(20);

			Assert.Same(tablet.device, TabletScene.user.rightDevice);
			Assert.False(RightClickDelay.gameObject.activeSelf);
			Assert.False(tablet.behaviour.locked);
		}

		[Fact]
		public void WithNoMountPointInRangeTheTabletGetsItsRigidbodyBackAndFloats()
		{
			// The only mount is about 6.5 m from Place, far outside its range of 1.
			TabletScene tablet = Tablet(new Vector3(5, 1, 5));
			// A kinematic body of mass 0.7 lets the test see that taking removes it and letting go
			// restores it with the same settings.
			var body = tablet.root.AddComponent<Rigidbody>();
			body.mass = 0.7f;
			body.isKinematic = true;
			Take(tablet);
			Assert.Null(tablet.root.GetComponent<Rigidbody>());

			TabletScene.Hold(2, 55);
			Assert.Equal(0.7f, tablet.root.GetComponent<Rigidbody>().mass);
			Assert.True(tablet.root.GetComponent<Rigidbody>().isKinematic);
			// The mouse leaves it (a tablet under the cursor holds still).
			TabletScene.Aim(new Vector3(-1, 2, 2));
			// Height before the free frames; a different height after them shows the tablet falls
			// without a parent.
			float y = tablet.root.transform.position.y;
			PlayerLoop.Step(30);

			Assert.Null(tablet.root.transform.parent);
			Assert.NotEqual(y, tablet.root.transform.position.y);
		}

		[Fact]
		public void TheTabletTakenWithTheMouseIsInSightAndItsButtonsAreClicked()
		{
			// Built without the Tablet helper so an application can be added before the first
			// frames run.
			TabletScene.Start();
			var tablet = new TabletScene(Place);
			var clock = tablet.AddApplication<TabletTimeApplication>("Horloge");
			clock.hourText = TabletScene.Text("Hour", clock.transform);
			PlayerLoop.Step(2);
			Take(tablet);
			// It comes to the hand in 0.2 s.
			PlayerLoop.Step(15);

			// The clock's button is the first home-menu child, and it is clicked through the
			// pointer once the tablet is in hand.
			TabletScene.Click(tablet.homeMenu.GetChild(0));

			Assert.Same(clock, tablet.ui.currentApplication);
		}

		[Fact]
		public void LockMessagesActOnlyOnTheHeldTablet()
		{
			TabletScene tablet = Tablet();
			// Before the tablet is held, the unlock message leaves it locked.
			NotifyManager.SendMessage(TabletScene.user, "tablet_unlock");
			Assert.True(tablet.behaviour.locked);

			// Once the tablet is held, lock and unlock toggle both the locked flag and the
			// canvas's box collider.
			tablet.Hold(Side.Right);
			NotifyManager.SendMessage(TabletScene.user, "tablet_lock");
			Assert.True(tablet.behaviour.locked);
			Assert.False(tablet.canvas.boxCollider.enabled);
			NotifyManager.SendMessage(TabletScene.user, "tablet_unlock");
			Assert.False(tablet.behaviour.locked);
			Assert.True(tablet.canvas.boxCollider.enabled);
		}
	}
}
