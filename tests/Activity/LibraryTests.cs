using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J1: at its start the activity manager sets up the activities folder (Common, activities.json
	/// naming the active settings file of each activity type) and locks or unlocks each activity's
	/// launcher screen.
	/// </summary>
	public class LibraryTests : ActivityTest
	{
		/// <summary>
		/// The launcher screen of an activity, as the scene holds it before it powers on (asleep),
		/// with its lock screen; forceLock off, so the settings decide.
		/// </summary>
		static UIActivity Screen(ActivityBase activity)
		{
			UIActivity screen = Off("Screen", null, typeof(UIActivity)).GetComponent<UIActivity>();
			screen.lockScreen = UI("Lock", screen.transform, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
			screen.locked = true;
			Set(screen, "forceLock", false);
			activity.launcherActivity = screen;
			return screen;
		}

		ActivityManager Start(ErrorActivity activity)
		{
			activity.gameObject.SetActive(true);
			ActivityManager manager = Manager(SettingsCanvas(), activity);
			manager.activityLauncher = Off("Launcher", null, typeof(ActivityLauncher)).GetComponent<ActivityLauncher>();
			manager.gameObject.SetActive(true);
			PlayerLoop.Step(2);
			return manager;
		}

		[Fact]
		public void J1_TheActiveSettingsFileOfACommonFolderIsListedAndUnlocksItsScreen()
		{
			Elements();
			string folder = Path.Combine(activities, "Common", "Anomalies");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, ActivityManager.__FILE_ACTIVITYFOLDER), "");
			AnomalySettings(1).Serialize(Path.Combine(folder, "visite.json"));
			ErrorActivity activity = Anomalies();
			UIActivity screen = Screen(activity);

			Start(activity);

			JSONNode list = JSONNode.Parse(File.ReadAllText(Path.Combine(activities, "activities.json")));
			Assert.Equal("Common/Anomalies/visite.json", (string)list[ErrorActivity.TYPE]);
			Assert.False(screen.locked);
			Assert.Contains("activity_folders_ready", messages);
			// Navigation stays locked until an activity starts.
			Assert.True(user.activeNavigation.locked);
		}

		[Fact]
		public void J1_WithNoSettingsFileTheCommonFolderIsMadeAndTheScreenStaysLocked()
		{
			Elements();
			ErrorActivity activity = Anomalies();
			UIActivity screen = Screen(activity);

			Start(activity);

			Assert.True(Directory.Exists(Path.Combine(activities, "Common")));
			Assert.Equal(0, JSONNode.Parse(File.ReadAllText(Path.Combine(activities, "activities.json"))).count);
			Assert.True(screen.locked);
		}

		[Fact]
		public void J1_AnEntryNamingAMissingFileLocksTheScreen()
		{
			Elements();
			File.WriteAllText(Path.Combine(activities, "activities.json"), "{ \"__ERROR\": \"Common/Anomalies/gone.json\" }");
			ErrorActivity activity = Anomalies();
			UIActivity screen = Screen(activity);
			screen.locked = false;

			Start(activity);

			Assert.True(screen.locked);
		}

		[Fact]
		public void J1_ActivitiesWithoutASettingsCanvasStopTheApplication()
		{
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			ActivityManager manager = Manager(null, activity);
			manager.gameObject.SetActive(true);

			PlayerLoop.Step();

			Assert.True(PlayerLoop.quitRequested);
			Assert.False(File.Exists(Path.Combine(activities, "activities.json")));
		}
	}
}
