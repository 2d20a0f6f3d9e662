/*
 * Browses for user folders, a folder counting as one when it directly holds a file matching
 * fileMask; such folders get their own prefab. insideUserDir remembers that navigation has entered
 * one of them, which locks Add and controls Ok until the user climbs back out. Add opens a
 * UIMessage dialog, and its Ok handler creates a folder named from the entered first and last
 * name, saves a manifest in it and moves there.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIUserBrowser : UIBrowser
	{
		public string folderMask = "*.*";
		public string fileMask = "manifest.json";

		public GameObject folderPrefab;
		public GameObject userFolderPrefab;

		public Button buttonAdd;
		public Button buttonOk;
		public Button buttonCancel;

		private bool insideUserDir = false;

		/// <summary>
		/// Unity also calls a public method with this name in the editor when the component is
		/// added or reset.
		/// </summary>
		public void Reset()
		{
			insideUserDir = false;
		}

		protected override void UpdateContent()
		{
			base.UpdateContent();

			Debug.LogFormat("Listing {0}", path);

			// Directories
			string[] dirs = Directory.GetDirectories(path, folderMask, SearchOption.TopDirectoryOnly);

			foreach (var dir in dirs)
			{
				// Each subfolder is probed one level deep only.
				string[] testManifest = Directory.GetFiles(dir, fileMask, SearchOption.TopDirectoryOnly);
				if (testManifest.Length > 0)
				{
					// If manifest is detected then it's a user directory
					var item = userFolderPrefab.InstantiateTo(content, "userdir");
					item.GetComponent<RectTransform>().localScale = Vector3.one;
					item.GetComponentInStateLessChildren<Button>().onClick.AddListener(() => OnFolderClick(item));
					item.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(dir);
				}
				else
				{
					// Else it's a normal directory
					var item = folderPrefab.InstantiateTo(content, "dir");
					item.GetComponent<RectTransform>().localScale = Vector3.one;
					item.GetComponentInStateLessChildren<Button>().onClick.AddListener(() => OnFolderClick(item));
					item.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(dir);
				}
			}

			string[] files = Directory.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly);

			// Trace: a plain folder enables Add and disables Ok. Entering Bob, which holds a
			// manifest, sets the flag, disables Add and enables Ok. Going deeper into Bob\sub
			// keeps the flag, so Add stays off and Ok is off there.
			if ((files.Length > 0) || insideUserDir)
			{
				insideUserDir = true;
				buttonAdd.interactable = false;
				buttonOk.interactable = (files.Length > 0);
			}
			else
			{
				buttonAdd.interactable = true;
				buttonOk.interactable = false;
			}
		}

		protected override bool InternalPrevious()
		{
			// Cleared before moving up only when leaving the folder that holds the manifest, so the
			// parent listing is judged afresh by its own manifest.
			if ((path != null) && (Directory.GetFiles(path, fileMask, SearchOption.TopDirectoryOnly).Length > 0))
				insideUserDir = false;
			return (base.InternalPrevious());
		}


		private void OnFolderClick(GameObject folder)
		{
			string text = folder.GetComponentInChildren<Text>().text;
			path = Path.Combine(path, text);
			currentFilepath = path;
		}

		public void Add()
		{
			UserManifest.Data userData = new UserManifest.Data();

			UIMessage.Show("Ajouter un utilisateur", string.Empty, true, false);
			UIMessage.AddInput("Prénom", null, delegate (object sender, string value) { userData.firstname = value; }, userData.firstname, InputField.ContentType.Standard);
			UIMessage.AddInput("Nom", null, delegate (object sender, string value) { userData.lastname = value; }, userData.lastname, InputField.ContentType.Standard);

			UIMessage.OnOk = delegate
			{
				// Trim file name chars
				string name = string.Format("{0} {1}", userData.firstname, userData.lastname).Trim();
				// Only leading and trailing invalid characters are removed, and any inside the
				// name are kept.
				name = name.Trim(Path.GetInvalidFileNameChars());

				if (name.Length > 0)
				{
					string folderPath = Path.Combine(this.path, name);

					// If the folder already exists, nothing happens and the dialog stays open.
					if (!Directory.Exists(folderPath))
					{
						Directory.CreateDirectory(folderPath);

						string manifestFilename = Path.Combine(folderPath, "manifest.json");
						// The manifest is saved before navigating, so with the default fileMask
						// the new folder lists as a user folder and Ok is enabled.
						userData.Save(manifestFilename);

						this.path = folderPath;

						UIMessage.Hide();
					}
				}
				else
				{
					UIMessage.Error("{0} n'est pas un nom d'utilisateur correct", new object[] { name });
				}
			};

			UIMessage.OnCancel = delegate
			{
				UIMessage.Hide();
			};
		}
	}
}
