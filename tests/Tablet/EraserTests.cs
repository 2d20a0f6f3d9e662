/*
 * Checks the eraser tool. Eraser starts a tablet scene, places the eraser and a crate, records
 * every NotifyManager message, takes the eraser into the right hand and aims at the crate. Holding
 * the trigger shows the right-hand click-delay indicator. Once it has been held long enough,
 * OnDeleteObject fires, the crate's collider is switched off, and the crate shrinks over later
 * frames until it is destroyed. Releasing early, or a crate with canDelete false, deletes nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job A3: the eraser, taken with the grip, deletes the movable object it points at when the
	/// trigger is held on it for a second: the object shrinks away, then is destroyed.
	/// </summary>
	public class EraserTests
	{
		static readonly Vector3 Place = new Vector3(0.3f, 1.5f, 0.6f);

		static DeviceEraser Eraser(out MovingObject crate, List<string> messages)
		{
			TabletScene.Start();
			DeviceEraser eraser = Tools.Eraser(Place);
			crate = Tools.Crate(new Vector3(0, 1.5f, 2.5f));
			PlayerLoop.Step();
			// The listener is added after the setup step, so only messages from taking and using
			// the tool are recorded.
			NotifyManager.instance.OnMessage += (sender, message, parameters) => messages.Add(message);
			Tools.Take(eraser);
			TabletScene.Aim(crate.transform.position);
			return eraser;
		}

		static ClickDelay RightClickDelay
		{
			// This is the right hand's click-delay indicator, which shows while the trigger is
			// held on a deletable target.
			get { return ClickDelayInstances.instance.GetUserClickDelay(Side.Right); }
		}

		[Fact]
		public void A3_TheTriggerHeldForASecondOnAnObjectDeletesIt()
		{
			var messages = new List<string>();
			MovingObject crate;
			DeviceEraser eraser = Eraser(out crate, messages);
			Assert.Same(eraser, TabletScene.user.rightDevice);
			Assert.Contains("tablet_lock", messages);
			Assert.Same(crate, eraser.target);
			var deleted = new List<Transform>();
			eraser.OnDeleteObject += (target, surface) => deleted.Add(target);

			InputState.SetKey(KeyCode.O, true);
			// 35 frames fall short of the hold time: nothing is deleted yet and the indicator is
			// showing.
			PlayerLoop.Step(35);
			Assert.Empty(deleted);
			Assert.True(RightClickDelay.gameObject.activeSelf);
			// 20 more frames, 55 in all, pass the hold time.
			PlayerLoop.Step(20);
			InputState.SetKey(KeyCode.O, false);
			Assert.Equal(new[] { crate.transform }, deleted);
			// The collider is switched off at deletion, before the crate has shrunk.
			Assert.False(crate.GetComponent<Collider>().enabled);
			Assert.False(RightClickDelay.gameObject.activeSelf);
			PlayerLoop.Step(40);
			// After 40 frames the crate is below half scale, and 40 more remove it.
			Assert.True(crate.transform.localScale.x < 0.5f);
			PlayerLoop.Step(40);

			// Unity's overloaded == reports the destroyed crate as null.
			Assert.True(crate == null);
		}

		[Fact]
		public void ATriggerLetGoBeforeASecondDeletesNothing()
		{
			MovingObject crate;
			DeviceEraser eraser = Eraser(out crate, new List<string>());

			// The trigger is held for 20 frames and released; 60 more frames leave time for any
			// late deletion.
			TabletScene.Trigger(20);
			PlayerLoop.Step(60);

			Assert.True(crate != null);
			Assert.True(crate.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void AnObjectThatMayNotBeDeletedStays()
		{
			MovingObject crate;
			DeviceEraser eraser = Eraser(out crate, new List<string>());
			crate.movingObjectData.canDelete = false;

			// 80 frames is well past the 55 that deleted the crate in the first test, yet the
			// indicator never shows.
			TabletScene.Trigger(80);

			Assert.True(crate != null);
			Assert.False(RightClickDelay.gameObject.activeSelf);
		}

		[Fact]
		public void TheRadialMenuButtonPutsTheEraserBack()
		{
			var messages = new List<string>();
			MovingObject crate;
			DeviceEraser eraser = Eraser(out crate, messages);

			World.Tap(KeyCode.R);
			PlayerLoop.Step();

			Assert.NotSame(eraser, TabletScene.user.rightDevice);
			Assert.Equal(Place, eraser.transform.position);
			// Taking the tool sent tablet_lock, and putting it back sends tablet_unlock.
			Assert.Contains("tablet_unlock", messages);
		}
	}
}
