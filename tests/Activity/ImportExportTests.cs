using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;
using UIMessageBox = ZALRAZO.Unity.UI.MessageBox;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J15: the settings files exported to a .export archive (DotNetZip) and imported from one,
	/// through the settings screen's export and import panels and the file browser.
	/// </summary>
	public class ImportExportTests : ActivityTest
	{
		/// <summary>
		/// An export or import panel of the settings screen: its file list (rows of a slider, the
		/// name, the type and an information button), validation button, saved text and browser.
		/// </summary>
		static T Panel<T>(string name) where T : UIImportExportBase
		{
			GameObject go = UI(name, null, typeof(UIWindow));
			go.SetActive(false);
			T panel = go.AddComponent<T>();
			panel.leftPanel = UI("Files", go.transform, typeof(UISettingsLeftPanel)).GetComponent<UISettingsLeftPanel>();
			Set(panel.leftPanel, "_filesContent", (RectTransform)UI("Content", panel.leftPanel.transform).transform);
			Set(panel, "_details", UI("Details", go.transform));
			Set(panel, "_savedText", Text("Saved", go.transform));
			GameObject row = UI("Row", Off("RowPrefab", null).transform);
			UI("Knob", UI("Slider", row.transform, typeof(Image), typeof(UISliderButton)).transform, typeof(Image));
			Text("Name", UI("NameCell", row.transform).transform);
			Text("Type", UI("TypeCell", row.transform).transform);
			Button("Info", row.transform);
			panel.fileDetailsPrefab = row;
			panel.validateButton = Button("Validate", go.transform);
			panel.validateButton.onClick.AddListener(panel.Save);
			panel.fileBrowser = Browser();
			return panel;
		}

		/// <summary>
		/// A settings file of an anomaly search in folder (relative to the activities folder),
		/// marked as an activity folder.
		/// </summary>
		static string File(string folder, string name, string title)
		{
			string dir = Path.Combine(activities, folder);
			Directory.CreateDirectory(dir);
			System.IO.File.WriteAllText(Path.Combine(dir, ActivityManager.__FILE_ACTIVITYFOLDER), "");
			ErrorActivitySettings settings = AnomalySettings(1);
			settings.fileName = title;
			string path = Path.Combine(dir, name);
			settings.Serialize(path);
			return path;
		}

		/// <summary>
		/// The settings screen with the panel, started by the activity manager.
		/// </summary>
		static void Start(UISettingsBase panel)
		{
			Elements(Anomaly("Loin", new Vector3(0, 1, -20)));
			ActivityManager manager = Manager(SettingsCanvas(panel));
			manager.gameObject.SetActive(true);
			PlayerLoop.Step();
		}

		static System.Collections.Generic.IEnumerable<FileButtonSelector> Rows(UISettingsBase panel)
		{
			return Get<System.Collections.Generic.List<FileButton>>(panel.leftPanel, "_filesInstances").Cast<FileButtonSelector>();
		}

		static void Toggle(FileButton row)
		{
			row.activeSlider.OnPointerDown(null);
		}

		/// <summary>
		/// In the open browser (save mode) the user types a name in folder and confirms.
		/// </summary>
		static void SaveAs(UIAdvancedFileBrowser browser, string folder, string name)
		{
			browser.path = folder;
			UIInput.Type(browser.saveFileName, name);
			browser.GetComponent<UIWindow>().Hide(true);
		}

		[Fact]
		public void J15_TheCheckedFilesAreExportedToAnExportArchiveWhateverTheNameTyped()
		{
			File("Common/Anomalies", "visite.json", "Visite");
			File("Common/Anomalies", "audit.json", "Audit");
			File("Ana_Bo/Incendie", "feu.json", "Feu");
			UIExport export = Panel<UIExport>("Export");
			Start(export);
			string target = World.TempFolder();

			export.GetComponent<UIWindow>().Show();
			var rows = Rows(export).ToList();
			Assert.Equal(new[] { "Audit", "Feu", "Visite" }, rows.Select(r => r.activityName.text).OrderBy(n => n).ToArray());
			Assert.All(rows, r => Assert.Equal(ErrorActivitySettings.FORMATTED_NAME, r.activityType.text));
			Toggle(rows.First(r => r.activityName.text == "Visite"));
			Toggle(rows.First(r => r.activityName.text == "Feu"));
			export.validateButton.onClick.Invoke();
			Assert.True(export.fileBrowser.isSave);
			SaveAs(export.fileBrowser, target, "sauvegarde.zip");

			string archive = Path.Combine(target, "sauvegarde.export");
			Assert.Equal(new[] { archive }, Directory.GetFiles(target));
			using (ZipFile zip = ZipFile.Read(archive))
				Assert.Equal(new[] { "Anomalies/visite.json", "Incendie/feu.json" }, zip.Select(e => e.FileName).OrderBy(n => n).ToArray());

			// The same name again, typed without an extension: the user is asked before the
			// archive is replaced.
			DateTime written = System.IO.File.GetLastWriteTimeUtc(archive);
			export.validateButton.onClick.Invoke();
			SaveAs(export.fileBrowser, target, "sauvegarde");

			Assert.True(UIMessageBox.instance.visible);
			Assert.Contains("sauvegarde.export", UIMessageBox.instance.message.text);
			Assert.Equal(new[] { archive }, Directory.GetFiles(target));
			System.Threading.Thread.Sleep(20);
			UIMessageBox.instance.yes.onClick.Invoke();
			Assert.NotEqual(written, System.IO.File.GetLastWriteTimeUtc(archive));
		}

		[Fact]
		public void J15_AnArchiveIsOpenedAndItsCheckedFilesCopiedIntoTheirFoldersWithoutOverwriting()
		{
			// An archive from another site: a file named as one of ours but another activity, a
			// file of a folder we don't have, a broken file, and an entry escaping the folder.
			string source = World.TempFolder(), target = World.TempFolder();
			string ours = File("Anomalies", "visite.json", "Notre visite");
			string theirs = Path.Combine(source, "visite.json"), fire = Path.Combine(source, "feu.json");
			ErrorActivitySettings settings = AnomalySettings(1);
			settings.fileName = "Leur visite";
			settings.Serialize(theirs);
			settings = AnomalySettings(1);
			settings.fileName = "Feu";
			settings.Serialize(fire);
			string escaped = "evasion-" + Guid.NewGuid().ToString("N") + ".json";
			string archive = Path.Combine(target, "site.export");
			using (ZipFile zip = new ZipFile())
			{
				zip.AddFile(theirs, "Anomalies");
				zip.AddFile(fire, "Incendie");
				zip.AddEntry("Anomalies/casse.json", "{ \"base\": ");
				zip.AddEntry("../" + escaped, "{}");
				zip.Save(archive);
			}
			UIImport import = Panel<UIImport>("Import");
			import.openedFileText = Text("Opened", import.transform);
			Start(import);

			import.GetComponent<UIWindow>().Show();
			import.OnClickOpenFile();
			Pick(import.fileBrowser, archive);

			var rows = Rows(import).Where(r => r.gameObject.activeSelf).ToList();
			Assert.Equal(new[] { "Feu", "Leur visite" }, rows.Select(r => r.activityName.text).OrderBy(n => n).ToArray());
			Assert.False(System.IO.File.Exists(Path.Combine(Path.GetTempPath(), escaped)));
			rows.ForEach(Toggle);
			import.validateButton.onClick.Invoke();

			Assert.Equal("Notre visite", ((ErrorActivitySettings)BaseFile.DeserializeBase(ours)).fileName);
			string copy = Assert.Single(Directory.GetFiles(Path.Combine(activities, "Anomalies"), "visite_*.json"));
			Assert.Equal("Leur visite", ((ErrorActivitySettings)BaseFile.DeserializeBase(copy)).fileName);
			Assert.Equal("Feu", ((ErrorActivitySettings)BaseFile.DeserializeBase(Path.Combine(activities, "Incendie", "feu.json"))).fileName);

			// Closing the panel removes the opened archive's temporary folder.
			string temp = Get<string>(import, "_tempFolder");
			Assert.True(Directory.Exists(temp));
			import.GetComponent<UIWindow>().Hide();
			Assert.False(Directory.Exists(temp));
		}
	}
}
