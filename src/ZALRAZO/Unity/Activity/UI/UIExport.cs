/*
 * Export window that packs the activity files selected in its list into one zip archive with the
 * .export extension. Save opens the shared file browser in save mode and subscribes to its hide
 * event. When the browser closes with a positive result, the chosen name is given the .export
 * extension; if that file already exists, a yes/no message box asks before overwriting.
 * ExportSelection then zips the checked files, storing each under a folder named after its
 * activity directory.
 */
using System.IO;
using ZALRAZO.Unity.Plugins;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI {
	public class UIExport : UIImportExportBase {
		#region Fields

		private string _lastFilePath;

		#endregion

		#region Properties

		public override string name => "Exporter une ou plusieurs activité(s)";

		#endregion

		#region Methods

		public override void PostShow() {
			RefreshFiles(".export");
		}

		public override void Save() {
			fileBrowser.Init();

			UIWindow uiWindow = fileBrowser.GetComponent<UIWindow>();
			// Both paths through OnHideBrowserMovie remove this handler, so each Save adds exactly
			// one handler for one browser session.
			uiWindow.OnHide += OnHideBrowserMovie;

			UIContextMenu.focusedMenu = null;
			fileBrowser.fileMask = "*.export";
			fileBrowser.isSave = true;
			fileBrowser.UpdateDrives();
			uiWindow.Show(true);
		}

		public override void PostInit() {
			RefreshFiles(".export");
		}

		private void ExportSelection(string fileToExport) {
			Debug.LogFormat("Exporting activities to the file {0}", fileToExport);
			if (File.Exists(fileToExport)) {
				File.Delete(fileToExport);
			}

			using (ZipFile zipFile = new ZipFile()) {
				// Add the items to the file ...
				for (int i = 0; i < _filesInstances.Count; i++) {
					// _filesInstances[i] is the list row for _files[i]; only rows whose
					// activeSlider value is true are exported.
					if (!_filesInstances[i].activeSlider.value) {
						continue;
					}

					FileInfo fi = new FileInfo(_files[i]);
					// A file inside a folder named Default is stored under the parent folder's
					// name: for example Act1/Default/a.dat goes into the archive folder Act1, and
					// Act2/b.dat goes into Act2.
					if (fi.Directory.Name == "Default") {
						zipFile.AddFile(_files[i], fi.Directory.Parent.Name);
					}
					else {
						zipFile.AddFile(_files[i], fi.Directory.Name);
					}
				}

				zipFile.Save(fileToExport);
			}

			FadeSaveText();
		}

		private void OnHideBrowserMovie(MonoBehaviour sender, bool result) {
			if (result) {
				// ChangeExtension replaces any extension the user typed: plan.txt becomes
				// plan.export.
				_lastFilePath = Path.ChangeExtension(Path.Combine(fileBrowser.path, fileBrowser.saveFileName.text), ".export");

				FileInfo fi = new FileInfo(_lastFilePath);
				if (fi.Extension != string.Empty) {
					_lastFilePath = _lastFilePath.Replace(fi.Extension, ".export");
				}

				if (File.Exists(_lastFilePath)) {
					// For an existing file the export waits for OnOverrideFile, which reads the
					// path saved in _lastFilePath.
					MessageBox.instance.ShowMessageBox(
						string.Format("Le fichier {0} existe déjà. Voulez-vous le remplacer ?", fi.Name),
						"Fichier existant",
						null,
						MessageBoxButtons.YesNo,
						OnOverrideFile);
				}
				else {
					Debug.Log(_lastFilePath);
					ExportSelection(_lastFilePath);
				}
			}

			(sender as UIWindow).OnHide -= OnHideBrowserMovie;
		}

		private void OnOverrideFile(DialogResult result) {
			// Answering No writes nothing and leaves the existing file untouched.
			if (result == DialogResult.Yes) {
				ExportSelection(_lastFilePath);
			}
		}

		#endregion
	}
}
