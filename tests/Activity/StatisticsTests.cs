using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J2 (free exploration) and J10: the interaction statistics of a session, gathered from the
	/// user's teleports and clicks on the player loop, written to statistics.json when it ends.
	/// </summary>
	public class StatisticsTests : ActivityTest
	{
		[Fact]
		public void J2_J10_FreeExplorationCountsTeleportsAndClicksAndWritesThemAtTheEnd()
		{
			GameObject panel = World.Box("Panel", new Vector3(-1, 1.6f, 1), new Vector3(0.5f, 0.5f, 0.1f), typeof(TargetDefaultEvent));
			ActivityManager manager = Manager(SettingsCanvas());
			manager.gameObject.SetActive(true);
			PlayerLoop.Step();

			manager.LoadActivity(-1);

			Assert.Equal("Activité de découverte", XREnvironment.sessionName);
			Assert.True(manager.activityStarted);
			Assert.False(user.activeNavigation.locked);
			Assert.Contains("activity_started", messages);
			string logFolder = logs;
			// What the program logs while the user plays (errors go to the standard error).
			var errors = new StringWriter();
			TextWriter stderr = System.Console.Error;
			System.Console.SetError(errors);
			Vector3 landing;
			try
			{
				// A click on the panel, a click on nothing.
				Aim(panel.transform.position);
				Click();
				InputState.mousePosition = new Vector3(960, 1000, 0);
				PlayerLoop.Step(2);
				Click();
				// A teleport onto the floor ahead, then one aimed at the sky.
				Teleport(new Vector3(960, 400, 0), 60);
				landing = user.footPosition;
				Teleport(new Vector3(960, 1000, 0), 30);

				manager.EndActivity();
			}
			finally
			{
				System.Console.SetError(stderr);
			}
			Assert.DoesNotContain("ActivityManager", errors.ToString());

			JSONNode statistics = JSONNode.Parse(File.ReadAllText(Path.Combine(logFolder, "statistics.json")));
			JSONNode navigation = statistics["navigation"], devices = statistics["devices"];
			Assert.True(landing.z > 1);
			Assert.Equal(1, navigation["correctTP"].AsInt);
			Assert.Equal(landing.magnitude, navigation["distance"].AsFloat, 2);
			JSONNode teleports = navigation["teleportation"];
			Assert.Equal(new[] { "correct", "none" }, Enumerable.Range(0, teleports.count).Select(i => (string)teleports[i]["result"]).ToArray());
			Assert.Equal(1, devices["clickCount"].AsInt);
			Assert.Equal(1, devices["missClickCount"].AsInt);
			Assert.Equal(1, devices["enterCount"].AsInt);
			Assert.Equal(1, devices["exitCount"].AsInt);
			Assert.True(statistics["totalTime"].AsFloat > 2);
			Assert.Contains("activity_finished", messages);

			// No activity was loaded: the application starts again.
			PlayerLoop.Step(2);
			Assert.Null(ActivityManager.instance);
		}
	}
}
