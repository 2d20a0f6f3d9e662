/*
 * Drives a save and load panel for scene state. Saving appends one session to a .json save file:
 * objects spawned from distributors, moved base-scene objects and destroyed base-scene objects.
 * Loading replays one chosen session onto the scene. The currentState property lays out the three
 * panels and their buttons, and OnClickLoad advances through them: file list, then a session list
 * when the file has several sessions, then a coroutine that rebuilds the scene. _currentFile,
 * _currentLoadedFile and _currentSession are shared by saving, loading and the base-screen
 * details.
 */
using ZALRAZO.Unity.Localization;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.UI.UIListLayout;
using ZALRAZO.Utils.IO;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.Activity.UI
{
    /// <summary>
    /// PostInit must run before any click handler, since it resolves the text fields and creates
    /// the pooled button lists that the handlers use.
    /// </summary>
    public class SceneStateScreenSave : UISettingsBase
    {
        /// <summary>
        /// Set in the inspector; fromInitCall makes PostInit force the scene snapping objects to be
        /// built, which Save and the load cache both read from SnappingOptions.
        /// </summary>
        public enum InitType
        {
            fromActivity,
            fromInitCall
        }

        private enum ScreenState
        {
            none,
            baseScreen,
            loadScreenFile,
            loadScreenSession
        }

        /// <summary>
        /// Starts at none, the enum default, so the first assignment of baseScreen in PostInit
        /// counts as a change and lays out the panels.
        /// </summary>
        private ScreenState _currentState;
        [Validator.Required]
        [Space]
        [SerializeField]
        private GameObject _loadScreenFiles;
        [Validator.Required]
        [SerializeField]
        private Transform _loadScreenFilesContent;

        [Validator.Required]
        [SerializeField]
        private GameObject _backgroundBase;
        [Validator.Required]
        [Space]
        [SerializeField]
        private GameObject _loadScreenSessions;
        [Validator.Required]
        [SerializeField]
        private Transform _loadScreenSessionsContent;

        [Validator.Required]
        [Space]
        [SerializeField]
        private Transform _loadScreenFileInfo;
        [SerializeField]
        [Validator.Required]
        private Transform _loadScreenSessionInfo;
        private ITextMeshProUGUI_Wrapper _txtFileName;
        private ITextMeshProUGUI_Wrapper _txtFileCreation;
        private ITextMeshProUGUI_Wrapper _txtFileAuthor;
        private ITextMeshProUGUI_Wrapper _txtFileLastEdit;
        private ITextMeshProUGUI_Wrapper _txtFileSessions;


        private ITextMeshProUGUI_Wrapper _txtSessionID;
        private ITextMeshProUGUI_Wrapper _txtSessionCreation;
        private ITextMeshProUGUI_Wrapper _txtSessionAuthor;
        private ITextMeshProUGUI_Wrapper _txtSessionSpawned;
        private ITextMeshProUGUI_Wrapper _txtSessionMoved;
        private ITextMeshProUGUI_Wrapper _txtSessionDeleted;

        private ITextMeshProUGUI_Wrapper _txtBaseTitle;
        private ITextMeshProUGUI_Wrapper _txtBaseCreation;
        private ITextMeshProUGUI_Wrapper _txtBaseAuthor;
        private ITextMeshProUGUI_Wrapper _txtBaseSpawned;
        private ITextMeshProUGUI_Wrapper _txtBaseMoved;
        private ITextMeshProUGUI_Wrapper _txtBaseDeleted;

        [Validator.Required]
        [Space]
        [SerializeField]
        private GameObject _filePrefab;
        [Validator.Required]
        [SerializeField]
        private GameObject _sessionPrefab;
        [Validator.Required]
        [SerializeField]
        private UIAdvancedFileBrowser _browser;
        [Validator.Required]
        [Space]
        [SerializeField]
        private Button _btnCancel;
        [Validator.Required]
        [SerializeField]
        private Button _btnSave;
        [Validator.Required]
        [SerializeField]
        private Button _btnOpenLoadScreen;
        [Validator.Required]
        [SerializeField]
        private Button _btnOpenBrowserLoad;
        [Validator.Required]
        [SerializeField]
        private Button _btnOpenBrowserSave;
        /// <summary>
        /// Pooled list buttons, grown on demand and never destroyed; entries past the current count
        /// are hidden, not removed.
        /// </summary>
        private List<GameObject> _fileInstances;
        private List<GameObject> _sessionInstances;
        /// <summary>
        /// Path picked from the list or the file browser, read by the load steps and the session
        /// details.
        /// </summary>
        private string _selectedFile = string.Empty;
        /// <summary>
        /// Session chosen in the picker; reset to -1 each time the picker opens, and set to 0 when
        /// the file has a single session.
        /// </summary>
        private int _selectedSession = -1;
        /// <summary>
        /// Index into _currentFile.sessions shown on the base screen; -1 while no file is loaded.
        /// </summary>
        private int _currentSession = -1;
        [SerializeField]
        private InitType _initType;
        /// <summary>
        /// Paths from the last folder listing; list-button callbacks and LoadFile index into it, so
        /// it stays null until the load screen has been opened once.
        /// </summary>
        private List<string> _currentFiles;
        /// <summary>
        /// In-memory save file that Save appends to; null means the next Save creates a new file.
        /// </summary>
        private SaveStateFile _currentFile;
        /// <summary>
        /// Path that _currentFile is written to and that the base screen describes.
        /// </summary>
        private string _currentLoadedFile;
        /// <summary>
        /// Lookup caches rebuilt by BuildLoadCache at each load, base-scene objects by replayId and
        /// surfaces by guid; the surface cache also gains the surfaces of instances spawned during
        /// the load, so later entries can be parented to them.
        /// </summary>
        private Dictionary<string, SnappingSettings> _cachedSceneSnappingObjectLoad;
        private Dictionary<string, SnappingSurface> _cachedSnappingSurfaceLoad;
        /// <summary>
        /// Spawned instances with their saved entry, revisited at the end of a load to remove
        /// _anchor parents.
        /// </summary>
        private Dictionary<GameObject, SaveStateEntry> _spawnedInstancesToCleanFromAnchors;
        /// <summary>
        /// Surfaces already shown during the current Save to lead up to a base-scene object or the
        /// root; CheckIfParentIsSpawnedInstance stops early when it meets one.
        /// </summary>
        private List<SnappingSurface> _decisiveNonSpawnedSurfaces = new List<SnappingSurface>();

        /// <summary>
        /// Setting a new state toggles panels and buttons together; assigning the current value
        /// does nothing, and none has no layout, so it is only stored. In both load states the load
        /// button is shown but not interactable until OnClickFile or OnClickSession enables it
        /// again.
        /// </summary>
        private ScreenState currentState
        {
            get
            {
                return this._currentState;
            }
            set
            {
                if (this._currentState != value)
                {
                    switch (value)
                    {
                        case ScreenState.baseScreen:
                            this._backgroundBase.SetActive(true);
                            this._loadScreenFiles.SetActive(false);
                            this._loadScreenSessions.SetActive(false);
                            this._loadScreenFileInfo.gameObject.SetActive(true);
                            this._loadScreenSessionInfo.gameObject.SetActive(false);
                            this._btnCancel.gameObject.SetActive(false);
                            this._btnSave.gameObject.SetActive(true);
                            this._btnOpenLoadScreen.gameObject.SetActive(true);
                            this._btnOpenLoadScreen.interactable = true;
                            this._btnOpenBrowserLoad.gameObject.SetActive(false);
                            this._btnOpenBrowserSave.gameObject.SetActive(true);
                            break;
                        case ScreenState.loadScreenFile:
                            this._backgroundBase.SetActive(false);
                            this._loadScreenFiles.SetActive(true);
                            this._loadScreenSessions.SetActive(false);
                            this._loadScreenFileInfo.gameObject.SetActive(true);
                            this._loadScreenSessionInfo.gameObject.SetActive(false);
                            this._btnCancel.gameObject.SetActive(true);
                            this._btnSave.gameObject.SetActive(false);
                            this._btnOpenLoadScreen.gameObject.SetActive(true);
                            this._btnOpenLoadScreen.interactable = false;
                            this._btnOpenBrowserLoad.gameObject.SetActive(true);
                            this._btnOpenBrowserSave.gameObject.SetActive(false);
                            break;
                        case ScreenState.loadScreenSession:
                            this._backgroundBase.SetActive(false);
                            this._loadScreenFiles.SetActive(false);
                            this._loadScreenSessions.SetActive(true);
                            this._loadScreenFileInfo.gameObject.SetActive(false);
                            this._loadScreenSessionInfo.gameObject.SetActive(true);
                            this._btnCancel.gameObject.SetActive(true);
                            this._btnSave.gameObject.SetActive(false);
                            this._btnOpenLoadScreen.gameObject.SetActive(true);
                            this._btnOpenLoadScreen.interactable = false;
                            this._btnOpenBrowserLoad.gameObject.SetActive(false);
                            this._btnOpenBrowserSave.gameObject.SetActive(false);
                            break;
                    }

                    this._currentState = value;
                }
            }
        }

        public override string name
        {
            get
            {
                return "Sauvegarde de la scène";
            }
        }

        public override bool isActivity
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Both folder properties recompute the per-user Saves path on every read, creating the
        /// directory when it is missing.
        /// </summary>
        public override string folder
        {
            get
            {
                return GetCurrentIOFolder();
            }
        }

        public override string defaultFolder
        {
            get
            {
                return GetCurrentIOFolder();
            }
        }

        /// <summary>
        /// The prefab's child order is part of the contract: each text sits at a fixed child index,
        /// so index 3 is the spawned count on the base and session panels but the last-edit date on
        /// the file panel, and reordering the hierarchy swaps what is shown.
        /// </summary>
        public override void PostInit()
        {
            Transform transform = _backgroundBase.transform.GetChild(0);
            _txtBaseTitle = transform.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtBaseCreation = transform.GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtBaseAuthor = transform.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtBaseSpawned = transform.GetChild(3).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtBaseMoved = transform.GetChild(4).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtBaseDeleted = transform.GetChild(5).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtFileName = _loadScreenFileInfo.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtFileCreation = _loadScreenFileInfo.GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtFileAuthor = _loadScreenFileInfo.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtFileLastEdit = _loadScreenFileInfo.GetChild(3).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtFileSessions = _loadScreenFileInfo.GetChild(4).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionID = _loadScreenSessionInfo.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionCreation = _loadScreenSessionInfo.GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionAuthor = _loadScreenSessionInfo.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionSpawned = _loadScreenSessionInfo.GetChild(3).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionMoved = _loadScreenSessionInfo.GetChild(4).GetComponent<ITextMeshProUGUI_Wrapper>();
            _txtSessionDeleted = _loadScreenSessionInfo.GetChild(5).GetComponent<ITextMeshProUGUI_Wrapper>();

            _fileInstances = new List<GameObject>();
            _sessionInstances = new List<GameObject>();

            if (_initType == InitType.fromInitCall)
            {
                // On force ici le build, il n'a pas nécessairement été effectué si on a lancé l'uisettingbase via le call Init.
                SnappingOptions.instance.GetSceneSnappingObjects();
            }

            currentState = ScreenState.baseScreen;
        }

        /// <summary>
        /// Each time the screen is shown it returns to the base layout and refreshes both detail
        /// panels from the loaded file, or clears them when none is loaded.
        /// </summary>
        public override void PostShow()
        {
            currentState = ScreenState.baseScreen;
            UpdateSelectedFileDetails(_currentLoadedFile);
            UpdateCurrentLoadedFileDetails();
        }

        /// <summary>
        /// Affiche le panel de chargement d'un fichier.
        /// </summary>
        public void OnClickLoad()
        {
            // Each click moves one step: from the base screen it lists the save folder, in the
            // file list it opens the selected file, and in the session list it loads the chosen
            // session.
            if (currentState == ScreenState.baseScreen)
            {
                currentState = ScreenState.loadScreenFile;
                /// On cherche les fichiers, on fait des instances hein
                string folder = GetCurrentIOFolder();
                // Only .json files at the top level of the folder are returned.
                _currentFiles = ListAllFiles(folder);
                // Creates only the buttons missing from the pool: with 3 pooled and 5 files,
                // indexes 3 and 4 are added; with 5 pooled and 3 files nothing is created.
                for (int i = _fileInstances.Count; i < _currentFiles.Count; i++)
                {
                    GameObject obj = Instantiate(_filePrefab);
                    obj.transform.SetParent(_loadScreenFilesContent);
                    obj.transform.localPosition = Vector3.zero;
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localRotation = Quaternion.identity;
                    // A fresh event drops any listeners carried over from the prefab, so each
                    // button calls only its own handler.
                    obj.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();

                    // A for loop shares one variable across all iterations, so without this copy
                    // every listener would see the final value of i.
                    int captureId = i;
                    obj.GetComponent<Button>().onClick.AddListener(() => this.OnClickFile(captureId));
                    _fileInstances.Add(obj);
                }

                // On cache des panels.
                for (int i = _currentFiles.Count; i < _fileInstances.Count; i++)
                {
                    // Buttons that were hidden before are shown again by the update loop when
                    // the list grows back.
                    _fileInstances[i].SetActive(false);
                }

                // On met à jour le set.
                for (int i = 0; i < _currentFiles.Count; i++)
                {
                    // Every listed button is reactivated and relabelled with the file name without
                    // its extension, even when it was already visible.
                    _fileInstances[i].SetActive(true);
                    _fileInstances[i].transform.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>().text = Path.GetFileNameWithoutExtension(_currentFiles[i]);
                }
            }
            else if (currentState == ScreenState.loadScreenFile)
            {
                // The selected file is read again from disk; if the result is not a SaveStateFile,
                // the screen stays unchanged.
                SaveStateFile sFile = BaseFile.DeserializeBase(_selectedFile) as SaveStateFile;
                if (sFile != null)
                {
                    // Only a file with more than one session opens the picker; a single-session
                    // file loads its session 0 right away.
                    if (sFile.sessions.Count > 1)
                    {
                        // On réinitialise 
                        _selectedSession = -1;

                        // On affiche les instancees etc.
                        currentState = ScreenState.loadScreenSession;
                        // Same pooling as the file list: missing session buttons are created,
                        // surplus ones are hidden below.
                        for (int i = _sessionInstances.Count; i < sFile.sessions.Count; i++)
                        {
                            GameObject obj = Instantiate(_sessionPrefab);
                            obj.transform.SetParent(_loadScreenSessionsContent);
                            obj.transform.localPosition = Vector3.zero;
                            obj.transform.localScale = Vector3.one;
                            obj.transform.localRotation = Quaternion.identity;
                            obj.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();

                            int captureId = i;
                            obj.GetComponent<Button>().onClick.AddListener(() => this.OnClickSession(captureId));
                            _sessionInstances.Add(obj);
                        }

                        // On cache des panels.
                        for (int i = sFile.sessions.Count; i < _sessionInstances.Count; i++)
                        {
                            _sessionInstances[i].SetActive(false);
                        }

                        // On met à jour le set.
                        for (int i = 0; i < sFile.sessions.Count; i++)
                        {
                            _sessionInstances[i].SetActive(true);
                            // Labels are one-based for the user, so the button at index 0 reads
                            // Session 1, while OnClickSession receives the zero-based index.
                            _sessionInstances[i].transform.GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>().text = string.Format("Session {0} du {1} réalisée par {2}", i + 1, sFile.sessions[i].date, sFile.sessions[i].user);
                        }

                        // No session is selected yet, so the detail panel is cleared.
                        UpdateSessionDetails(-1);
                    }
                    else
                    {
                        _selectedSession = 0;
                        // StartCoroutine runs the coroutine up to its first yield before
                        // returning, so _currentLoadedFile already holds the selected path when
                        // the details below are refreshed; the rest of the load finishes over the
                        // next frames.
                        StartCoroutine(LoadFileCoroutine());

                        currentState = ScreenState.baseScreen;
                        UpdateSelectedFileDetails(_currentLoadedFile);
                    }
                }
            }
            else if (currentState == ScreenState.loadScreenSession)
            {
                // Only the file's existence is checked here; _selectedSession comes from
                // OnClickSession, and the load button stays disabled until a session is clicked.
                if (File.Exists(_selectedFile))
                {
                    StartCoroutine(LoadFileCoroutine());

                    currentState = ScreenState.baseScreen;
                    UpdateSelectedFileDetails(_currentLoadedFile);
                }
            }
        }

        /// <summary>
        /// Revient à l'écran principal.
        /// </summary>
        public void OnClickBack()
        {
            // Leaves either load screen without loading; the file panel goes back to describing
            // the loaded file rather than the last one clicked.
            currentState = ScreenState.baseScreen;
            UpdateSelectedFileDetails(_currentLoadedFile);
        }

        /// <summary>
        /// Affiche le panel permettant de charger un fichier via l'explorateur de fichier.
        /// </summary>
        public void OnClickOtherLocation()
        {
            // The browser's window calls OnHideBrowserSelectFile when it closes, and the handler
            // acts only when result is true.
            _browser.Init();
            UIWindow window = _browser.GetComponent<UIWindow>();
            window.OnHide += OnHideBrowserSelectFile;

            UIContextMenu.focusedMenu = null;
            // The mask is *.json, matching the extension check in OnSelectOtherFile.
            _browser.fileMask = string.Format("*{0}", ".json");
            _browser.UpdateDrives();
            window.Show(true);
        }

        /// <summary>
        /// Permet d'exporter un fichier où le dossier de notre choix.
        /// </summary>
        public void OnClickSaveOtherLocation()
        {
            // Same browser setup as for loading, but closing it routes the chosen path to
            // OnSaveOtherFile.
            _browser.Init();
            UIWindow window = _browser.GetComponent<UIWindow>();
            window.OnHide += OnHideBrowserSaveFile;

            UIContextMenu.focusedMenu = null;
            _browser.fileMask = string.Format("*{0}", ".json");
            _browser.UpdateDrives();
            window.Show(true);
        }

        /// <summary>
        /// Any exception is logged and not rethrown; fields changed before the throw, such as a
        /// newly generated _currentLoadedFile or _currentFile, keep their new values.
        /// </summary>
        public override void Save()
        {
            // The session date is stored as text in the fr-FR full date/time pattern, which is how
            // the detail panels display it.
            try
            {
                // On prépare les changements de la session.
                SaveStateSession session = new SaveStateSession()
                {
                    date = DateTime.Now.ToString("F", CultureInfo.GetCultureInfo("fr-FR")),
                    user = ActivityManager.RetrieveUserName()
                };

                SaveStateFile sFile;
                // Once a file is loaded, every save appends a new session to that same file.
                // Without a loaded file, a new file is named after the current minute and becomes
                // the loaded one.
                if (_currentFile != null)
                {
                    sFile = _currentFile;
                }
                else
                {
                    // On génère un nom de fichier;
                    _currentLoadedFile = Path.Combine(GetCurrentIOFolder(), string.Format("save-{0}{1}", DateTime.Now.ToString("dd-MM-yyyy HH-mm"), ".json"));
                    // The new file is named save-dd-MM-yyyy HH-mm.json inside the per-user Saves
                    // folder; GetCurrentIOFolder has already created that folder, so this check
                    // normally finds it present.
                    if (!Directory.Exists(Path.GetDirectoryName(_currentLoadedFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(_currentLoadedFile));
                    }
                    // On repasse en création.
                    sFile = new SaveStateFile();
                    sFile.header = default(SerializationHeader);
                    _currentFile = sFile;
                    // The new file's first session will sit at index 0.
                    _currentSession = 0;
                }

                // Decisive surfaces describe the scene only as it stands during this save, so they
                // are rebuilt each time.
                _decisiveNonSpawnedSurfaces.Clear();

                // Instances from every distributor are gathered first, so the parent walk can
                // recognise an instance from any distributor, including ones listed later.
                List<DistributorSpawnedInstancesCache> spawnCaches = SnappingOptions.instance.distributorManager.distributorsSpawnCache;
                List<ITargetMoveObject> allInstances = new List<ITargetMoveObject>();
                for (int i = 0; i < spawnCaches.Count; i++)
                {
                    allInstances.AddRange(spawnCaches[i].GetAllInstances());
                }

                for (int i = 0; i < spawnCaches.Count; i++)
                {
                    IList<ITargetMoveObject> instances = spawnCaches[i].GetAllInstances();
                    foreach (ITargetMoveObject target in instances)
                    {
                        // Each spawned instance becomes one entry tagged with its distributor's
                        // GUID, which the load uses to find the distributor that spawns it again.
                        SaveStateEntry entry = new SaveStateEntry(target.transform);
                        // Distributor entries are walked before moved scene objects, so the
                        // surfaces found decisive here already shorten the walks for the objects
                        // below.
                        CheckIfParentIsSpawnedInstance(target.transform.parent, ref allInstances, ref entry);
                        entry.distributorGuid = spawnCaches[i].distributor.distributorGUID;

                        // On update le nombre de HITS !
                        entry.ApplyHits();

                        session.distributorEntries.Add(entry);
                    }
                }

                // Only base-scene objects flagged hasMoved are saved; unmoved ones are left as the
                // scene builds them.
                foreach (KeyValuePair<GameObject, SnappingSettingsSceneState> pair in SnappingOptions.instance.sceneSnappingObjects)
                {
                    if (pair.Value.hasMoved)
                    {
                        // On ne procède ici que pour les objets de la scène de base, qui ont bougés !
                        SaveStateEntry entry = new SaveStateEntry(pair.Key.transform);
                        CheckIfParentIsSpawnedInstance(pair.Key.transform.parent, ref allInstances, ref entry);
                        // On update le nombre de HITS !
                        entry.ApplyHits();
                        session.movedSnappingSettings.Add(entry);
                    }
                }

                // Destroyed base-scene objects are kept only by replayId, which the load matches
                // against its cache.
                for (int i = 0; i < SnappingOptions.instance.destroyedSceneSnappingObjects.Count; i++)
                {
                    // On ne procède ici que pour les objets de la scène de base, détruits !
                    session.destroyedSnappingSettings.Add(SnappingOptions.instance.destroyedSceneSnappingObjects[i].replayId);
                }

                // Serialize writes the whole file, earlier sessions included, to
                // _currentLoadedFile.
                sFile.sessions.Add(session);
                sFile.Serialize(_currentLoadedFile);

                UpdateSelectedFileDetails(_currentLoadedFile);
                UpdateCurrentLoadedFileDetails();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// The handler unsubscribes itself after each close, so opening the browser several times
        /// still triggers at most one load per close.
        /// </summary>
        private void OnHideBrowserSelectFile(MonoBehaviour sender, bool result)
        {
            if (result)
            {
                OnSelectOtherFile(_browser.currentFilepath);
            }
            (sender as UIWindow).OnHide -= OnHideBrowserSelectFile;
        }

        private void OnHideBrowserSaveFile(MonoBehaviour sender, bool result)
        {
            if (result)
            {
                OnSaveOtherFile(_browser.currentFilepath);
            }
            (sender as UIWindow).OnHide -= OnHideBrowserSaveFile;
        }

        /// <summary>
        /// Accepts only a .json extension, in any letter case; any other path is ignored.
        /// </summary>
        public void OnSelectOtherFile(string path)
        {
            FileInfo file = new FileInfo(path);
            if (file != null && file.Extension.ToLower() == ".json")
            {
                // Loaded as a file picked in the list: its session, or the session picker.
                _selectedFile = path;
                // Forcing the file state makes OnClickLoad skip the folder listing and go straight
                // to opening _selectedFile.
                currentState = ScreenState.loadScreenFile;
                OnClickLoad();
            }
        }

        public void OnSaveOtherFile(string path)
        {
            Debug.LogFormat("PATH={0} | {1}", path, File.Exists(path) ? File.GetAttributes(path).ToString() : "new file");
            FileInfo file = new FileInfo(path);
            if (file != null && file.Extension.ToLower() == ".json")
            {
                // The current session is added to the chosen file, or to a copy of the loaded one.
                _currentFile = File.Exists(path) ? BaseFile.DeserializeBase(path) as SaveStateFile : (_currentFile ?? new SaveStateFile());
                // _currentSession is set to the session count before Save appends, so it indexes
                // the new session: for a file with 2 sessions, the new one lands at index 2.
                _currentLoadedFile = path; _currentSession = _currentFile.sessions.Count;
                Save();
            }
        }

        /// <summary>
        /// The next save starts a new file instead of adding a session to the loaded one.
        /// </summary>
        public override void OnClickNew()
        {
            // With the path cleared, File.Exists returns false, and both panels fall back to their
            // empty texts.
            _currentFile = null;
            _currentLoadedFile = null;
            _currentSession = -1;
            currentState = ScreenState.baseScreen;
            UpdateSelectedFileDetails(_currentLoadedFile);
            UpdateCurrentLoadedFileDetails();
        }

        private void OnClickFile(int index)
        {
            // Only previews the file; nothing is loaded until the load button, enabled here, is
            // clicked again.
            _selectedFile = _currentFiles[index];
            _btnOpenLoadScreen.interactable = true;
            UpdateSelectedFileDetails(_currentFiles[index]);
        }

        private void OnClickSession(int index)
        {
            // Only previews the session; the load itself waits for the next click on the load
            // button.
            _selectedSession = index;
            _btnOpenLoadScreen.interactable = true;
            UpdateSessionDetails(index);
        }

        /// <summary>
        /// Shows session _currentSession of the in-memory file; the title uses the zero-based
        /// index, so the first session appears as session 0.
        /// </summary>
        private void UpdateCurrentLoadedFileDetails()
        {
            if (_currentFile != null)
            {
                _txtBaseTitle.text = string.Format("Fichier chargé, session {0}", _currentSession);
                _txtBaseAuthor.text = string.Format("Auteur: {0}", _currentFile.sessions[_currentSession].user);
                _txtBaseCreation.text = string.Format("Date: {0}", _currentFile.sessions[_currentSession].date);
                _txtBaseDeleted.text = string.Format("Objets de la scène de base supprimés: {0}", _currentFile.sessions[_currentSession].destroyedSnappingSettings.Count);
                _txtBaseMoved.text = string.Format("Objets de la scène de base déplacés: {0}", _currentFile.sessions[_currentSession].movedSnappingSettings.Count);
                _txtBaseSpawned.text = string.Format("Objets instanciés: {0}", _currentFile.sessions[_currentSession].distributorEntries.Count);
            }
            else
            {
                _txtBaseTitle.text = "Pas de fichier chargé";
                _txtBaseAuthor.text = string.Empty;
                _txtBaseCreation.text = string.Empty;
                _txtBaseDeleted.text = string.Empty;
                _txtBaseMoved.text = string.Empty;
                _txtBaseSpawned.text = string.Empty;
            }
        }

        private void UpdateSelectedFileDetails(string path)
        {
            // The file is deserialized on every call to read its header; a null or missing path
            // clears the panel, since File.Exists returns false for both.
            if (File.Exists(path))
            {
                SaveStateFile sFile = BaseFile.DeserializeBase(path) as SaveStateFile;

                _txtFileAuthor.text = string.Format("Auteur: {0}", sFile.header.creationAuthor);
                _txtFileCreation.text = string.Format("Date de création: {0}", sFile.header.creationTime.ToString("F", CultureInfo.GetCultureInfo("fr-FR")));
                _txtFileLastEdit.text = string.Format("Dernière édition: {0}", sFile.header.lastEditTime.ToString("F", CultureInfo.GetCultureInfo("fr-FR")));
                _txtFileName.text = string.Format("Nom du fichier: {0}", Path.GetFileNameWithoutExtension(path));
                _txtFileSessions.text = string.Format("Nombre de sessions: {0}", sFile.sessions.Count);
            }
            else
            {
                _txtFileAuthor.text = string.Empty;
                _txtFileCreation.text = string.Empty;
                _txtFileLastEdit.text = string.Empty;
                _txtFileName.text = string.Empty;
                _txtFileSessions.text = string.Empty;
            }
        }

        private void UpdateSessionDetails(int index)
        {
            // _selectedFile is read again from disk for every selection; a negative index clears
            // the panel.
            if (index >= 0)
            {
                SaveStateFile sFile = BaseFile.DeserializeBase(_selectedFile) as SaveStateFile;

                _txtSessionAuthor.text = string.Format("Auteur: {0}", sFile.sessions[index].user);
                _txtSessionCreation.text = string.Format("Date: {0}", sFile.sessions[index].date);
                _txtSessionDeleted.text = string.Format("Objets de la scène de base supprimés: {0}", sFile.sessions[index].destroyedSnappingSettings.Count);
                _txtSessionID.text = string.Format("ID de session: {0}", index);
                _txtSessionMoved.text = string.Format("Objets de la scène de base déplacés: {0}", sFile.sessions[index].movedSnappingSettings.Count);
                _txtSessionSpawned.text = string.Format("Objets instanciés: {0}", sFile.sessions[index].distributorEntries.Count);
            }
            else
            {
                _txtSessionAuthor.text = string.Empty;
                _txtSessionCreation.text = string.Empty;
                _txtSessionDeleted.text = string.Empty;
                _txtSessionID.text = string.Empty;
                _txtSessionMoved.text = string.Empty;
                _txtSessionSpawned.text = string.Empty;
            }
        }

        /// <summary>
        /// Renvoie le chemin du dossier par défaut pour les sauvegarde, fonction de l'utilisateur.
        /// </summary>
        /// <returns></returns>
        private string GetCurrentIOFolder()
        {
            string folder;
            // The Saves folder is a sibling of the user's session folder: a session path
            // A/User/Session gives A/User/Saves.
            string leftpath = NotifyManager.instance.activeUser.GetSessionPath(false);
            DirectoryInfo info = new DirectoryInfo(leftpath);
            folder = PathEx.Normalize(Path.Combine(info.Parent.FullName, "Saves"));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        private List<string> ListAllFiles(string baseFolder)
        {
            // Only the folder itself is searched, not its subfolders, and the extension is
            // compared exactly, so a .JSON file is not listed here although the browser path
            // accepts it.
            string[] allFiles = Directory.GetFiles(baseFolder);

            List<string> returnResult = new List<string>(allFiles.Length);
            for (int i = 0; i < allFiles.Length; i++)
            {
                if (Path.GetExtension(allFiles[i]) == ".json")
                {
                    returnResult.Add(allFiles[i]);
                    Debug.LogFormat(allFiles[i]);
                }
            }

            return returnResult;
        }

        IEnumerator LoadFileCoroutine()
        {
            // Loads session _selectedSession of _selectedFile over several frames, so callers must
            // set both first.
            _currentLoadedFile = _selectedFile;
            // A private SnappingOptions counter is reset through reflection before the scene is
            // restored; the field is matched by name as a string, so if that field is renamed,
            // GetField returns null and this line throws.
            typeof(SnappingOptions).GetField("_replayIdRegenerationCounter", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SnappingOptions.instance, 0);
            // Restoring destroyed base objects and destroying spawned instances brings the scene
            // back to its base state before any session data is applied.
            SnappingOptions.instance.RestoreDestroyedSceneObjects(true);
            SnappingOptions.instance.distributorManager.DestroySpawnedInstances();
            _currentFile = BaseFile.DeserializeBase(_currentLoadedFile) as SaveStateFile;

            _currentSession = _selectedSession;
            // Unity destroys objects at the end of the frame, so this wait keeps destroyed
            // instances and their surfaces out of the lookups built next.
            yield return new WaitForEndOfFrame();

            /// On prend le 1er qui match au niveau dist donc.
            BuildLoadCache();

            // Indexes the session chosen earlier; the picker only offers indexes that exist in the
            // file.
            SaveStateSession session = _currentFile.sessions[_currentSession];
            // On repositionne les objet de la scène dans le bon ordre niveau instantiation / scaling.
            session.SortSpawnedInstance();

            #region Positionnement des objets de la scène déplacé
            // First pass: moved base objects resting on base-scene surfaces, which exist before
            // any spawn.
            for (int i = 0; i < session.movedSnappingSettings.Count; i++)
            {
                if (!session.movedSnappingSettings[i].isParentedToSpawnedInstance)
                {
                    SnappingSettings settings = FindSceneSnappingsettings(session.movedSnappingSettings[i].replayId);
                    if (settings != null)
                    {
                        if (!string.IsNullOrEmpty(session.movedSnappingSettings[i].surfaceParentGuid))
                        {
                            SnappingSurface surface = FindSnappingSurface(session.movedSnappingSettings[i].surfaceParentGuid);
                            if (surface == null)
                            {
                                Debug.LogWarningFormat("[SURFACE=null]: I don't know what to do in this case... {0}", session.movedSnappingSettings[i].name);
                            }
                            else
                            {
                                settings.transform.SetParent(surface.transform);
                                settings.transform.localPosition = session.movedSnappingSettings[i].localPosition;
                                settings.transform.localScale = session.movedSnappingSettings[i].localScale;
                                settings.transform.localEulerAngles = session.movedSnappingSettings[i].localRotation;
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("I don't know what to do in this case... {0}", session.movedSnappingSettings[i].name);
                        }

                        // The object is marked as moved whether or not its surface was found, so
                        // the next Save stores it again.
                        SnappingOptions.instance.sceneSnappingObjects[settings.gameObject].hasMoved = true;
                    }
                }
            }
            #endregion

            yield return new WaitForEndOfFrame();
            // Each entry is replayed by driving the distributor as the user's hand would, with a
            // pre-point, a trigger press and an interact; the spawned object is then taken with
            // GetLastSpawnedObject for that device's side.
            for (int i = 0; i < session.distributorEntries.Count; i++)
            {
                SnappingObjectDistributor distrib = SnappingOptions.instance.distributorManager.GetDistributorFromGUID(session.distributorEntries[i].distributorGuid);
                if (distrib != null)
                {
                    IUserDevice device = GetUserDevice();
                    distrib.OnPointer(PointerEvent.onPrePoint, device);

                    device.input.buttonDown.Add(ButtonID.trigger);

                    distrib.OnInteract(device);

                    GameObject instance = distrib.GetLastSpawnedObject(device.side);
                    // The device is read again from the active user after each interaction instead
                    // of reusing the earlier reference.
                    device = GetUserDevice();
                    DeviceSnapping snapping = device as DeviceSnapping;
                    DeviceSnapping.SnappingPlaceData placeData = new DeviceSnapping.SnappingPlaceData()
                    {
                        needDestroy = false,
                        onRelease = false,
                        releaseTargetOnMountPoint = false,
                        resetTarget = false
                    };

                    SnappingSurface surface = FindSnappingSurface(session.distributorEntries[i].surfaceParentGuid);
                    Debug.LogFormat("Selected surface: {0}", surface);

                    // Private device state is set through reflection: the tick is zeroed, the
                    // trigger pressed and the target surface forced before TryToPlaceObject runs,
                    // then ForcePlaceObjectForSaveSystem applies the saved world position, scale
                    // and rotation.
                    typeof(DeviceBase).GetField("activeTick", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(device, 0);
                    device.input.buttonDown.Add(ButtonID.trigger);
                    typeof(DeviceSnapping).GetField("_lastSnappingSurface", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(snapping, surface);
                    typeof(DeviceSnapping).GetMethod("TryToPlaceObject", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(snapping, null);

                    device = GetUserDevice();
                    typeof(DeviceBase).GetField("activeTick", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(device, 0);
                    if (device is DeviceSnapping)
                    {
                        typeof(DeviceSnapping).GetMethod("ForcePlaceObjectForSaveSystem", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(device, new object[] { session.distributorEntries[i].worldPosition, session.distributorEntries[i].localScale, session.distributorEntries[i].worldRotation });
                    }

                    // On met tout à jour !
                    if (surface != null)
                    {
                        // When the surface is missing, the instance keeps its current parent, and
                        // the saved local values below apply relative to that parent.
                        instance.transform.SetParent(surface.transform);
                    }
                    else
                    {
                        Debug.LogFormat("Unable to find the surface {0}", session.distributorEntries[i].surfaceParentGuid);
                    }

                    instance.transform.localPosition = session.distributorEntries[i].localPosition;
                    instance.transform.localScale = session.distributorEntries[i].localScale;
                    instance.transform.localEulerAngles = session.distributorEntries[i].localRotation;
                    // Dictionary.Add throws on a key already present, so a repeated instance or an
                    // already cached surface guid stops the coroutine here.
                    _spawnedInstancesToCleanFromAnchors.Add(instance, session.distributorEntries[i]);
                    SnappingSurface[] allSurfaces = instance.GetComponentsInChildren<SnappingSurface>(true);
                    for (int j = 0; j < allSurfaces.Length; j++)
                    {
                        // The new instance's surfaces, inactive ones included, become findable by
                        // guid for the entries and moved objects that follow.
                        _cachedSnappingSurfaceLoad.Add(allSurfaces[j].guid, allSurfaces[j]);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Unable to find the distributor with guid == {0}", session.distributorEntries[i].distributorGuid);
                }
            }

            // Moved objects that rest on a spawned instance are placed now that the instances
            // and their surfaces exist.
            for (int i = 0; i < session.movedSnappingSettings.Count; i++)
            {
                if (session.movedSnappingSettings[i].isParentedToSpawnedInstance)
                {
                    SnappingSettings settings = FindSceneSnappingsettings(session.movedSnappingSettings[i].replayId);
                    if (settings != null && !string.IsNullOrEmpty(session.movedSnappingSettings[i].surfaceParentGuid))
                    {
                        SnappingSurface surface = FindSnappingSurface(session.movedSnappingSettings[i].surfaceParentGuid);
                        if (surface != null)
                        {
                            settings.transform.SetParent(surface.transform);
                            settings.transform.localPosition = session.movedSnappingSettings[i].localPosition;
                            settings.transform.localScale = session.movedSnappingSettings[i].localScale;
                            settings.transform.localEulerAngles = session.movedSnappingSettings[i].localRotation;
                        }
                        SnappingOptions.instance.sceneSnappingObjects[settings.gameObject].hasMoved = true;
                    }
                }
            }

            // Destroyed base objects are removed last; a replayId missing from the cache is
            // skipped.
            for (int i = 0; i < session.destroyedSnappingSettings.Count; i++)
            {
                SnappingSettings settings = FindSceneSnappingsettings(session.destroyedSnappingSettings[i]);
                if (settings != null)
                {
                    SnappingOptions.Destroy(settings.GetComponent<ITargetMoveObject>());
                }
            }

            // Waits until placement is finished before removing the _anchor parents.
            yield return new WaitForEndOfFrame();

            foreach (KeyValuePair<GameObject, SaveStateEntry> pair in _spawnedInstancesToCleanFromAnchors)
            {
                // An instance left under an object named _anchor is moved to the anchor's parent
                // and the anchor is destroyed; SetParent keeps the world pose, so the saved local
                // values are applied again relative to the new parent.
                if (pair.Key.transform.parent != null
                    && pair.Key.transform.parent.name == "_anchor")
                {
                    Transform parent = pair.Key.transform.parent;
                    pair.Key.transform.SetParent(pair.Key.transform.parent.parent);
                    UnityEngine.Object.Destroy(parent.gameObject);
                    pair.Key.transform.localPosition = pair.Value.localPosition;
                    pair.Key.transform.localEulerAngles = pair.Value.localRotation;
                    pair.Key.transform.localScale = pair.Value.localScale;
                }
            }

            UpdateCurrentLoadedFileDetails();
        }

        private void BuildLoadCache()
        {
            // Must run after the scene is reset and before any lookup, and replaces the caches
            // rather than clearing them.
            _spawnedInstancesToCleanFromAnchors = new Dictionary<GameObject, SaveStateEntry>();
            _cachedSceneSnappingObjectLoad = new Dictionary<string, SnappingSettings>(SnappingOptions.instance.sceneSnappingObjects.Count);
            foreach (KeyValuePair<GameObject, SnappingSettingsSceneState> p in SnappingOptions.instance.sceneSnappingObjects)
            {
                // Each replayId must be unique across scene objects, since Add throws on a
                // repeated key.
                _cachedSceneSnappingObjectLoad.Add(p.Value.replayId, p.Key.GetComponent<SnappingSettings>());
            }
            // FindObjectsOfType returns only active objects, so surfaces on inactive objects are
            // not cached here.
            SnappingSurface[] allSurfaces = GameObject.FindObjectsOfType<SnappingSurface>();
            _cachedSnappingSurfaceLoad = new Dictionary<string, SnappingSurface>(allSurfaces.Length);
            for (int i = 0; i < allSurfaces.Length; i++)
            {
                _cachedSnappingSurfaceLoad.Add(allSurfaces[i].guid, allSurfaces[i]);
            }
        }

        private IUserDevice GetUserDevice()
        {
            // Picks the hand that is not holding the tablet: the left device when the right one is
            // a DeviceTablet, otherwise the right one.
            if (NotifyManager.instance.activeUser.rightDevice is DeviceTablet)
            {
                return NotifyManager.instance.activeUser.leftDevice;
            }

            return NotifyManager.instance.activeUser.rightDevice;
        }

        /// <summary>
        /// Walks up from the given parent to decide whether the entry rests on a spawned instance.
        /// At each level the first matching rule wins: a base-scene snapping object or the root
        /// means no, a spawned ITargetMoveObject means yes, and a surface already known as decisive
        /// means no. The entry is passed by ref so the fields set here reach the caller's entry
        /// even if it is a value type.
        /// </summary>
        private void CheckIfParentIsSpawnedInstance(Transform transform, ref List<ITargetMoveObject> spawnedInstances, ref SaveStateEntry result)
        {
            if (SnappingOptions.instance.sceneSnappingObjects.ContainsKey(transform.gameObject))
            {
                result.isParentedToSpawnedInstance = false;
                // The surface met on the way led to a base-scene object, so later walks can stop
                // when they reach it.
                if (!result.lastHitSurface.IsDestroyed())
                {
                    _decisiveNonSpawnedSurfaces.Add(result.lastHitSurface);
                }
                return;
            }

            ITargetMoveObject moveTarget = transform.GetComponent<ITargetMoveObject>();
            // Contains is a linear search over all spawned instances, repeated at each level of
            // the walk.
            if (!moveTarget.IsDestroyed() && spawnedInstances.Contains(moveTarget))
            {
                result.isParentedToSpawnedInstance = true;
                return;
            }

            SnappingSurface surface = transform.GetComponent<SnappingSurface>();
            // Only the nearest surface is kept: a later one is recorded only while lastHitSurface
            // still reports IsDestroyed.
            if (!surface.IsDestroyed() && result.lastHitSurface.IsDestroyed())
            {
                result.lastHitSurface = surface;
                if (_decisiveNonSpawnedSurfaces.Contains(surface))
                {
                    result.isParentedToSpawnedInstance = false;
                    return;
                }
            }

            if (transform.parent == null)
            {
                result.isParentedToSpawnedInstance = false;
                if (!result.lastHitSurface.IsDestroyed())
                {
                    _decisiveNonSpawnedSurfaces.Add(result.lastHitSurface);
                }
                return;
            }
            // Recursion depth equals the number of ancestors checked before a rule matches.
            CheckIfParentIsSpawnedInstance(transform.parent, ref spawnedInstances, ref result);
        }

        private SnappingSettings FindSceneSnappingsettings(string replayId)
        {
            // Returns null for an unknown replayId; BuildLoadCache must have run first.
            SnappingSettings result = null;
            _cachedSceneSnappingObjectLoad.TryGetValue(replayId, out result);
            return result;
        }

        private SnappingSurface FindSnappingSurface(string guid)
        {
            // Returns null for an unknown guid, which the load treats as a missing surface.
            SnappingSurface result = null;
            _cachedSnappingSurfaceLoad.TryGetValue(guid, out result);
            return result;
        }

        public override void LoadFile(int fileId)
        {
            // Loads the listed save file at that index, as a click on it and on Load do.
            if (_currentFiles != null && fileId >= 0 && fileId < _currentFiles.Count)
            {
                // _currentFiles is filled only once the load screen has listed the folder; before
                // that, or for an index out of range, the call does nothing.
                OnClickFile(fileId);
                currentState = ScreenState.loadScreenFile;
                OnClickLoad();
            }
        }
    }
}
