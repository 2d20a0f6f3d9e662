/*
 * Builds an activity launcher with its score container, score and firework prefabs and information
 * panel. It adds one screen per activity, each with a lock, five star slots, a header, a body and
 * a play button, and steps the loop so the screens power on. The tests check that scores in
 * activityData.json lock or unlock screens by their needed activity and score, and that star slots
 * are scaled to the last score. They also check that SetScore records a score that a fresh
 * ActivityData reads back, and that play shuts every screen before raising the click event. A
 * score for an activity with no screen must not stop later scores from being recorded.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J13: the launcher's activity screens power on, lock or unlock from the scores kept in
	/// activityData.json, show the stars of the last score, record a new score with its animation,
	/// and launch their activity from the play button.
	/// </summary>
	public class LauncherTests : ActivityTest
	{
		/// <summary>
		/// Built inactive in the constructor, so each test adds its screens before the launcher's
		/// first update.
		/// </summary>
		readonly ActivityLauncher launcher;

		public LauncherTests()
		{
			GameObject go = new GameObject("Launcher");
			go.SetActive(false);
			launcher = go.AddComponent<ActivityLauncher>();
			launcher.scoreContainer = Child("Scores", go.transform).AddComponent<DistributeTransform>();
			GameObject prefabs = Off("LauncherPrefabs", null);
			launcher.scorePrefab = Child("Score", prefabs.transform, typeof(ScoreAnimation));
			launcher.fireworkPrefab = Child("Firework", prefabs.transform);
			Child("Particles", launcher.fireworkPrefab.transform, typeof(ParticleSystem));
			launcher.informationPanel = Child("Information", go.transform).transform;
		}

		/// <summary>
		/// A screen of the launcher for activity id, unlocked by a score of the activity needed.
		/// </summary>
		UIActivity Screen(ID id, ID needed, int scoreNeeded, float x)
		{
			// Each screen sits in its own frame moved along x; play later scales these frames, not
			// the screens, to zero.
			Transform frame = Child("Frame" + id, launcher.transform).transform;
			frame.localPosition = new Vector3(x, 0, 0);
			GameObject go = UI("Screen", frame, typeof(TargetDefaultEvent));
			UIActivity screen = go.AddComponent<UIActivity>();
			screen.id = id;
			screen.activityNeeded = needed;
			screen.scoreNeeded = scoreNeeded;
			screen.maxScore = 5;
			screen.canvas = UI("Canvas", go.transform, typeof(Canvas), typeof(Image)).GetComponent<Canvas>();
			((RectTransform)screen.canvas.transform).sizeDelta = new Vector2(300, 400);
			screen.background = UI("Background", screen.canvas.transform, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
			screen.lockScreen = UI("Lock", screen.canvas.transform, typeof(Image)).GetComponent<Image>();
			screen.scoreContainer = (RectTransform)UI("Stars", screen.canvas.transform).transform;
			GameObject star = UI("StarSlot", Off("StarPrefab", null).transform, typeof(UIStarSlot));
			UI("Star", star.transform);
			screen.scorePrefab = star;
			screen.header = new UIActivity.Header
			{
				container = (RectTransform)UI("Header", screen.canvas.transform).transform,
				text = Text("Title", screen.canvas.transform),
				number = Text("Number", screen.canvas.transform),
				circle = UI("Circle", screen.canvas.transform, typeof(Image)).GetComponent<Image>(),
			};
			screen.description = new UIActivity.Body
			{
				container = (RectTransform)UI("Description", screen.canvas.transform).transform,
				text = Text("Text", screen.canvas.transform),
			};
			UI("Help", screen.description.container, typeof(TextMeshProUGUI_Wrapper));
			UI("Play", screen.canvas.transform, typeof(Image), typeof(UIActivityButton)).GetComponent<UIActivityButton>().type = UIActivityButton.Type.Play;
			// Only a screen without a needed activity is unlocked up front; the others are left to
			// the launcher, which compares the needed activity's score with scoreNeeded.
			if (needed == ID.None)
			{
				screen.locked = false;
				Set(screen, "forceLock", false);
			}
			return screen;
		}

		static float Scale(UIStarSlot slot)
		{
			return slot.transform.GetChild(0).localScale.x;
		}

		[Fact]
		public void J13_ScoresUnlockScreensShowStarsAreRecordedAndPlayLaunches()
		{
			// Activity01 has a score of 3 before the start: the second screen needs 2 from it and
			// unlocks, while the third needs 1 from Activity02, which has no score yet, and stays
			// locked.
			ActivityData.instance.RecordActivity(ID.Activity01, 3);
			UIActivity first = Screen(ID.Activity01, ID.None, 0, -1);
			UIActivity second = Screen(ID.Activity02, ID.Activity01, 2, 0);
			UIActivity third = Screen(ID.Activity03, ID.Activity02, 1, 1);
			launcher.gameObject.SetActive(true);
			PlayerLoop.Step(160);

			Assert.False(first.locked);
			Assert.False(second.locked);
			Assert.True(third.locked);
			// Three of the five star slots are at full scale, one per point of the last score.
			Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f }, first.starSlots.Select(Scale).ToArray());
			Assert.Equal(0, second.score);

			// A score of 2 at the second activity: the stars fly to its screen, the third unlocks.
			launcher.SetScore(ID.Activity02, 2);
			PlayerLoop.Step(250);

			Assert.Equal(new[] { 1f, 1f, 0f, 0f, 0f }, second.starSlots.Select(Scale).ToArray());
			Assert.False(third.locked);
			Assert.True(File.Exists(ActivityData.filePath));
			// A new run reads the scores back.
			Static(typeof(ActivityData), "_instance", null);
			Assert.Equal(2, ActivityData.instance.GetLast(ID.Activity02).score);
			Assert.Equal(3, ActivityData.instance.GetBestScore(ID.Activity01).score);

			// Play on the second screen: every screen goes out, then the activity is asked for.
			int played = 0;
			second.OnPlayButtonClick.AddListener(() => played++);
			UnityEngine.StandIn.UIInput.Click(second.GetComponentInChildren<UIActivityButton>().gameObject);
			// The click disables every screen at once, but the listener only runs after the steps
			// that follow.
			Assert.False(first.enabled);
			Assert.False(first.GetComponent<IActivable>().active);
			Assert.Equal(0, played);
			PlayerLoop.Step(200);

			Assert.Equal(1, played);
			Assert.Equal(Vector3.zero, first.transform.parent.localScale);
			Assert.Equal(Vector3.zero, second.transform.parent.localScale);
		}

		[Fact]
		public void J13_AScoreOfAnActivityWithoutAScreenDoesNotDropTheNextScores()
		{
			Screen(ID.Activity01, ID.None, 0, 0);
			launcher.gameObject.SetActive(true);
			PlayerLoop.Step(160);

			// Activity02 has no screen here; the later Activity01 score must still be recorded.
			launcher.SetScore(ID.Activity02, 4);
			PlayerLoop.Step(250);
			launcher.SetScore(ID.Activity01, 3);

			Assert.Equal(3, ActivityData.instance.GetLast(ID.Activity01).score);
		}
	}
}
