/*
 * Builds a tablet with a clock application and drives its home menu and title bar. A home button
 * opens its application, and the title bar then shows the application's name, hides the date and
 * offers a Home button that goes back. Further tests cover a home button with no application,
 * locking applications one at a time or all at once with exceptions, the clock updating only while
 * open, and the directions application staying hidden without an activity. Each test starts from
 * TabletScene.Start and steps a frame so the UI's start-up code runs before any click.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Jobs B2 and B7: the tablet's home screen opens its applications, the title bar names the
	/// open one and takes the user home; the clock application.
	/// </summary>
	public class HomeTests
	{
		/// <summary>
		/// Returns a tablet with one clock application named Horloge whose hour text is built under
		/// it. The frame step lets the home menu build a button for it at index 0.
		/// </summary>
		static TabletScene Tablet(out TabletTimeApplication clock)
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			clock = tablet.AddApplication<TabletTimeApplication>("Horloge");
			clock.hourText = TabletScene.Text("Hour", clock.transform);
			PlayerLoop.Step();
			return tablet;
		}

		/// <summary>
		/// Home-menu children follow the order in which applications were added, so index 0 is the
		/// first one added.
		/// </summary>
		static Button HomeButton(TabletScene tablet, int index = 0)
		{
			return tablet.homeMenu.GetChild(index).GetComponent<Button>();
		}

		[Fact]
		public void B2_AClickOnAHomeButtonOpensItsApplicationAndTheTitleBarHomeButtonClosesIt()
		{
			TabletTimeApplication clock;
			TabletScene tablet = Tablet(out clock);
			tablet.Hold(Side.Left);
			var messages = new List<string>();
			// Records every message name sent through NotifyManager so the test can check that the
			// application change is announced.
			NotifyManager.instance.OnMessage += (sender, message, parameters) => messages.Add(message);
			Assert.False(clock.gameObject.activeSelf);
			// The button's name is built from a prefix and the application's name.
			Assert.Equal("HOME_BUTTON-Horloge", HomeButton(tablet).name);
			Assert.True(tablet.titleBar.dateText.gameObject.activeSelf);

			TabletScene.Click(HomeButton(tablet));
			Assert.True(clock.gameObject.activeSelf);
			Assert.Same(clock, tablet.ui.currentApplication);
			Assert.Contains("ui_application_changed", messages);
			Assert.Equal("Horloge", tablet.titleBar.titleText.text);
			Assert.False(tablet.titleBar.dateText.gameObject.activeSelf);
			Assert.False(tablet.titleBar.backButton.activeSelf);

			// The title bar's Home child is found by name; after the click the Home child hides
			// itself and the application closes.
			TabletScene.Click(tablet.titleBar.transform.Find("Home"));
			Assert.False(clock.gameObject.activeSelf);
			Assert.Null(tablet.ui.currentApplication);
			Assert.Equal("", tablet.titleBar.titleText.text);
			Assert.True(tablet.titleBar.dateText.gameObject.activeSelf);
			Assert.False(tablet.titleBar.transform.Find("Home").gameObject.activeSelf);
		}

		[Fact]
		public void B7_TheClockShowsTheTimeOnlyWhileItsApplicationIsOpen()
		{
			TabletTimeApplication clock;
			TabletScene tablet = Tablet(out clock);

			// onClick is invoked directly rather than through a pointer click, so the tablet does
			// not need to be held here.
			HomeButton(tablet).onClick.Invoke();
			PlayerLoop.Step();
			// Once open, the clock fills the hour text as hh:mm:ss, with two digits for each part.
			Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d$"), clock.hourText.text);

			// After going home, the text is blanked and the object is forced active. A blank text
			// after a frame shows the clock writes only while it is the open application.
			tablet.ui.GoToHome();
			clock.hourText.text = "";
			clock.gameObject.SetActive(true);
			PlayerLoop.Step();
			Assert.Equal("", clock.hourText.text);
		}

		[Fact]
		public void AHomeButtonWithoutApplicationIsDisabledAndHidden()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			// A null application gives a button named NO_APP that can't be clicked and isn't
			// shown, and it adds nothing to the tablet's applications.
			UIHomeMenuButton button = tablet.AddHomeButton(null);
			PlayerLoop.Step();

			Assert.Equal("NO_APP", button.name);
			Assert.False(button.GetComponent<Button>().interactable);
			Assert.False(button.gameObject.activeSelf);
			Assert.Empty(tablet.ui.GetApplications<TabletTimeApplication>());
		}

		[Fact]
		public void ALockedApplicationTakesNoClickUntilUnlocked()
		{
			TabletTimeApplication clock;
			TabletScene tablet = Tablet(out clock);
			tablet.Hold(Side.Left);

			// hide: false keeps the button visible, so the click reaches a locked button that must
			// not open the clock.
			tablet.ui.LockApplication(clock, hide: false);
			TabletScene.Click(HomeButton(tablet));
			Assert.False(clock.gameObject.activeSelf);

			// Unlocking works by application type, which here matches the clock.
			tablet.ui.UnlockApplication(typeof(TabletTimeApplication));
			TabletScene.Click(HomeButton(tablet));
			Assert.True(clock.gameObject.activeSelf);
		}

		[Fact]
		public void LockingAllApplicationsHidesTheirButtonsButTheExceptions()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			var clock = tablet.AddApplication<TabletTimeApplication>("Horloge");
			// Two applications of the same type are told apart by the name passed to
			// GetApplication.
			var chrono = tablet.AddApplication<TabletTimeApplication>("Chrono");
			PlayerLoop.Step();
			Assert.Same(chrono, tablet.ui.GetApplication<TabletTimeApplication>("Chrono"));

			// Locking all with hiding turned on spares the clock given as the exception, so only
			// its button, index 0, stays shown.
			tablet.ui.LockAllApplications(true, clock);

			Assert.True(HomeButton(tablet, 0).gameObject.activeSelf);
			Assert.False(HomeButton(tablet, 1).gameObject.activeSelf);
		}

		/// <summary>
		/// Job B8 (directions) belongs to part 005 and needs an activity; this is its hook in the
		/// tablet only.
		/// </summary>
		[Fact]
		public void WithoutAnActivityTheDirectionsApplicationOffersNoButton()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			// The directions object is built inactive so its fields are set before it wakes, and
			// it is activated afterwards.
			GameObject go = TabletScene.UI("Directions", tablet.applications);
			go.SetActive(false);
			var directions = go.AddComponent<TabletDirectionsApplication>();
			directions.textDirections = TabletScene.UI("Text", go.transform, typeof(ZALRAZO.Unity.TextMeshProUGUI_Wrapper)).transform;
			directions.titleDirectionsButton = TabletScene.Button("Directions", tablet.titleBar.transform).gameObject;
			go.SetActive(true);
			// The tablet UI's private field is set by name so the UI holds this directions
			// application.
			TabletScene.Set(tablet.ui, "_directionsApplication", directions);
			PlayerLoop.Step();

			// Without an activity, start-up still completes but leaves both the application and
			// its title-bar button hidden.
			Assert.True(directions.data.initDone);
			Assert.False(directions.gameObject.activeSelf);
			Assert.False(directions.titleDirectionsButton.activeSelf);
		}
	}
}
