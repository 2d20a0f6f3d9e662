/*
 * Lists the current folder's subfolders and then its files matching the masks as prefab buttons
 * under content. Clicking a folder moves into it, and clicking a file stores its full path in
 * currentFilepath and shows its name in the optional input field.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIFileBrowser : UIBrowser
	{
		public string folderMask = "*.*";
		public string fileMask = "*.*";

		public GameObject folderPrefab;
		public GameObject filePrefab;

		public InputField inputField;

		protected override void UpdateContent()
		{
			base.UpdateContent();

			Debug.LogFormat("Listing {0}", path);

			// Directories
			string[] dirs = Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly);

			foreach (var dir in dirs)
			{
				var item = folderPrefab.InstantiateTo(content, "dir");
				// The scale is reset to one after instantiation so each item keeps its prefab size
				// inside the content.
				item.GetComponent<RectTransform>().localScale = Vector3.one;
				// Each closure captures its own item, and the handler rebuilds the path from the
				// item's label text, not from dir.
				item.GetComponentInStateLessChildren<Button>().onClick.AddListener(() => OnFolderClick(item));
				item.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(dir);
			}

			// Files
			string[] files = Directory.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly);

			foreach (var file in files)
			{
				var item = filePrefab.InstantiateTo(content, "file");
				item.GetComponent<RectTransform>().localScale = Vector3.one;
				item.GetComponentInStateLessChildren<Button>().onClick.AddListener(() => OnFileClick(item));
				item.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(file);
			}

			// Editable only for root directory
			if (inputField)
			{
				// The field can be edited only at the root folder.
				inputField.enabled = SamePath(root, path);
			}
		}

		private void OnFolderClick(GameObject folder)
		{
			string text = folder.GetComponentInChildren<Text>().text;
			path = Path.Combine(path, text);
			// This runs after path is set, so it records the folder just entered.
			currentFilepath = path;
		}

		private void OnFileClick(GameObject file)
		{
			string text = file.GetComponentInChildren<Text>().text;
			currentFilepath = Path.GetFullPath(Path.Combine(path, text));
			if (inputField)
			{
				inputField.text = Path.GetFileName(currentFilepath);
			}
		}

		public override bool CreateNewFolder(string name)
		{
			bool retVal = base.CreateNewFolder(name);

			if (retVal && inputField)
			{
				// After a folder is created, the typed name is cleared.
				inputField.text = string.Empty;
			}
				
			return (retVal);
		}
	}
}
