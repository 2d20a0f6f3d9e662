/*
 * Tablet builds a scene with one clock application and runs a frame. Each statistics test then
 * puts the tablet in the left hand, sends "activity_started" through NotifyManager and presses
 * with the right hand. Entries are read as JSON from tablet.behaviour.statistics:
 * ConsumeDataAsJSONNode returns those made since its last call, as the counts of first and second
 * show, while GetAllDataAsJSONNode fills the JSONClass it is given with totals for the activity.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B12: once an activity starts, the tablet records the presses of the user's hands on
	/// its screen: on a button (correct) or beside one (miss).
	/// </summary>
	public class StatisticsTests
	{
		static TabletScene Tablet()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			var clock = tablet.AddApplication<TabletTimeApplication>("Horloge");
			clock.hourText = TabletScene.Text("Hour", clock.transform);
			PlayerLoop.Step();
			return tablet;
		}

		/// <summary>
		/// A corner of the screen, where only its background is.
		/// </summary>
		static Vector3 Background(TabletScene tablet)
		{
			// (400, -250) canvas units lies near the lower right corner of the 1000 x 600 canvas,
			// clear of the home button at the centre and the title bar at y 260.
			return tablet.canvasObject.transform.TransformPoint(new Vector3(400, -250, 0));
		}

		[Fact]
		public void B12_ThePressesOfTheRightHandOnTheTabletHeldInTheLeftAreCounted()
		{
			TabletScene tablet = Tablet();
			tablet.Hold(Side.Left);
			NotifyManager.SendMessage(TabletScene.user, "activity_started");

			// Opening the clock is one correct press, named with the HOME_BUTTON- prefix followed
			// by the application's name.
			TabletScene.Click(tablet.homeMenu.GetChild(0));
			JSONNode first = tablet.behaviour.statistics.ConsumeDataAsJSONNode();
			TabletScene.Click(tablet.titleBar.transform.Find("Home"));
			// The background is a miss, recorded with the name of the object hit.
			TabletScene.Click(Background(tablet));
			JSONNode second = tablet.behaviour.statistics.ConsumeDataAsJSONNode();

			Assert.Equal(1, first["correctCount"].AsInt);
			Assert.Equal(0, first["missCount"].AsInt);
			Assert.Equal("HOME_BUTTON-Horloge", first["correct"][0]["objectName"].AsString);
			Assert.Equal("Button", first["correct"][0]["selectableType"].AsString);
			Assert.Equal(1, second["correctCount"].AsInt);
			Assert.Equal("TabletTimeApplication", second["correct"][0]["currentApplication"].AsString);
			Assert.Equal(1, second["missCount"].AsInt);
			Assert.Equal("Background", second["miss"][0]["objectName"].AsString);
			JSONNode all = tablet.behaviour.statistics.GetAllDataAsJSONNode(new JSONClass());
			Assert.Equal(3, all["totalEntries"].AsInt);
			// Two correct presses out of three entries: 66.667 %, compared to three decimals.
			Assert.Equal(2 / 3f * 100, all["correctRatio"].AsFloat, 3);
		}

		[Fact]
		public void APressHeldOnAButtonCountsOnce()
		{
			TabletScene tablet = Tablet();
			tablet.Hold(Side.Left);
			NotifyManager.SendMessage(TabletScene.user, "activity_started");

			TabletScene.Aim(tablet.homeMenu.GetChild(0).position);
			// Holding the button down for 20 frames still records one correct entry.
			TabletScene.Hold(0, 20);

			Assert.Equal(1, tablet.behaviour.statistics.ConsumeDataAsJSONNode()["correctCount"].AsInt);
		}

		[Fact]
		public void ANewActivityStartsNewStatistics()
		{
			TabletScene tablet = Tablet();
			tablet.Hold(Side.Left);
			NotifyManager.SendMessage(TabletScene.user, "activity_started");
			TabletScene.Click(tablet.homeMenu.GetChild(0));

			// A second start drops the entry made before it, so the total is 0.
			NotifyManager.SendMessage(TabletScene.user, "activity_started");

			Assert.Equal(0, tablet.behaviour.statistics.GetAllDataAsJSONNode(new JSONClass())["totalEntries"].AsInt);
		}

		[Fact]
		public void AUserLeavingIsStillAnnouncedToTheListenersAfterTheTablet()
		{
			Tablet();
			var messages = new System.Collections.Generic.List<string>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) => messages.Add(message);

			// Disabling the user's GameObject still sends active_user_change to the listeners and
			// leaves no active user assigned.
			TabletScene.user.gameObject.SetActive(false);

			Assert.Contains("active_user_change", messages);
			Assert.False(NotifyManager.isActiveUserAssigned);
		}
	}
}
