using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Host;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.Tracker;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J9: the guided step tracker of an activity (its levelSequence), started with the activity,
	/// polled on the player loop, showing each step's directions and ending with tracker.json.
	/// </summary>
	public class TrackerTests : ActivityTest
	{
		TabletMessageBoxPopup messageBox;
		ActivityManager manager;
		readonly TrackerSequence sequence;

		/// <summary>
		/// The sequence of the activity (its steps are added by the test), with its navigation mark
		/// and the half-second poll on.
		/// </summary>
		public TrackerTests()
		{
			sequence = new GameObject("Sequence").AddComponent<TrackerSequence>();
			Set(sequence, "_navigationMark", Mark());
			Set(sequence, "_useUpdateLoop", true);
			Set(sequence, "_showArrowDirection", false);
		}

		/// <summary>
		/// A step of the sequence: go within radius of position, at the levels given.
		/// </summary>
		GoToAreaStep Step(string name, Vector3 position, int minLevel = 0, int maxLevel = 3)
		{
			GoToAreaStep step = Child(name, sequence.transform, typeof(GoToAreaStep)).GetComponent<GoToAreaStep>();
			step.transform.position = position;
			step.validationRadius = 0.8f;
			step.directionsData.baseDirections.UpdateBaseText("Allez à " + name);
			Set(step, "_stepName", name);
			Set(step, "_minLevel", minLevel);
			Set(step, "_maxLevel", maxLevel);
			return step;
		}

		/// <summary>
		/// The directions the step's panel shows, or null while it is hidden.
		/// </summary>
		static string Directions()
		{
			UIDirections panel = Object.FindObjectOfType<UIDirections>();
			return panel != null ? Get<RichText>(panel, "_directions").text : null;
		}

		/// <summary>
		/// The anomaly search (one anomaly far behind) whose levelSequence is the sequence, at the
		/// user level given; launched.
		/// </summary>
		void Launch(int level = 1)
		{
			Elements(Anomaly("Loin", new Vector3(0, 1, -20)));
			ErrorActivitySettings settings = AnomalySettings(1);
			settings.userLevel = level;
			Settings(settings, "Anomalies/guide.json");
			ErrorActivity activity = Anomalies();
			activity.levelSequence = sequence;
			activity.gameObject.SetActive(true);
			manager = Manager(SettingsCanvas(), activity);
			manager.messageBox = messageBox = MessageBox();
			manager.gameObject.SetActive(true);
			PlayerLoop.Step(2);
			manager.LoadActivityWithID((int)ID.Activity01);
		}

		[Fact]
		public void J9_TheStepsAreShownOneByOneAndPassedByWalkingThenTheSequenceIsSaved()
		{
			GoToAreaStep first = Step("Porte", new Vector3(0, 0, 1.6f));
			GoToAreaStep second = Step("Armoire", new Vector3(0, 0, 3.2f));

			Launch();
			PlayerLoop.Step(60);

			Assert.True(sequence.started);
			Assert.Same(first, sequence.currentStep);
			Assert.Equal("Allez à Porte", Directions());
			Assert.Equal("Porte: Allez à Porte", Shown(messageBox));
			string logFolder = logs;

			Walk(40);
			PlayerLoop.Step(30);
			Assert.Same(second, sequence.currentStep);
			Assert.Equal("Allez à Armoire", Directions());
			Walk(40);
			PlayerLoop.Step(30);

			Assert.False(sequence.started);
			Assert.Contains(TrackerSequenceBase.SEQUENCE_FINISHED, messages);
			JSONNode level = Tracker(logFolder)[0]["level"];
			Assert.Equal(1, level["level"].AsInt);
			Assert.True(level["isMainLevel"].AsBool);
			Assert.Equal(new[] { "Porte", "Armoire" }, Names(level));
			Assert.True(level["steps"][0]["stepDone"].AsBool && level["steps"][1]["stepDone"].AsBool);
			Assert.True(File.Exists(Path.Combine(logFolder, "statistics.json")));
		}

		/// <summary>
		/// The levels of tracker.json of the session's Logs folder.
		/// </summary>
		static JSONNode Tracker(string logFolder)
		{
			return JSONNode.Parse(File.ReadAllText(Path.Combine(logFolder, "tracker.json")))["sequenceData"]["levels"];
		}

		static string[] Names(JSONNode level)
		{
			JSONNode steps = level["steps"];
			return Enumerable.Range(0, steps.count).Select(i => (string)steps[i]["stepName"]).ToArray();
		}

		[Fact]
		public void J9_ALevelRunsItsStepsAndRaisingItStartsTheStepAtTheSamePlaceOfTheNewLevel()
		{
			Step("Porte", new Vector3(0, 0, 2));
			GoToAreaStep badge = Step("Badge", new Vector3(3, 0, 2), 2, 3);
			GoToAreaStep desk = Step("Bureau", new Vector3(-3, 0, 2));
			Launch(1);
			PlayerLoop.Step(2);
			string logFolder = logs;

			MoveTo(new Vector3(0, 0, 2));
			PlayerLoop.Step(30);
			Assert.Same(desk, sequence.currentStep);
			Assert.Equal("Allez à Bureau", Directions());

			// A harder level: its second step is the badge, which now starts.
			sequence.IncreaseLevel();

			Assert.Same(badge, sequence.currentStep);
			Assert.Equal("Allez à Badge", Directions());
			Assert.Equal("Badge: Allez à Badge", Shown(messageBox));
			MoveTo(new Vector3(3, 0, 2));
			PlayerLoop.Step(30);
			// The level has one more step than the first: the desk is still to do.
			Assert.True(sequence.started);
			Assert.Same(desk, sequence.currentStep);
			MoveTo(new Vector3(-3, 0, 2));
			PlayerLoop.Step(30);

			Assert.False(sequence.started);
			JSONNode levels = Tracker(logFolder);
			Assert.Equal(2, levels.count);
			Assert.Equal(new[] { "Porte", "Bureau" }, Names(levels[0]["level"]));
			Assert.Equal(new[] { "Porte", "Badge", "Bureau" }, Names(levels[1]["level"]));
			Assert.False(levels[1]["level"]["isMainLevel"].AsBool);
			Assert.True(levels[1]["level"]["steps"][1]["stepDone"].AsBool);
		}

		[Fact]
		public void J9_StepsOfLevelsOneToThreeRunAtLevelThree()
		{
			GoToAreaStep door = Step("Porte", new Vector3(0, 0, 2), 1, 3);
			Step("Armoire", new Vector3(0, 0, 4), 1, 3);
			Launch(3);
			PlayerLoop.Step(30);

			Assert.True(sequence.started);
			Assert.Same(door, sequence.currentStep);
			Assert.Equal("Allez à Porte", Directions());
		}

		/// <summary>
		/// A step asks the tracker to go back ("tracker_back", as a step whose objects are all
		/// gone does).
		/// </summary>
		[Fact]
		public void J9_GoingBackFromTheFirstStepKeepsIt()
		{
			GoToAreaStep first = Step("Porte", new Vector3(0, 0, 2));
			Step("Armoire", new Vector3(0, 0, 4));
			Launch();
			PlayerLoop.Step(30);

			NotifyManager.SendMessage(first, Message.TRACKER_REQUEST_STEP_BACK);
			PlayerLoop.Step(30);

			Assert.True(sequence.started);
			Assert.Same(first, sequence.currentStep);
			Assert.Equal("Allez à Porte", Directions());
		}

		[Fact]
		public void J9_GoingBackOverASkippedStepStartsTheStepBeforeIt()
		{
			GoToAreaStep door = Step("Porte", new Vector3(0, 0, 2));
			Step("Badge", new Vector3(3, 0, 2)).SkipThisStep();
			GoToAreaStep desk = Step("Bureau", new Vector3(-3, 0, 2));
			Launch();
			PlayerLoop.Step(2);
			MoveTo(new Vector3(0, 0, 2));
			PlayerLoop.Step(30);
			Assert.Same(desk, sequence.currentStep);

			NotifyManager.SendMessage(desk, Message.TRACKER_REQUEST_STEP_BACK);

			Assert.Same(door, sequence.currentStep);
			Assert.Equal("Allez à Porte", Directions());
		}

		[Fact]
		public void J9_ADestroyedSequenceNoLongerDrawsItsMarkWhenTheMessageBoxShowsAText()
		{
			Step("Porte", new Vector3(0, 0, 2));
			Launch();
			PlayerLoop.Step(60);
			NavigationMark mark = Get<NavigationMark>(sequence, "_navigationMark");
			Assert.True(mark.active);

			Object.Destroy(sequence.gameObject);
			mark.Hide();
			PlayerLoop.Step(2);
			messageBox.ShowMessageBox("La salle est fermée", "Info");
			PlayerLoop.Step(60);

			Assert.Equal("Info: La salle est fermée", Shown(messageBox));
			Assert.False(mark.active);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void J9_ATutorialSequenceStartsOnlyWhenTheSettingsAskForIt(bool useTutorial)
		{
			sequence.type = TrackerSequenceBase.Type.tutorial;
			Step("Porte", new Vector3(0, 0, 2));
			Elements(Anomaly("Loin", new Vector3(0, 1, -20)));
			ErrorActivitySettings settings = AnomalySettings(1);
			settings.useTutorial = useTutorial;
			Settings(settings, "Anomalies/guide.json");
			ErrorActivity activity = Anomalies();
			activity.levelSequence = sequence;
			activity.gameObject.SetActive(true);
			manager = Manager(SettingsCanvas(), activity);
			manager.messageBox = MessageBox();
			manager.gameObject.SetActive(true);
			PlayerLoop.Step(2);

			manager.LoadActivityWithID((int)ID.Activity01);

			Assert.True(manager.activityStarted);
			Assert.Equal(useTutorial, sequence.started);
		}

		/// <summary>
		/// The part a step's tooltip points at for a face button, on the cave rig (whose wands
		/// have no A, B, X or Y part): the controller data is made as ControllerDataInstances
		/// makes it.
		/// </summary>
		[Fact]
		public void J9_OnTheCaveRigTheTooltipOfAFaceButtonGoesToTheRightHand()
		{
			World.Start(XRUser.Cave);
			PlayerLoop.Step(2);
			ControllerData data = new GameObject("CaveControllerData", typeof(ControllerData)).GetComponent<ControllerData>();
			data.userType = ControllerData.UserType.cave;
			data.Init(user);

			Assert.Same(user.rightHand.transform, data.GetFirstButtonInstance(ButtonID.A, Side.left));
		}

		/// <summary>
		/// A step that passes when the object held is let go ("snapping_release_object", sent by
		/// the snapping device).
		/// </summary>
		[Fact]
		public void J9_AReleaseStepPassesWhenTheHeldObjectIsLetGo()
		{
			GameObject box = Movable("Caisse", new Vector3(0.3f, 1.4f, 1.2f));
			GenericStep release = Child("Poser", sequence.transform, typeof(GenericStep), typeof(ReleaseObjectStepSettings)).GetComponent<GenericStep>();
			release.GetComponent<ReleaseObjectStepSettings>().movingObject = box.transform;
			release.stepSettings = release.GetComponent<ReleaseObjectStepSettings>();
			Set(release, "_stepName", "Poser la caisse");
			Step("Sortie", new Vector3(0, 0, -3));
			Launch();
			PlayerLoop.Step(2);

			Take(box);
			Assert.IsType<DeviceSnapping>(user.rightDevice);
			PlayerLoop.Step(30);
			Assert.Same(release, sequence.currentStep);

			// R held lets go of the object where it is.
			InputState.SetKey(KeyCode.R, true);
			PlayerLoop.Step(60);
			InputState.SetKey(KeyCode.R, false);
			PlayerLoop.Step(30);

			Assert.Contains("snapping_release_object", messages);
			Assert.Equal("Sortie", sequence.currentStep.name);
		}
	}
}
