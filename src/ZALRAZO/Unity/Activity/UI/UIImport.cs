/*
 * Imports activities packed in a .export archive into the activities folder. OnClickOpenFile opens
 * the file browser, and its one-shot hide handler unpacks the chosen archive into a temp folder.
 * It then lists one selector button for each readable .activity or .json file found there. Save
 * copies the files whose slider is on into the activities path, and PostHide deletes the temp
 * folder. The file list, buttons and loaded settings live on leftPanel, so their indices must stay
 * aligned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DG.Tweening;
using Ionic.Zip;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
	public class UIImport : UIImportExportBase
	{
		public Text openedFileText;

		public override string name { get { return "Importer un ou plusieurs activité(s)"; } }
		/// <summary>
		/// Random temp folder made by LoadFilesFromZip; the paths in _files point into it until
		/// PostHide deletes it.
		/// </summary>
		private string _tempFolder;

        public override void PostShow() 
		{
			base.PostShow();
			validateButton.interactable = false;
			openedFileText.text = "Pas de fichier sélectionné";
		}

		public override void PostHide()
		{
			base.PostHide();

			// The Directory.Exists test keeps a hide before any archive was read, or a repeated
			// hide, from throwing.
			if (_tempFolder != string.Empty && Directory.Exists(_tempFolder))
			{
				Directory.Delete(_tempFolder, true);
			}
		}

        public override void Save()
        {
            // Walks the file list and the button list by the same index, so both must describe the
            // same files in the same order.
            for (int loop = 0; loop < leftPanel._files.Count; loop++) 
            	if (_filesInstances[loop].activeSlider.value)
            	{
            		FileInfo file = new FileInfo (leftPanel._files [loop]);
					// Keeps one folder level from the source, so /tmp/x/Quiz/a.activity becomes
					// Quiz/a.activity under the activities path.
					string subPath = Path.Combine (file.Directory.Name, file.Name);
            		string destFileName = Path.Combine(XREnvironment.activitiesPath, subPath);
					Directory.CreateDirectory(Path.GetDirectoryName(destFileName));

					// An existing destination is compared by GUID: the same GUID means the
					// activity is already there and nothing is copied.
					if (File.Exists (destFileName))
					{
						BaseFile srcFile = BaseFile.DeserializeBase(leftPanel._files [loop]);
						BaseFile dstFile = BaseFile.DeserializeBase(destFileName);
						if (srcFile.GUID != dstFile.GUID)
						{
							// A different GUID keeps both files, e.g. Quiz/a.activity is copied as
							// Quiz/a_<new guid>.activity beside the existing one.
							destFileName = Path.Combine(XREnvironment.activitiesPath, file.Directory.Name, string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(leftPanel._files[loop]), System.Guid.NewGuid().ToString(), file.Extension));
							File.Copy(_files[loop], destFileName);
							Debug.LogFormat("The file {0} has been imported as {1}", leftPanel._files[loop], destFileName);
						}
					}
					else
					{
						File.Copy(leftPanel._files [loop], destFileName);
						Debug.LogFormat("The file {0} has been imported as {1}", leftPanel._files[loop], destFileName);
					}
            	}

			FadeSaveText();
        }

        public override void PostInit()
        {
			openedFileText.text = "Pas de fichier sélectionné";
        }

        void LoadFilesFromZip(string zipFile) 
		{
			_tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(_tempFolder);
			Debug.Log(_tempFolder);

			using (ZipFile zip = ZipFile.Read(new FileStream(zipFile, FileMode.Open))) 
			{
				// The trailing separator makes the prefix test exact; without it a sibling such as
				// /tmp/abcd would pass a check against /tmp/abc.
				string tempFolderFull = Path.GetFullPath(_tempFolder);
				if (!tempFolderFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					tempFolderFull += Path.DirectorySeparatorChar;
				}

				foreach (ZipEntry entry in zip)
				{
					// Resolving the full path judges each entry by where it would land, e.g. ../x
					// under /tmp/abc becomes /tmp/x and is skipped.
					string entryPath = Path.GetFullPath(Path.Combine(_tempFolder, entry.FileName));
					if (!entryPath.StartsWith(tempFolderFull, StringComparison.OrdinalIgnoreCase))
					{
						Debug.LogWarningFormat("The entry {0} is outside of the extraction folder and has been skipped", entry.FileName);
						continue;
					}

					entry.Extract(_tempFolder, ExtractExistingFileAction.OverwriteSilently);
				}

				List<string> listFilesName = new List<string>();
				List<string> listLegacyFilesName = new List<string>();
				GetActivitySettingsFilesFromDirectory(listFilesName, listLegacyFilesName, _tempFolder);
				_files = new List<string>(listFilesName);
				_files.AddRange(listLegacyFilesName);

				_loadedBaseSettings = new List<BaseFile>(_files.Count);
				if (_filesInstances == null)
				{
					_filesInstances = new List<FileButton>(_files.Count);
				}

				if(_filesInstances.Count > zip.Count)
				{
					for(int i = _filesInstances.Count - 1; i >= zip.Count; --i)
					{
						_filesInstances[i].gameObject.SetActive(false);
					}
				}

				for(int i = 0; i < _files.Count; i++)
				{
					Debug.Log(_files[i]);
					
					BaseFile baseFile = null;
					try
					{
						baseFile = BaseFile.DeserializeBase(_files[i]);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						// A file that fails to deserialize is logged and dropped from _files;
						// decrementing i makes the loop revisit that index, which now holds the
						// next file.
						_files.RemoveAt(i--);
					}
					finally
					{
						// Only a deserialized file reaches here; i then matches its place in both
						// _files and _loadedBaseSettings, and a button is reused or instantiated
						// for it.
						if (baseFile != null)
						{
							_loadedBaseSettings.Add(baseFile);
							if(i >= _filesInstances.Count)
							{
								GameObject go = Instantiate<GameObject>(fileDetailsPrefab);
								_filesInstances.Add(new FileButtonSelector(go));
							}
							else
							{
								_filesInstances[i].gameObject.SetActive(true);
							}
							_filesInstances[i].gameObject.transform.SetParent(_filesContent);
							_filesInstances[i].gameObject.transform.localPosition = Vector3.zero;
							_filesInstances[i].gameObject.transform.localScale = Vector3.one;

							FileButtonSelector fileDetail = _filesInstances[i] as FileButtonSelector;
							fileDetail.activityName.text = baseFile.fileName;
							// Uses a public static FORMATTED_NAME on the runtime type or any base
							// type, falling back to the raw typeOfClass string.
							FieldInfo info = baseFile.GetType().GetField("FORMATTED_NAME", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
							if (info != null)
							{
								fileDetail.activityType.text = info.GetValue(null).ToString();
							}
							else
							{
								fileDetail.activityType.text = baseFile.typeOfClass;
							}


							int y = i;
							_filesInstances[i].informationBtn.onClick.RemoveAllListeners();
							_filesInstances[i].informationBtn.onClick.AddListener(
								delegate
								{
									leftPanel.OnClickFileInfo(y);
								});
						}
					}
				}

				validateButton.interactable = true;
			}
		}

        /// <summary>
        /// Recursively collects full paths of files whose extension is exactly .activity into
        /// binaryFiles and exactly .json into jsonFiles; the match is case-sensitive.
        /// </summary>
        private static void GetActivitySettingsFilesFromDirectory(List<string> binaryFiles,
          List<string> jsonFiles, string dir)
         {
             DirectoryInfo currentDir = new DirectoryInfo(dir);
             FileInfo[] fileInfos = currentDir.GetFiles();
             for (int i = 0; i < fileInfos.Length; i++)
             {
                 if(fileInfos[i].Extension == ".activity")
                 {
                     binaryFiles.Add(fileInfos[i].FullName);
                 }

                 if(fileInfos[i].Extension == ".json")
                 {
                     jsonFiles.Add(fileInfos[i].FullName);
                 }
             }

             for (int i = binaryFiles.Count - 1; i > -1; --i)
             {
                 if (!File.Exists(binaryFiles[i]))
                 {
                     binaryFiles.RemoveAt(i);
                 }
             }

             for (int i = jsonFiles.Count - 1; i > -1; --i)
             {
                 if (!File.Exists(jsonFiles[i]))
                 {
                     jsonFiles.RemoveAt(i);
                 }
             }

             string[] dirs = Directory.GetDirectories(dir);
             foreach (string newDir in dirs)
             {
                 GetActivitySettingsFilesFromDirectory(binaryFiles, jsonFiles, newDir);
             }
         }

        /// <summary>
        /// With a positive result, loads the archive named by the browser's folder and file field;
        /// it always unsubscribes itself, so each open fires it once.
        /// </summary>
        void OnHideBrowserMovie(MonoBehaviour sender, bool result)
        {
            if (result)
            {
                string fileName = Path.Combine(fileBrowser.path, fileBrowser.saveFileName.text);
                if (File.Exists(fileName))
                {
                    openedFileText.text = fileName;
                    LoadFilesFromZip(fileName);
                }
            }
            (sender as UIWindow).OnHide -= this.OnHideBrowserMovie;
        }

        /// <summary>
        /// Opens the browser on .export archives in save mode, so the hide handler reads the chosen
        /// name from saveFileName.
        /// </summary>
        public void OnClickOpenFile()
        {
            fileBrowser.Init();
            UIWindow fileBrowserWindow = fileBrowser.GetComponent<UIWindow>();
            fileBrowserWindow.OnHide += OnHideBrowserMovie;
            UIContextMenu.focusedMenu = null;

            fileBrowser.fileMask = "*.export";
            fileBrowser.isSave = true;
            fileBrowser.UpdateDrives();
            fileBrowserWindow.Show(true);
        }
    }
}
