/*
 * Drives the file list of a settings screen. It scans a folder that depends on the current tab,
 * deserializes each settings file and builds one FileButton per file under _filesContent. The
 * owning UISettingsBase is set in Init; it receives each loaded file through its PostUpdateFiles,
 * loads the chosen file into its details view and handles slider changes. _files, _filesInstances
 * and _loadedBaseSettings share one index space, so entry i of each describes the same file, and
 * selectedFileId indexes all three. Tab changes, deletion and new-file creation rebuild the lists
 * from disk through RefreshFiles, which also reselects the file ActivityManager reports as active.
 */
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
    public class UISettingsLeftPanel : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of PostTabChange, after the list has been rebuilt for the new tab; the
        /// null check there makes a subscriber optional.
        /// </summary>
        public EmptyEvent OnTabChanged;

        /// <summary>
        /// Both tab buttons are optional; if either is missing, Init sets the tab to none and tab
        /// switching is turned off.
        /// </summary>
        [SerializeField]
        [Optional]
        private Image _myFilesButton = default;
        [SerializeField]
        [Optional]
        private Image _commonButton = default;
        /// <summary>
        /// Parent for every file button; PostUpdateFiles reparents instances here and PostTabChange
        /// forces its layout rebuild.
        /// </summary>
        [SerializeField]
        [Required]
        internal RectTransform _filesContent = default;

        /// <summary>
        /// Owning settings view, set by Init; it must be set before Show, RefreshFiles or any click
        /// handler runs.
        /// </summary>
        private UISettingsBase _uiSettingsBase;

        /// <summary>
        /// One FileButton per entry in _files, at the same index. It is null after ClearFiles until
        /// RefreshFiles creates a new list.
        /// </summary>
        internal List<FileButton> _filesInstances;

        /// <summary>
        /// Full paths of the listed settings files, in the order RefreshFiles appends them: plain
        /// settings files first, then activity files.
        /// </summary>
        internal List<string> _files;
        private int _selectedFileId;

        /// <summary>
        /// Deserialized settings, one per entry of _files once RefreshFiles has dropped the files
        /// that failed to load.
        /// </summary>
        internal List<BaseFile> _loadedBaseSettings = null;

        /// <summary>
        /// Tab button colors, captured in Init: the common button's starting color becomes the
        /// disabled color and the my-files button's the enabled one.
        /// </summary>
        private Color _disabledColor;
        private Color _enabledColor;
        /// <summary>
        /// Background of the highlighted file button; the previously highlighted button is set back
        /// to white.
        /// </summary>
        private Color _selectedFileColor = new Color(0.55f, 0.55f, 0.55f, 1f);

        /// <summary>
        /// Must be assigned by code before PostUpdateFiles runs, since it instantiates this prefab
        /// for each new list entry.
        /// </summary>
        [HideInInspector]
        public GameObject filePrefab;

        internal UIFileInfo _fileInfo;

        /// <summary>
        /// Id held while a confirmation box is open. The delete and reset flows share it, and it is
        /// set to -1 when either one is confirmed.
        /// </summary>
        private int _pendingDeleteID;

        /// <summary>
        /// Path of the selected file; this indexer throws when selectedFileId is -1, as it is after
        /// deleting the selected file.
        /// </summary>
        public string selectedFile
        {
            get => _files[selectedFileId];
        }

        public int selectedFileId
        {
            get => _selectedFileId;
            set
            {
                if (_selectedFileId != value)
                {
                    _selectedFileId = value;
                }
            }
        }

        public List<BaseFile> loadedBaseSettings
        {
            get => _loadedBaseSettings;
            set => _loadedBaseSettings = value;
        }

        /// <summary>
        /// Starts as myFiles. Init sets none when a tab button is missing, which leaves the root
        /// empty in GetRootFolderFromTabState and makes Show skip the tab reload.
        /// </summary>
        TabType _tabType = TabType.myFiles;
        enum TabType { none, myFiles, common }

        /// <summary>
        /// Stores the owner and picks the tab mode from which tab buttons exist; the colors are
        /// only read when both buttons are present.
        /// </summary>
        internal void Init(UISettingsBase uiSettingsBase)
        {
            _uiSettingsBase = uiSettingsBase;

            if (_commonButton == null || _myFilesButton == null)
            {
                _tabType = TabType.none;
            }
            else
            {
                _tabType = TabType.myFiles;
                _disabledColor = _commonButton.color;
                _enabledColor = _myFilesButton.color;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch: ClearFiles drops every instance, then the current tab is
        /// reloaded and each file whose slider is on is opened.
        /// </summary>
        internal void Show()
        {
            ClearFiles();

            /// Step 3, switch forcefullt the tab to update the view
            if (_tabType != TabType.none)
            {
                // _tabType is set to the other tab so the guard in the matching OnClick handler
                // passes and PostTabChange reloads the same tab. Example: on the common tab,
                // _tabType becomes myFiles, then OnClickCommonFiles switches it back to common and
                // refreshes.
                var type = _tabType;
                if (type == TabType.common)
                {
                    _tabType = TabType.myFiles;
                    OnClickCommonFiles();
                }
                else
                {
                    _tabType = TabType.common;
                    OnClickMyFiles();
                }
            }

            // OnClickFile runs once for each file whose slider is on, so the last such file ends
            // up in the details view.
            for (int i = 0; _filesInstances != null && i < _filesInstances.Count; i++)
            {
                if (_filesInstances[i].activeSlider.value)
                {
                    OnClickFile(i);
                }
            }
        }

        /// <summary>
        /// Only acts once _files exists. It destroys every button object, sets _filesInstances to
        /// null so the next RefreshFiles allocates a fresh list, and empties _files.
        /// </summary>
        public void ClearFiles()
        {
            if (_files != null)
            {
                for (int i = 0; i < _filesInstances.Count; ++i)
                {
                    UnityEngine.Object.Destroy(_filesInstances[i].gameObject);
                }
                _filesInstances = null;
                _files = new List<string>();
            }
        }

        /// <summary>
        /// Lists the tab folder and drops the buttons whose files vanished. It then deserializes
        /// every listed file, hands each success to _uiSettingsBase.PostUpdateFiles and removes
        /// failures from _files. Last, it reselects the file ActivityManager holds as active for
        /// the loaded settings type.
        /// </summary>
        public void RefreshFiles()
        {
            var folder = Path.Combine(GetRootFolderFromTabState(), _uiSettingsBase.folder);
            if (!Directory.Exists(folder))
            {
                // A new folder also gets an empty .activityFolder marker file; Close releases the
                // stream that File.Create returns.
                Directory.CreateDirectory(folder);
                /// Needed by snapping manager for saving statistics. Could be changed later
                ///
                (File.Create(Path.Combine(folder, ".activityFolder"))).Close();
            }

            ///
            /// Two part of this code, first get the proper setting, then deserialize
            ///
            List<string> files = new List<string>();
            List<string> activities = new List<string>();
            // Fills files and activities separately; below they are concatenated with the
            // activities after the files.
            ActivityManager.GetActivitySettingsFilesFromDirectory(files, activities, folder);

            if (_files != null)
            {
                // Walks backwards so RemoveAt does not shift the indices not yet visited.
                for (int i = _files.Count - 1; i >= 0; i--)
                {
                    if (!File.Exists(_files[i]))
                    {
                        Debug.LogFormat("The file {0} does not exist anymore", i);
                        UnityEngine.Object.Destroy(_filesInstances[i].gameObject);
                        _filesInstances.RemoveAt(i);
                    }
                }
            }

            _files = new List<string>(files);
            _files.AddRange(activities);

            // An existing list is kept, so surviving buttons are reused by index in
            // PostUpdateFiles.
            if (_filesInstances == null)
                _filesInstances = new List<FileButton>(_files.Count);

            _loadedBaseSettings = new List<BaseFile>(_files.Count);
            var filesToErase = new List<int>(_files.Count);

            bool activeFileSet = false;
            // Example: with files A, B and C where B fails, B is renamed to B.exception and
            // _loadedBaseSettings becomes [A, C]. PostUpdateFiles runs for indices 0 and 1, and
            // filesToErase holds 1.
            for (int i = 0; i < _files.Count; ++i)
            {
                BaseFile current = null;
                try
                {
                    current = BaseFile.DeserializeBase(_files[i]);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    // The failed file gets an .exception suffix, and its index is recorded so it
                    // is removed from _files after the loop.
                    File.Move(_files[i], string.Format("{0}.exception", _files[i]));
                    current = null;
                    filesToErase.Add(i);
                }
                finally
                {
                    // Runs in finally, but current is only non-null on success, so a failed file
                    // gets no button. The index passed is the position in _loadedBaseSettings, not
                    // in _files, which keeps the button ids aligned with the loaded list.
                    if (current != null)
                    {
                        _loadedBaseSettings.Add(current);
                        if (current.active && !activeFileSet)
                        {
                            activeFileSet = true;
                        }

                        _uiSettingsBase.PostUpdateFiles(_loadedBaseSettings.Count - 1, _loadedBaseSettings[_loadedBaseSettings.Count - 1]);
                    }
                }
            }

            // Removes the failed entries from the highest index down; in the example, index 1 goes
            // and _files becomes [A, C], matching _loadedBaseSettings.
            for (int i = filesToErase.Count - 1; i > -1; --i)
            {
                _files.RemoveAt(filesToErase[i]);
            }

            // The active path is looked up only for the type of the first loaded file.
            if (_loadedBaseSettings.Count > 0)
            {
                /// First, get the path in the current active settings for that type
                string activeFileNormalized = PathEx.Normalize(ActivityManager.instance.GetActiveSettings(_loadedBaseSettings[0].type));
                if (!string.IsNullOrEmpty(activeFileNormalized))
                {
                    for (int i = 0; i < _files.Count; i++)
                    {
                        /// The ActivityManager::GetActiveSettings() returns the fullpath, so we need to make it relative
                        /// since the root folder differs between the editor and the execution
                        string relative = PathEx.MakeRelative(XREnvironment.activitiesPath, _files[i]);
                        relative = PathEx.Normalize(relative);

                        if (relative == activeFileNormalized)
                        {
                            // Setting the slider without callbacks keeps the slider handler set in
                            // PostUpdateFiles from running; break keeps only the first match.
                            _filesInstances[i].activeSlider.SetValue(true, false, withCallbacks: false);
                            OnClickFile(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Root folder of the current tab under XREnvironment.activitiesPath: the current user's
        /// folder for myFiles, the Common folder for common, and an empty root for none. The result
        /// is normalized.
        /// </summary>
        public string GetRootFolderFromTabState()
        {
            var root = string.Empty;
            switch (_tabType)
            {
                case TabType.myFiles:
                    root = Path.Combine(XREnvironment.activitiesPath, Users.ActivityUsersManager.currentUser.folderName);
                    break;
                case TabType.common:
                    root = Path.Combine(XREnvironment.activitiesPath, "Common");
                    break;
                case TabType.none:
                default:
                    break;
            }

            return PathEx.Normalize(root);
        }

        /// <summary>
        /// Binds button fileInstanceID to a loaded settings file. An id at or past the end appends
        /// exactly one new instance, so ids must arrive in order with no gap; an id equal to Count
        /// is the only value past the end that leaves a valid slot.
        /// </summary>
        internal void PostUpdateFiles(int fileInstanceID, IBaseFile settings)
        {
            if (fileInstanceID >= _filesInstances.Count)
            {
                GameObject fileInstance = GameObject.Instantiate(filePrefab);
                _filesInstances.Add(new FileButton(fileInstance));
            }

            /// Force the Instance to be recreated
            /// If the file exists, then the instance must exist as well
            if (_filesInstances[fileInstanceID] == null)
            {
                GameObject fileInstance = GameObject.Instantiate(filePrefab);
                _filesInstances[fileInstanceID] = new FileButton(fileInstance);
            }

            // Reactivates the instance, which PostTabChange may have hidden, and reparents it
            // under _filesContent with zero local position and unit scale.
            _filesInstances[fileInstanceID].gameObject.SetActive(true);
            _filesInstances[fileInstanceID].gameObject.transform.SetParent(_filesContent);
            _filesInstances[fileInstanceID].gameObject.transform.localPosition = Vector3.zero;
            _filesInstances[fileInstanceID].gameObject.transform.localScale = Vector3.one;

            // One local is captured by every handler below; it is reassigned the same
            // fileInstanceID each time, so all handlers act on this index.
            int fileIndexForLambda = fileInstanceID;
            // Listeners are cleared first because instances are reused across refreshes; without
            // this, old handlers would stack on the button.
            _filesInstances[fileInstanceID].fileBtn.onClick.RemoveAllListeners();
            _filesInstances[fileInstanceID].fileBtn.onClick.AddListener(() =>
            {
                OnClickFile(fileIndexForLambda);
            });

            fileIndexForLambda = fileInstanceID;
            _filesInstances[fileInstanceID].informationBtn.onClick.RemoveAllListeners();
            _filesInstances[fileInstanceID].informationBtn.onClick.AddListener(() => OnClickFileInfo(fileIndexForLambda));

            fileIndexForLambda = fileInstanceID;
            if (_filesInstances[fileInstanceID].deleteBtn != null)
            {
                _filesInstances[fileInstanceID].deleteBtn.onClick.RemoveAllListeners();
                _filesInstances[fileInstanceID].deleteBtn.onClick.AddListener(() => OnClickFileDelete(fileIndexForLambda));
            }

            fileIndexForLambda = fileInstanceID;
            if (_filesInstances[fileInstanceID].resetBtn != null)
            {
                _filesInstances[fileInstanceID].resetBtn.onClick.RemoveAllListeners();
                _filesInstances[fileInstanceID].resetBtn.onClick.AddListener(() => OnClickFileReset(fileIndexForLambda));
            }

            fileIndexForLambda = fileInstanceID;
            // Assignment replaces any previous slider handler. Slider changes are routed through
            // _uiSettingsBase.
            _filesInstances[fileInstanceID].activeSlider.OnValueChanged = (bool a) => _uiSettingsBase.OnFileSliderValueChanged(fileIndexForLambda);

            _filesInstances[fileInstanceID].buttonTitle.text = settings.fileName;

            // isDefault is looked up by reflection on the runtime type. The visibility rules below
            // apply only when the type has it and both the delete and reset buttons exist.
            PropertyInfo propertyDefault = settings.GetType().GetProperty("isDefault");
            var hasProperty = propertyDefault != null;
            if (hasProperty && _filesInstances[fileInstanceID].deleteBtn != null && _filesInstances[fileInstanceID].resetBtn != null)
            {
                bool value = (bool)propertyDefault.GetGetMethod().Invoke(settings, null);

                // In players, and in the editor with simulateStandalone, default files show reset
                // and hide delete, and other files the reverse. In the editor without simulation,
                // every file shows delete and hides reset.
                if (!Application.isEditor)
                {
                    if (value)
                    {
                        _filesInstances[fileInstanceID].deleteBtn.gameObject.SetActive(false);
                        _filesInstances[fileInstanceID].resetBtn.gameObject.SetActive(true);
                    }
                    else
                    {
                        _filesInstances[fileInstanceID].deleteBtn.gameObject.SetActive(true);
                        _filesInstances[fileInstanceID].resetBtn.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (XREnvironment.simulateStandalone)
                    {
                        if (value)
                        {
                            _filesInstances[fileInstanceID].deleteBtn.gameObject.SetActive(false);
                            _filesInstances[fileInstanceID].resetBtn.gameObject.SetActive(true);
                        }
                        else
                        {
                            _filesInstances[fileInstanceID].deleteBtn.gameObject.SetActive(true);
                            _filesInstances[fileInstanceID].resetBtn.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        _filesInstances[fileInstanceID].deleteBtn.gameObject.SetActive(true);
                        _filesInstances[fileInstanceID].resetBtn.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a unique path for a new file and appends it to _files; nothing is written to disk
        /// here. fileName goes in as a base name and comes back as the full normalized path.
        /// </summary>
        public void CreateNewFile(ref string fileName, bool updateOthers)
        {
            string extension = ".activity";
            if (_uiSettingsBase.fileType == FileType.JSON)
            {
                extension = ".json";
            }

            var baseName = fileName;
            // Example: base Run with 3 listed files gives Run_3.activity, or
            // default_Run_3.activity in the editor without simulateStandalone. The count is
            // _files.Count before the add.
            if (Application.isEditor && !XREnvironment.simulateStandalone)
                fileName = string.Format("default_{0}_{1}{2}", fileName, _files.Count, extension);
            else
                fileName = string.Format("{0}_{1}{2}", fileName, _files.Count, extension);

            Debug.LogFormat("UI: Create new file with index {0}", _files.Count);
            var currentFolder = Path.Combine(GetRootFolderFromTabState(), _uiSettingsBase.folder);
            fileName = Path.Combine(currentFolder, fileName);

            Debug.LogFormat("Attempting to create a new file at {0}", fileName);
            // On a name clash a GUID is appended after the count, e.g. Run_3 followed by the GUID
            // and .activity; this fallback name never takes the default_ prefix.
            if (File.Exists(fileName))
            {
                fileName = string.Format("{0}_{1}{2}{3}", baseName, _files.Count, Guid.NewGuid().ToString(), extension);
                fileName = Path.Combine(currentFolder, fileName);
            }

            fileName = PathEx.Normalize(fileName);
            _files.Add(fileName);
        }

        /// <summary>
        /// Writes the new settings to fileName and passes the path to ActivityManager with false.
        /// RefreshFiles then relists the folder, which replaces _files, including the entry
        /// CreateNewFile added, with what is on disk, before the file is loaded by path.
        /// </summary>
        public void PostClickNew(string fileName, BaseFile newSettings)
        {
            newSettings.Serialize(fileName);
            _uiSettingsBase._details.SetActive(true);

            // Change in the activity Manager too
            ActivityManager.instance.UpdateActivitiesFile(fileName, false);

            RefreshFiles();
            _uiSettingsBase.LoadFileFromPath(fileName);
        }

        /// <summary>
        /// The parameter shadows the selectedFile property, so this.selectedFile is the path and
        /// selectedFile the settings. A failed write is only logged; the title update and reload
        /// still run.
        /// </summary>
        internal void PostSave(BaseFile selectedFile)
        {
            try
            {
                selectedFile.Serialize(this.selectedFile);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            _filesInstances[selectedFileId].buttonTitle.text = selectedFile.fileName;

            _uiSettingsBase.LoadFileFromPath(this.selectedFile);
        }

        /// <summary>
        /// Repaints the current selection white and the new one gray. It does not change
        /// selectedFileId, and a selectedFileId of -1 skips the white repaint.
        /// </summary>
        public void HighlightFile(int newFileID)
        {
            if (selectedFileId >= 0)
                _filesInstances[selectedFileId].fileBtn.image.color = Color.white;
            _filesInstances[newFileID].fileBtn.image.color = _selectedFileColor;
        }

        /// <summary>
        /// Ids at or past the end of _files, and null entries, are ignored.
        /// </summary>
        public void OnClickFile(int id)
        {
            if (_files != null && _files.Count > id && _files[id] != null)
            {
                HighlightFile(id);
                _uiSettingsBase._details.SetActive(true);
                _uiSettingsBase.LoadFile(id);
            }
        }

        /// <summary>
        /// Writes the file's settings to disk first. sliderOn is the inverse of the slider's
        /// current value. When it is true, every other slider is switched off without callbacks and
        /// ActivityManager gets the path with false; otherwise it gets the path with true.
        /// </summary>
        public void OnFileSliderValueChanged(int id)
        {
            var sliderOn = !_filesInstances[id].activeSlider.value;
            _loadedBaseSettings[id].Serialize(_files[id]);

            if (sliderOn)
            {
                // Reset all other option sliders
                for (int i = 0; i < _filesInstances.Count; i++)
                {
                    if ((i != id) && _filesInstances[i].activeSlider.value)
                        _filesInstances[i].activeSlider.SetValue(false, withCallbacks: false);
                }

                //Also update this change inside the ActivityManager
                ActivityManager.instance.UpdateActivitiesFile(_files[id], false);
            }
            else
            {
                ActivityManager.instance.UpdateActivitiesFile(_files[id], true);
            }
        }

        /// <summary>
        /// An added security to avoid the user to reset all of his files since we
        /// copy the fileName of the previous selected file in the newly created one.
        /// Even though we ask the use to repick the activity type, it's not reliable enough
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IEnumerator ResetSlider(int id)
        {
            // Waits until the end of the frame, then calls Kill on the slider and turns it on with
            // the default SetValue arguments.
            yield return new WaitForEndOfFrame();
            _filesInstances[id].activeSlider.Kill();
            _filesInstances[id].activeSlider.SetValue(true);
        }

        /// <summary>
        /// The id is kept in _pendingDeleteID because the box answers later, through
        /// OnExitMessageBoxDeleteEvent.
        /// </summary>
        public virtual void OnClickFileDelete(int id)
        {
            _pendingDeleteID = id;
            MessageBox.instance.ShowMessageBox("Supprimer un fichier", "Voulez-vous supprimer le fichier sélectionné ?", null, MessageBoxButtons.OKCancel, OnExitMessageBoxDeleteEvent);
        }

        /// <summary>
        /// On OK, deletes the file from disk and removes its entries from _files and
        /// _filesInstances, then adjusts selectedFileId. On Cancel nothing changes, and
        /// _pendingDeleteID keeps its value.
        /// </summary>
        void OnExitMessageBoxDeleteEvent(DialogResult result)
        {
            if (result == DialogResult.OK)
            {
                var id = _pendingDeleteID;
                if (_files != null && _files.Count > id && _files[id] != null)
                {
                    bool activeFileDeleted = false;
                    // Read before removal, since this slider's object is destroyed below.
                    if (_filesInstances[id].activeSlider.value && selectedFileId == id)
                    {
                        activeFileDeleted = true;
                    }

                    File.Delete(_files[id]);
                    _files.RemoveAt(id);
                    UnityEngine.Object.Destroy(_filesInstances[id].gameObject);
                    _filesInstances.RemoveAt(id);

                    // The selection follows the removal: deleting the selected file clears it to
                    // -1, and deleting an earlier file shifts it down. Example: with 3 selected,
                    // deleting 1 makes the selection 2.
                    if (selectedFileId == id)
                    {
                        _uiSettingsBase._details.SetActive(false);
                        selectedFileId = -1;

                        if (_files.Count > 0)
                        {
                            // The first remaining file is passed to _uiSettingsBase's slider
                            // handler.
                            _uiSettingsBase.OnFileSliderValueChanged(0);
                        }
                    }
                    else if (id < selectedFileId)
                    {
                        selectedFileId--;
                    }

                    Debug.LogFormat("Deleting the file {0}, the new selectedFileID is {1}", id, selectedFileId);
                    // RefreshFiles rebuilds all three lists, so _loadedBaseSettings realigns with
                    // the shortened _files.
                    RefreshFiles();

                    // If the deleted file was the active selection, the first remaining file is
                    // switched on with callbacks and opened.
                    if (activeFileDeleted && _filesInstances.Count > 0)
                    {
                        _filesInstances[0].activeSlider.SetValue(true, true, true);
                        OnClickFile(0);
                    }
                }
                _pendingDeleteID = -1;
            }
        }

        /// <summary>
        /// Shares _pendingDeleteID with the delete flow; OnExitMessageBoxResetEvent reads it.
        /// </summary>
        public virtual void OnClickFileReset(int id)
        {
            _pendingDeleteID = id;
            MessageBox.instance.ShowMessageBox("Chargement des données par défaut", "Voulez-vous charger les données par défaut ?", null, MessageBoxButtons.OKCancel, OnExitMessageBoxResetEvent);
        }

        /// <summary>
        /// On OK, looks in the default folder for the file whose GUID matches the loaded settings
        /// at the id, and writes that copy over the user's file.
        /// </summary>
        void OnExitMessageBoxResetEvent(DialogResult result)
        {
            if (result == DialogResult.OK)
            {
                var id = _pendingDeleteID;
                if (_files != null && _files.Count > id && _files[id] != null)
                {
                    var defaultFolderPath = Path.Combine(XREnvironment.activitiesPath, _uiSettingsBase.defaultFolder);
                    defaultFolderPath = PathEx.Normalize(defaultFolderPath);

                    var found = false;
                    var filesInDefFolder = Directory.GetFiles(defaultFolderPath);
                    for (int i = 0; i < filesInDefFolder.Length; i++)
                    {
                        // Only .activity and .json files are tried, and the comparison is
                        // case-sensitive, so .JSON is skipped. Files that fail to deserialize are
                        // logged and skipped.
                        if (Path.GetExtension(filesInDefFolder[i]) == ".activity" || Path.GetExtension(filesInDefFolder[i]) == ".json")
                        {
                            IBaseFile deserializedSettings = null;
                            try
                            {
                                deserializedSettings = BaseFile.DeserializeBase(filesInDefFolder[i]);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                deserializedSettings = null;
                            }
                            finally
                            {
                                if (deserializedSettings != null && deserializedSettings.GUID == _loadedBaseSettings[id].GUID)
                                {
                                    PropertyInfo propertyDefault = deserializedSettings.GetType().GetProperty("isDefault");
                                    if (propertyDefault != null)
                                    {
                                        // The restored copy is flagged isDefault when its type has
                                        // that property, so a later PostUpdateFiles shows reset
                                        // instead of delete for it.
                                        propertyDefault.GetSetMethod().Invoke(deserializedSettings, new object[] { true });
                                    }

                                    deserializedSettings.Serialize(_files[id]);
                                    try
                                    {
                                        // Reloads from the written file so _loadedBaseSettings
                                        // holds what is on disk; on failure the entry becomes
                                        // null.
                                        _loadedBaseSettings[id] = BaseFile.DeserializeBase(_files[id]);
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                        _loadedBaseSettings[id] = null;
                                    }
                                    _filesInstances[id].buttonTitle.text = deserializedSettings.fileName;
                                    if (selectedFileId == id)
                                    {
                                        _uiSettingsBase.LoadFile(id);
                                    }

                                    found = true;
                                }
                            }

                            // Stops at the first match; if nothing matches, the user's file is
                            // left untouched.
                            if (found)
                                break;
                        }
                    }
                }
                _pendingDeleteID = -1;
            }
        }

        /// <summary>
        /// Shows the file's header in _fileInfo, anchored at that file's information button.
        /// </summary>
        public virtual void OnClickFileInfo(int id)
        {
            if (_files != null && _files.Count > id && _files[id] != null)
            {
                _fileInfo.Show(_loadedBaseSettings[id].header, _filesInstances[id].informationBtn.transform);
            }
        }

        /// <summary>
        /// Acts only while the common tab is shown, so clicking the current tab, or any tab when
        /// the state is none, does nothing.
        /// </summary>
        public void OnClickMyFiles()
        {
            if (_tabType == TabType.common)
            {
                /// First, update the color
                _commonButton.color = _disabledColor;
                _myFilesButton.color = _enabledColor;
                _tabType = TabType.myFiles;
                PostTabChange();
            }
        }

        /// <summary>
        /// Mirror of OnClickMyFiles: acts only while the my-files tab is shown.
        /// </summary>
        public void OnClickCommonFiles()
        {
            if (_tabType == TabType.myFiles)
            {
                /// First, update the color
                _myFilesButton.color = _disabledColor;
                _commonButton.color = _enabledColor;
                _tabType = TabType.common;
                PostTabChange();
            }
        }

        /// <summary>
        /// Reloads the list for the new tab, forces an immediate layout rebuild, closes the details
        /// view and opens each file whose slider came back on.
        /// </summary>
        void PostTabChange()
        {
            DisableAllFileInstances();

            RefreshFiles();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_filesContent);

            _uiSettingsBase._details.SetActive(false);
            for (int i = 0; i < _filesInstances.Count; i++)
            {
                if (_filesInstances[i].activeSlider.value)
                {
                    OnClickFile(i);
                }
            }

            if (OnTabChanged != null)
            {
                OnTabChanged();
            }
        }

        /// <summary>
        /// Turns each slider off without callbacks and hides the objects. They stay alive for reuse
        /// by index in PostUpdateFiles, and instances not reused for the new tab stay hidden.
        /// </summary>
        void DisableAllFileInstances()
        {
            if (_filesInstances != null)
            {
                for (int i = 0; i < _filesInstances.Count; ++i)
                {
                    _filesInstances[i].activeSlider.SetValue(false, false, false);
                    _filesInstances[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
