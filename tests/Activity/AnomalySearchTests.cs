/*
 * Tests the anomaly search activity end to end by stepping Unity's player loop and input state
 * frame by frame. The constructor places three anomalies, with a bucket tied to the oil leak.
 * Start builds the activity, manager and message box, so each test calls it before loading the
 * activity by its ID. The tests then aim, press the trigger and check selections, messages and the
 * files written.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J2, J5, J6: the anomaly search launched from its ID (the launcher's play button), the
	/// trainee marking an anomaly with the trigger, and the end of the activity with its reports.
	/// </summary>
	public class AnomalySearchTests : ActivityTest
	{
		readonly ErrorElement leak, crack, cable;
		readonly GameObject bucket;
		/// <summary>
		/// Null until Start runs.
		/// </summary>
		ErrorActivity activity;
		ActivityManager manager;
		TabletMessageBoxPopup messageBox;

		/// <summary>
		/// Three anomalies in front of the user (the oil leak hides a bucket when asked).
		/// </summary>
		public AnomalySearchTests()
		{
			bucket = new GameObject("Bucket");
			leak = Anomaly("FuiteHuile", new Vector3(-0.5f, 1.2f, 1.5f), "Machines", bucket);
			crack = Anomaly("Fissure", new Vector3(0.5f, 1.2f, 1.5f), "Sol");
			cable = Anomaly("CableDenude", new Vector3(0, 0.8f, 2), "Electricite");
			Elements(leak, crack, cable);
		}

		/// <summary>
		/// The activity with the settings given, its manager with the settings screen and the
		/// tablet's message box; started.
		/// </summary>
		void Start(ErrorActivitySettings settings, string relative = "Anomalies/visite.json")
		{
			Settings(settings, relative);
			activity = Anomalies();
			activity.gameObject.SetActive(true);
			manager = Manager(SettingsCanvas(), activity);
			manager.messageBox = messageBox = MessageBox();
			manager.gameObject.SetActive(true);
			// Two frames let the objects activated above start before a test loads the activity.
			PlayerLoop.Step(2);
		}

		[Fact]
		public void J2_J5_J6_TheAskedAnomaliesAreShownMarkedWithTheTriggerAndReported()
		{
			InstallReportScript();
			Start(AnomalySettings(0, leak, cable));
			Walk(20);
			// Before loading, twenty steps of walking leave the user at z 0 to three decimals.
			Assert.Equal(0, user.footPosition.z, 3);

			manager.LoadActivityWithID((int)ID.Activity01);

			Assert.Contains("activity_started", messages);
			Assert.Same(activity, manager.currentActivity);
			Assert.Equal("Activité 1 - Recherche d'anomalies", XREnvironment.sessionName);
			Assert.False(user.activeNavigation.locked);
			Assert.True(leak.gameObject.activeInHierarchy);
			Assert.False(bucket.activeSelf);
			// Only asked anomalies stay active. The crack was not asked, so its parent is off, and
			// the leak was asked, so its bucket stays hidden.
			Assert.False(crack.transform.parent.gameObject.activeSelf);
			// Read while the activity runs and reused after it ends.
			string folder = session, logFolder = logs;

			Aim(leak.transform.position);
			Click();

			Assert.True(leak.selected);
			Assert.False(cable.selected);
			Assert.Contains("clicked", messages);

			manager.EndActivity();

			Assert.Contains("activity_finished", messages);
			Assert.True(File.Exists(Path.Combine(logFolder, "statistics.json")));
			string[] images = Directory.GetFiles(Path.Combine(folder, "Solution", "Images")).Select(Path.GetFileName).OrderBy(n => n).ToArray();
			// There is one image per asked anomaly, named name_id, and sorting puts CableDenude
			// first.
			Assert.Equal(new[] { "CableDenude_" + cable.errorData.id + ".png", "FuiteHuile_" + leak.errorData.id + ".png" }, images);
			string solution = File.ReadAllText(Path.Combine(folder, "Solution", "Solution.html"));
			Assert.Contains("Anomalies à identifier", solution);
			Assert.True(File.Exists(Path.Combine(folder, "Solution", "Solution.pdf")));
			string report = File.ReadAllText(Path.Combine(folder, "Rapport_Anomalies.html"));
			// Two anomalies were asked and only the leak was marked, so 1 of 2 gives 50%.
			Assert.Contains("Valider les anomalies: Intermediate 50%", report);
			Assert.True(File.Exists(Path.Combine(folder, "Rapport_Anomalies.pdf")));

			// The application starts again: the scene is loaded anew.
			PlayerLoop.Step(2);
			Assert.Null(ActivityManager.instance);
		}

		[Fact]
		public void J6_RandomSettingsAskTheirQuantityOfAnomaliesAndShowTheOthersNormal()
		{
			Start(AnomalySettings(2));

			manager.LoadActivityWithID((int)ID.Activity01);

			Assert.True(manager.activityStarted);
			ErrorElement[] all = { leak, crack, cable };
			// With a quantity of 2, two of the three are shown and the third stays normal. The
			// bucket is visible only when that normal one is the leak.
			Assert.Equal(2, all.Count(e => e.transform.parent.gameObject.activeSelf));
			ErrorElement normal = all.Single(e => !e.transform.parent.gameObject.activeSelf);
			Assert.Equal(normal == leak, bucket.activeSelf);
		}
	
		[Fact]
		public void J6_WithTheClickDelayAnAnomalyIsMarkedOnlyByHoldingTheTrigger()
		{
			ErrorActivitySettings settings = AnomalySettings(0, leak);
			settings.useClickDelay = true;
			Start(settings);
			manager.LoadActivityWithID((int)ID.Activity01);
			Aim(leak.transform.position);

			// A quick click followed by five frames does not mark the anomaly.
			Click();
			PlayerLoop.Step(5);
			Assert.False(leak.selected);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(60);
			Assert.False(leak.selected);
			// Holding for 60 frames is too short, while 110 frames and a release mark the leak.
			PlayerLoop.Step(50);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step();

			Assert.True(leak.selected);
			Assert.Contains("clicked", messages);
		}
	}
}
