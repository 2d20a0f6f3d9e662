/*
 * Shared base for the import and export windows, listing the activities stored under the
 * activities path as selectable buttons. RefreshFiles scans that folder and deserializes each
 * file. It passes each readable file to PostUpdateFiles, which creates or reuses a button and
 * wires its info button and slider. The lists it fills belong to leftPanel, where index i in
 * files, loaded settings and buttons refers to one activity.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Reflection;

namespace ZALRAZO.Unity.Activity.UI
{
    public abstract class UIImportExportBase : UISettingsBase
    {
        public GameObject fileDetailsPrefab;
        public UIAdvancedFileBrowser fileBrowser;
        public Button validateButton;

        public override bool isActivity { get { return false; } }
        public override string folder
        {
            get
            {
                // The editor uses the default subfolder unless standalone behaviour is simulated;
                // builds use the top-level Export folder.
                if (Application.isEditor && !XREnvironment.simulateStandalone)
                {
                    return defaultFolder;
                }
                else
                {
                    return "Export"; 
                }
            }
        }
        public override string defaultFolder { get { return "Export\\Default"; } }
        
        public override void PostShow()
        {
            // The panel builds its buttons from this window's prefab, and its list is cleared each
            // time the window opens.
            leftPanel.filePrefab = fileDetailsPrefab;
            leftPanel.ClearFiles();
            validateButton.interactable = false;
        }

        public override void LoadFile(int fileId)
        { }

        public override void OnClickNew()
        { }

        /// <summary>
        /// Rebuilds the panel from the activities path, creating that folder first when it is
        /// missing.
        /// </summary>
        protected override void RefreshFiles(string extension = ".export")
        {
            string folder = XREnvironment.activitiesPath;

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            List<string> activitySettingsBinaryFiles = new List<string>();
            List<string> activitySettingsLegacyFiles = new List<string>();
            ActivityManager.GetActivitySettingsFilesFromDirectory(activitySettingsBinaryFiles, activitySettingsLegacyFiles, folder);

            // Buttons whose file has vanished from disk are destroyed before the list is replaced;
            // walking backwards keeps the remaining indices valid for RemoveAt.
            if(leftPanel._files != null)
            {
                for(int i = leftPanel._files.Count - 1; i >= 0; --i )
                {
                    if (!File.Exists(leftPanel._files[i]))
                    {
                        Destroy(_filesInstances[i].gameObject);
                        _filesInstances.RemoveAt(i);
                    }
                }
            }

            leftPanel._files =  new List<string>(activitySettingsBinaryFiles);
            leftPanel._files.AddRange(activitySettingsLegacyFiles);
            if (_filesInstances == null)
            {
                _filesInstances = new List<FileButton>(leftPanel._files.Count);
            }

            leftPanel._loadedBaseSettings = new List<BaseFile>(leftPanel._files.Count);
            List<int> badFiles = new List<int>(leftPanel._files.Count);
            for (int i = 0; i < leftPanel._files.Count; i++)
            {
                BaseFile baseFile = null;
                try 
                {
                    baseFile = BaseFile.DeserializeBase(leftPanel._files[i]);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                    // An unreadable file is renamed with a .exception suffix, e.g. a.activity
                    // becomes a.activity.exception, and its index is noted for removal.
                    File.Move(leftPanel._files[i], string.Format("{0}.exception", leftPanel._files[i]));
                    baseFile = null;
                    badFiles.Add(i);
                }
                finally
                {
                    if (baseFile != null)
                    {
                        leftPanel._loadedBaseSettings.Add(baseFile);
                        // The button index is the count of settings loaded so far, not i, so
                        // failed files leave no gap among the buttons.
                        PostUpdateFiles(leftPanel._loadedBaseSettings.Count - 1, leftPanel._loadedBaseSettings[leftPanel._loadedBaseSettings.Count - 1]);
                    }
                }
            }

            // Removing bad indices from the highest down keeps lower ones valid; files [a, bad, c]
            // end as [a, c], matching settings [a, c].
            for(int i = badFiles.Count - 1; i > -1; --i)
            {
                leftPanel._files.RemoveAt(badFiles[i]);
            }
        }

        /// <summary>
        /// Differs from UISettingsBase.PostUpdateFiles, which forwards to leftPanel; a call through
        /// a UISettingsBase reference runs that version instead.
        /// </summary>
        public void PostUpdateFiles(int fileInstanceID, IBaseFile settings)
        {
            // A button is instantiated when the index is past the end of the list or the slot
            // holds null; otherwise the existing one is reused.
            if (fileInstanceID >= _filesInstances.Count)
            {
                GameObject go = Instantiate<GameObject>(fileDetailsPrefab);
                _filesInstances.Add(new FileButtonSelector(go));
            }

            if (_filesInstances[fileInstanceID] == null)
            {
                GameObject go = Instantiate<GameObject>(fileDetailsPrefab);
                _filesInstances[fileInstanceID] = new FileButtonSelector(go);
            }

            _filesInstances[fileInstanceID].gameObject.transform.SetParent(_filesContent);
            _filesInstances[fileInstanceID].gameObject.transform.localPosition = Vector3.zero;
            _filesInstances[fileInstanceID].gameObject.transform.localScale = Vector3.one;

            FileButtonSelector fileDetail = _filesInstances[fileInstanceID] as FileButtonSelector;
            fileDetail.activityName.text = settings.fileName;
            // Labels the type with a public static FORMATTED_NAME from the settings type or an
            // inherited one, else with typeOfClass.
            FieldInfo info = settings.GetType().GetField("FORMATTED_NAME", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (info != null)
            {
                fileDetail.activityType.text = info.GetValue(null).ToString();
            }
            else
            {
                fileDetail.activityType.text = settings.typeOfClass;
            }


            int y = fileInstanceID;
            _filesInstances[fileInstanceID].informationBtn.onClick.RemoveAllListeners();
            _filesInstances[fileInstanceID].informationBtn.onClick.AddListener(
                delegate
                {
                    leftPanel.OnClickFileInfo(y);
                });

            // The slider callback ignores its bool and passes the captured index, so
            // OnFileSliderValueChanged rereads the slider state.
            int aY = fileInstanceID;
            _filesInstances[fileInstanceID].activeSlider.OnValueChanged = (bool v) => { OnFileSliderValueChanged(aY); };
        }

        public override void OnFileSliderValueChanged(int id)
        {
            if (_filesInstances[id].activeSlider.value)
            {
                bool anotherOn = false;
                for (int i = 0; i < _filesInstances.Count; ++i)
                {
                    if (i == id) continue;

                    if (_filesInstances[i].activeSlider.value)
                    {
                        anotherOn = true;
                        break;
                    }
                }

                validateButton.interactable = anotherOn;
            }
            else
            {
                validateButton.interactable = true;
            }
        }
    }
}
