/*
 * Start builds an anomaly search with a single far anomaly and a message box, then runs the
 * manager for two frames; both tests call it first. The J3 test steps frames past a warning, the
 * time limit and the extra time, reading the popup text at each stage, and the activity ends only
 * when OK is clicked. The J8 test puts a TimeClock in the scene and checks that its validation UI
 * opens only while an activity runs.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J3 (the time limit with its warnings) and J8 (the end clock): both end the activity.
	/// </summary>
	public class TimeTests : ActivityTest
	{
		/// <summary>
		/// Both fields are set by Start and read by the tests afterwards.
		/// </summary>
		ActivityManager manager;
		TabletMessageBoxPopup messageBox;

		/// <summary>
		/// The anomaly search with the settings given (one anomaly behind the user); started.
		/// </summary>
		void Start(ErrorActivitySettings settings)
		{
			Elements(Anomaly("Loin", new Vector3(0, 1, -20)));
			Settings(settings, "Anomalies/chrono.json");
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			manager = Manager(SettingsCanvas(), activity);
			manager.messageBox = messageBox = MessageBox();
			manager.gameObject.SetActive(true);
			PlayerLoop.Step(2);
		}

		[Fact]
		public void J3_AWarningTheEndOfTheTimeAndOfTheExtraTimeAreShownThenOkEndsTheActivity()
		{
			ErrorActivitySettings settings = AnomalySettings(1);
			// Warning at 1 s, limit at 2 s, one extra second. The frame counts below straddle
			// these times: nothing after 40 frames, the warning after 60, the limit after 110, the
			// end of the extra time after 160.
			settings.settingsTime.useTime = true;
			settings.settingsTime.firstWarningTime = 1;
			settings.settingsTime.timeLimit = 2;
			settings.settingsTime.additionnalTime = 1;
			Start(settings);
			InstallReportScript();
			manager.LoadActivityWithID((int)ID.Activity01);
			// The session folder is kept now, and the HTML report is looked for there once the
			// activity ends.
			string folder = session;

			PlayerLoop.Step(40);
			Assert.Null(Shown(messageBox));
			PlayerLoop.Step(20);
			Assert.Equal("Temps restant: Il vous reste encore 1 secondes", Shown(messageBox));
			PlayerLoop.Step(50);
			Assert.Equal("Temps écoulé: Temps limite écoulé!\r\nDu temps supplémentaire vous a été accordé : +1 secondes", Shown(messageBox));
			// Navigation stays free during the extra time and is locked once that time has run
			// out.
			Assert.False(user.activeNavigation.locked);
			PlayerLoop.Step(50);
			Assert.Equal("Temps écoulé: Temps additionnel écoulé!\r\nRéessayez ou baissez la difficulté", Shown(messageBox));
			Assert.True(user.activeNavigation.locked);
			// Running out of time alone does not finish the activity; the OK click does.
			Assert.DoesNotContain("activity_finished", messages);

			Get<Button>(messageBox, "_ok").onClick.Invoke();

			Assert.Contains("activity_finished", messages);
			Assert.Contains("Gestion du temps: Fail", File.ReadAllText(Path.Combine(folder, "Rapport_Anomalies.html")));
		}

		[Fact]
		public void J8_TheClockAsksToEndOnlyDuringAnActivityAndYesEndsIt()
		{
			Start(AnomalySettings(1));
			GameObject clockObject = new GameObject("Pointeuse", typeof(BoxCollider));
			clockObject.transform.position = new Vector3(0.5f, 1.4f, 1.2f);
			clockObject.GetComponent<BoxCollider>().size = Vector3.one * 0.3f;
			// The object is made inactive before TimeClock is added, so its validationUI is set
			// before the component is enabled.
			clockObject.SetActive(false);
			TimeClock clock = clockObject.AddComponent<TimeClock>();
			clock.validationUI = UI("Valider", clockObject.transform).transform;
			Button yes = Button("Oui", clock.validationUI);
			yes.onClick.AddListener(clock.OnClickYES);
			clockObject.SetActive(true);
			PlayerLoop.Step(60);
			// A zero scale means the validation UI is closed.
			Assert.Equal(Vector3.zero, clock.validationUI.localScale);

			// No activity yet: the click does nothing.
			Aim(clockObject.transform.position);
			Click();
			PlayerLoop.Step(60);
			Assert.Equal(Vector3.zero, clock.validationUI.localScale);

			manager.LoadActivityWithID((int)ID.Activity01);
			// The pointer is moved off the clock for two frames before it is aimed at the clock
			// again.
			InputState.mousePosition = new Vector3(960, 1000, 0);
			PlayerLoop.Step(2);
			Aim(clockObject.transform.position);
			Click();
			PlayerLoop.Step(60);
			// While an activity runs, the same click opens the UI to full scale.
			Assert.Equal(Vector3.one, clock.validationUI.localScale);

			yes.onClick.Invoke();

			Assert.Contains("activity_finished", messages);
		}
	}
}
