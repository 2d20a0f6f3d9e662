/*
 * Covers three screens, each assembled by hand from test helpers. The J17 test reads the labels of
 * a details row, then calls the manager's UpdateActivitiesFile by name and expects the row to read
 * "Vide" once the window is shown again. The J20 test wires a directions application into a
 * tablet, opens it from the title bar and counts each opening on the manager. The J21 test drives
 * the file browser in a temporary folder: file mask filtering, the folder kept in PlayerPrefs, and
 * the name required in save mode.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J17 (the activity details screen), J20 (the tablet's directions application) and J21 (the
	/// advanced file browser).
	/// </summary>
	public class ScreensTests : ActivityTest
	{
		[Fact]
		public void J17_TheDetailsShowTheActiveFileOfEachActivityOrVide()
		{
			Elements();
			ErrorActivitySettings settings = AnomalySettings(1);
			// fileName is what the row shows as the settings name, and the relative path given to
			// Settings is what it shows as the path.
			settings.fileName = "Visite du lundi";
			Settings(settings, "Common/Anomalies/visite.json");
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			UISettingsCanvas canvas = SettingsCanvas();
			ActivityManager manager = Manager(canvas, activity);
			manager.gameObject.SetActive(true);
			PlayerLoop.Step();
			// The row is the first UIActivityDetailsItem under the canvas's _detailsScreen, and
			// the same row object is checked again at the end.
			UIActivityDetailsScreen details = Get<UIActivityDetailsScreen>(canvas, "_detailsScreen");
			UIActivityDetailsItem row = details.GetComponentInChildren<UIActivityDetailsItem>();

			Assert.Equal("Recherche d'anomalies: ", Get<Text>(row, "_activityName").text);
			Assert.Equal("Visite du lundi", Get<Text>(row, "_activitySettingsName").text);
			Assert.Equal("Common/Anomalies/visite.json", Get<Text>(row, "_settingsPath").text);
			Assert.Equal("Default", Get<Text>(row, "_settingsAuthor").text);
			// Only the current year is looked for, so the check does not depend on the date
			// format.
			Assert.Contains(System.DateTime.Now.Year.ToString(), Get<Text>(row, "_settingsDate").text);

			// The activity's file is no longer the active one: the row says so when shown again.
			Call(manager, "UpdateActivitiesFile", Path.Combine(activities, "Common/Anomalies/visite.json"), true);
			// The row is read again only after the window is shown anew.
			details.GetComponent<UIWindow>().Show();

			Assert.Equal("Vide", Get<Text>(row, "_activitySettingsName").text);
			Assert.Equal(string.Empty, Get<Text>(row, "_settingsPath").text);
		}

		[Fact]
		public void J20_TheTabletShowsTheDirectionsOfTheActivityAndCountsEachLook()
		{
			Elements(Anomaly("Loin", new Vector3(0, 1, -20)));
			ErrorActivitySettings settings = AnomalySettings(1);
			settings.settingsDirections = "Repérez les fuites de l'atelier";
			Settings(settings, "Anomalies/visite.json");
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			ActivityManager manager = Manager(SettingsCanvas(), activity);
			TabletMessageBoxPopup box;
			TabletBehaviour tablet = Tablet(new Vector3(0.5f, 1.2f, 1), out box);
			manager.messageBox = box;
			UITablet ui = tablet.ui;
			// The application is assembled part by part: a text panel, a movie player with its
			// audio source, raw image and play/pause image, and an images container.
			TabletDirectionsApplication app = UI("Consignes", ui.applicationParent, typeof(TabletDirectionsApplication)).GetComponent<TabletDirectionsApplication>();
			Set(app.data, "name", "Consignes");
			app.textDirectionsGameObject = UI("TextPanel", app.transform);
			app.textDirections = UI("Text", app.textDirectionsGameObject.transform, typeof(TextMeshProUGUI_Wrapper)).transform;
			GameObject movie = UI("Movie", app.transform, typeof(AudioSource), typeof(RawImage));
			app.movieDirections = movie.AddComponent<MoviePlayer>();
			app.movieDirections.audioSource = movie.GetComponent<AudioSource>();
			app.movieDirections.rawImage = movie.GetComponent<RawImage>();
			Set(app.movieDirections, "_playPauseImage", UI("PlayPause", movie.transform, typeof(Image)).GetComponent<Image>());
			app.imagesDirections = UI("Images", app.transform);
			Button title = Button("ConsignesButton", ui.uiTopTitleBar.transform);
			// The title bar button is the way in. The application hides this button while it is
			// open, and it is expected back after HideApplication.
			title.onClick.AddListener(app.ShowDirectionsFromTopPanel);
			app.titleDirectionsButton = title.gameObject;
			app.activityManager = manager;
			Set(ui, "_directionsApplication", app);
			manager.gameObject.SetActive(true);
			PlayerLoop.Step(2);
			Assert.True(title.gameObject.activeSelf);
			// The activity is loaded after the button is already active, so the directions text
			// comes from these settings.
			manager.LoadActivityWithID((int)ID.Activity01);

			title.onClick.Invoke();

			Assert.True(app.gameObject.activeSelf);
			Assert.Equal("Repérez les fuites de l'atelier", app.textDirections.GetComponent<ITextMeshProUGUI_Wrapper>().text);
			Assert.False(title.gameObject.activeSelf);
			// directionsAccess goes up once per opening: 1 after the first click, 2 after the
			// reopening below.
			Assert.Equal(1, manager.directionsAccess);

			app.HideApplication();
			Assert.True(title.gameObject.activeSelf);
			title.onClick.Invoke();
			Assert.Equal(2, manager.directionsAccess);
		}

		[Fact]
		public void J21_TheBrowserListsFoldersAndMaskedFilesRemembersTheFolderAndNeedsANameToSave()
		{
			// Of the three files in Sessions, the mask set below lets only a.json and b.ppd
			// through.
			string root = World.TempFolder();
			Directory.CreateDirectory(Path.Combine(root, "Sessions"));
			foreach (string name in new[] { "a.json", "b.ppd", "c.txt" })
				File.WriteAllText(Path.Combine(root, "Sessions", name), "{}");
			UIAdvancedFileBrowser browser = Browser();
			Assert.True(browser.drivesContent.childCount > 0);
			UIWindow window = browser.GetComponent<UIWindow>();
			// The remembered path makes the browser open at this root, where the only row is the
			// Sessions folder.
			PlayerPrefs.SetString(UIAdvancedFileBrowser.__PREFS_PATH_KEY, root);

			browser.fileMask = "*.json|*.ppd";
			window.Show(true);
			string[] Rows() => browser.content.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
			Assert.Equal(new[] { "Sessions" }, Rows());
			browser.content.GetComponentInChildren<Button>().onClick.Invoke();
			Assert.Equal(new[] { "a.json", "b.ppd" }, Rows().OrderBy(n => n).ToArray());
			// Clicking the b.ppd row makes it the current file.
			browser.content.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == "b.ppd").onClick.Invoke();
			// Backslashes become slashes so the comparison holds whichever separator the browser
			// uses.
			Assert.Equal(Path.Combine(root, "Sessions", "b.ppd"), browser.currentFilepath.Replace('\\', '/'));
			window.Hide(true);

			// After Hide(true) the key holds the Sessions folder, not the root the browser opened
			// at.
			Assert.Equal(Path.Combine(root, "Sessions"), PlayerPrefs.GetString(UIAdvancedFileBrowser.__PREFS_PATH_KEY).Replace('\\', '/'));

			// In save mode OK waits for a name; characters a file name can't hold are dropped.
			browser.isSave = true;
			window.Show(true);
			// In save mode the browser reopens in the remembered Sessions folder.
			Assert.Equal(Path.Combine(root, "Sessions"), browser.path.Replace('\\', '/'));
			Assert.False(browser.okButton.interactable);
			// The trailing slash can't be part of a file name, so the field is expected to read
			// "rapport", and OK is enabled now that a name exists.
			browser.OnEditSaveInputField("rapport/");
			Assert.True(browser.okButton.interactable);
			Assert.Equal("rapport", browser.saveFileName.text);
			window.Hide(false);
			// Hiding with false is expected to leave save mode.
			Assert.False(browser.isSave);
		}
	}
}
