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
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J18: the scene's state (the snapping objects the user moved) saved as a session of a
	/// save file in the user's Saves folder, and a session loaded back, from the list or from a
	/// file picked elsewhere.
	/// </summary>
	public class SceneStateTests : ActivityTest
	{
		readonly GameObject box;
		readonly SceneStateScreenSave screen;

		static GameObject Labels(string name, Transform parent, int count)
		{
			GameObject go = UI(name, parent);
			for (int i = 0; i < count; i++)
				UI("Label" + i, go.transform, typeof(TextMeshProUGUI_Wrapper));
			return go;
		}

		static GameObject ListButton(string name)
		{
			GameObject go = UI(name, Off(name + "Prefab", null).transform, typeof(Image), typeof(Button));
			UI("Label", go.transform, typeof(TextMeshProUGUI_Wrapper));
			return go;
		}

		/// <summary>
		/// A box placed in the scene on a table (no distributor), and the scene-state screen of the settings
		/// (its base, files and sessions pages with their labels, list buttons and browser).
		/// </summary>
		public SceneStateTests()
		{
			box = Movable("Caisse", new Vector3(0.5f, 1.5f, 1.5f));
			Pool(box);
			Table();
			GameObject go = UI("SceneState", null, typeof(UIWindow));
			go.SetActive(false);
			screen = go.AddComponent<SceneStateScreenSave>();
			Set(screen, "_details", UI("Details", go.transform));
			Set(screen, "_savedText", Text("Saved", go.transform));
			GameObject background = UI("Base", go.transform);
			Labels("Labels", background.transform, 6);
			Set(screen, "_backgroundBase", background);
			GameObject files = UI("Files", go.transform), sessions = UI("Sessions", go.transform);
			Set(screen, "_loadScreenFiles", files);
			Set(screen, "_loadScreenFilesContent", UI("Content", files.transform).transform);
			Set(screen, "_loadScreenSessions", sessions);
			Set(screen, "_loadScreenSessionsContent", UI("Content", sessions.transform).transform);
			Set(screen, "_loadScreenFileInfo", Labels("FileInfo", go.transform, 5).transform);
			Set(screen, "_loadScreenSessionInfo", Labels("SessionInfo", go.transform, 6).transform);
			Set(screen, "_filePrefab", ListButton("File"));
			Set(screen, "_sessionPrefab", ListButton("Session"));
			Set(screen, "_browser", Browser());
			foreach (string button in new[] { "_btnCancel", "_btnSave", "_btnOpenLoadScreen", "_btnOpenBrowserLoad", "_btnOpenBrowserSave" })
				Set(screen, button, Button(button, go.transform));
			// The activities library of an earlier start.
			Directory.CreateDirectory(Path.Combine(activities, "Common"));
			Manager(SettingsCanvas(screen)).gameObject.SetActive(true);
			PlayerLoop.Step(2);
			screen.GetComponent<UIWindow>().Show();
		}

		static readonly Vector3 Near = new Vector3(-0.5f, 1, 2), Far = new Vector3(0.6f, 1, 2.5f);

		/// <summary>
		/// The user takes the box and puts it on the table where aimed.
		/// </summary>
		void Place(Vector3 point)
		{
			Take(box);
			Aim(point, 5);
			Click();
			PlayerLoop.Step();
		}

		static string Saves
		{
			get { return Path.Combine(Directory.GetParent(user.GetSessionPath(false)).FullName, "Saves"); }
		}

		static SaveStateFile Read(string file)
		{
			return (SaveStateFile)BaseFile.DeserializeBase(file);
		}

		static string BaseTitle(SceneStateScreenSave screen)
		{
			return Get<ITextMeshProUGUI_Wrapper>(screen, "_txtBaseTitle").text;
		}

		/// <summary>
		/// The list of the save files, a click on the file, Load.
		/// </summary>
		void LoadFromList(string file)
		{
			screen.OnClickLoad();
			GameObject row = Get<Transform>(screen, "_loadScreenFilesContent").GetChild(0).gameObject;
			Assert.Equal(Path.GetFileNameWithoutExtension(file), row.transform.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>().text);
			row.GetComponent<Button>().onClick.Invoke();
			screen.OnClickLoad();
		}

		[Fact]
		public void J18_TheMovedObjectsAreSavedAsSessionsAndASessionChosenInTheListIsLoadedBack()
		{
			Place(Near);
			Vector3 first = box.transform.position;
			Assert.Equal(-0.5f, first.x, 1);

			screen.Save();
			string file = Assert.Single(Directory.GetFiles(Saves, "*.json"));
			Assert.Matches(@"save-\d\d-\d\d-\d{4} \d\d-\d\d\.json$", file);
			Assert.Equal("Caisse", Assert.Single(Assert.Single(Read(file).sessions).movedSnappingSettings).name);

			// Moved again, then the file (one session) is loaded: the box is back.
			Place(Far);
			LoadFromList(file);
			PlayerLoop.Step(5);
			Assert.Equal(first.x, box.transform.position.x, 3);
			Assert.Equal(first.z, box.transform.position.z, 3);
			Assert.Equal("Fichier chargé, session 0", BaseTitle(screen));

			// Saved again: the loaded file gets a second session.
			Place(Far);
			Vector3 second = box.transform.position;
			screen.Save();
			Assert.Equal(2, Read(file).sessions.Count);
			Place(Near);

			// Loading a file of two sessions asks which one.
			LoadFromList(file);
			Transform sessions = Get<Transform>(screen, "_loadScreenSessionsContent");
			Assert.Equal(2, sessions.childCount);
			sessions.GetChild(1).GetComponent<Button>().onClick.Invoke();
			screen.OnClickLoad();
			PlayerLoop.Step(5);

			Assert.Equal(second.x, box.transform.position.x, 3);
			Assert.Equal(second.z, box.transform.position.z, 3);
			Assert.Equal("Fichier chargé, session 1", BaseTitle(screen));
		}

		[Fact]
		public void J18_ASecondSaveWithoutALoadedFileIsAddedToTheFileOfTheFirst()
		{
			Place(Near);
			screen.Save();
			Place(Far);
			screen.Save();

			string file = Assert.Single(Directory.GetFiles(Saves, "*.json"));
			Assert.Equal(2, Read(file).sessions.Count);
		}

		[Fact]
		public void J18_AFileElsewhereIsSavedToAndLoadedFromThroughTheBrowserAndByItsIndex()
		{
			Place(Near);
			Vector3 saved = box.transform.position;
			screen.Save();
			string other = Path.Combine(World.TempFolder(), "atelier.json");
			File.Copy(Directory.GetFiles(Saves, "*.json").Single(), other);
			Place(Far);
			UIAdvancedFileBrowser browser = Get<UIAdvancedFileBrowser>(screen, "_browser");

			// Saved to the other file: a session is added to it.
			screen.OnClickSaveOtherLocation();
			Pick(browser, other);
			Assert.Equal(2, Read(other).sessions.Count);
			Assert.Equal("Fichier chargé, session 1", BaseTitle(screen));

			// Loaded from it: its two sessions are offered, the first is loaded.
			screen.OnClickOtherLocation();
			Pick(browser, other);
			Transform sessions = Get<Transform>(screen, "_loadScreenSessionsContent");
			Assert.True(sessions.gameObject.activeInHierarchy);
			sessions.GetChild(0).GetComponent<Button>().onClick.Invoke();
			screen.OnClickLoad();
			PlayerLoop.Step(5);
			Assert.Equal(saved.x, box.transform.position.x, 3);

			// By its index in the Saves folder: the one file there has one session, loaded at once.
			Place(Far);
			screen.OnClickBack();
			screen.OnClickLoad();
			screen.LoadFile(0);
			PlayerLoop.Step(5);
			Assert.Equal(saved.x, box.transform.position.x, 3);
		}
	}
}
