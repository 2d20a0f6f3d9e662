/*
 * Keeps one shared snapping controller: the first active instance claims the static instance slot
 * in Awake or OnValidate, and later copies destroy themselves. Awake builds a registry of placed
 * scene objects from the serialized cache, storing each one's initial parent and local pose. It
 * then loads the scene's snapping data file, caches shader property ids and creates the loggers;
 * Start creates two hidden visual targets and a tooltip. Destroy either resets and hides
 * registered scene objects, recording them so RestoreDestroyedSceneObjects can bring them back, or
 * unregisters spawned objects from ReplayManager and destroys them. StartLoggers and
 * GenerateLogFiles act on loggers that only exist after Awake has run.
 */
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR.Snapping.Logs;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Class handling options and behaviour of the Snapping framework.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Snapping/SnappingOptions")]
    public class SnappingOptions : MonoBehaviour
    {
        /// <summary>
        /// Relative to XREnvironment.appExePath; GetSaveFolder appends the active scene name
        /// directly after the trailing slash.
        /// </summary>
        public const string __SAVE_FOLDER = "ZALRAZO/Snapping/";
        public const string __SAVE_PERMISSIONS_FOLDER = "ZALRAZO/Snapping/Permissions/";
        public const string __SNAPPING_FILE = "snapping.dat";
        public const string __REPLAY_PREFIX_NORMAL = "_011_snappingSettings_";
        public const string __REPLAY_PREFIX_PROXY = "_012_snappingProxy_";
        public const string __REPLAY_PREFIX_SPROXY = "_012_specialSnappingProxy_";
        public const string __REPLAY_PREFIX_OTHERPROXY = "_012_otherProxy_";
        public const string __REPLAY_PREFIX_DISTRIBUTOR = "_012_snappingObjectDistributor_";
        public const string __REPLAY_PREFIX_OTHER = "_013_snapping_";

        /// <summary>
        /// Counts only DeviceSnapping devices; any other IUserDevice passed to
        /// IncrementDeviceCounter leaves it unchanged.
        /// </summary>
        private int _deviceCounter = 0;
        
        internal int deviceCounter => _deviceCounter;
        public int replayIdRegenerationCounter => _replayIdRegenerationCounter;

        /// <summary>
        /// Only raised by IncrementReplayIdCounter; nothing in this class resets it.
        /// </summary>
        private int _replayIdRegenerationCounter = 0;
        
        public void IncrementDeviceCounter(IUserDevice device)
        {
            if(device is DeviceSnapping)
            {
                _deviceCounter++;
            }
        }

        public void IncrementReplayIdCounter()
        {
            _replayIdRegenerationCounter++;
        }

        /// <summary>
        /// _visualTarget01 serves Side.Left and _visualTarget02 every other side; each is created
        /// on demand here or in Start, whichever runs first.
        /// </summary>
        private VisualTarget _visualTarget01;
        private VisualTarget _visualTarget02;

        /// <summary>
        /// Needs instance to be set. The first call for a side instantiates the pooled VisualTarget
        /// prefab, gives it a fixed replay id, parents it under this object, registers it with
        /// ReplayManager and returns it inactive; later calls return that same object.
        /// </summary>
        public static VisualTarget GetVisualTarget(Side side)
        {
            if(side == Side.Left)
            {
                if (instance._visualTarget01 == null)
                {
                    instance._visualTarget01 = GameObject.Instantiate(Pool<GameObject>.Get("VisualTarget")).GetComponent<VisualTarget>();
                    // The fixed id is assigned before Register, so the target already carries it
                    // when ReplayManager records it.
                    instance._visualTarget01.GetComponent<IReplayable>().replayId = "_012_visualTarget01";
                    instance._visualTarget01.transform.SetParent(instance.transform);
                    ReplayManager.instance.Register(instance._visualTarget01);
                    instance._visualTarget01.gameObject.SetActive(false);
                }
                return instance._visualTarget01;
            }
            else
            {
                if (instance._visualTarget02 == null)
                {
                    instance._visualTarget02 = GameObject.Instantiate(Pool<GameObject>.Get("VisualTarget")).GetComponent<VisualTarget>();
                    instance._visualTarget02.GetComponent<IReplayable>().replayId = "_012_visualTarget02";
                    instance._visualTarget02.transform.SetParent(instance.transform);
                    ReplayManager.instance.Register(instance._visualTarget02);
                    instance._visualTarget02.gameObject.SetActive(false);
                }
                return instance._visualTarget02;
            }
        }

        /// <summary>
        /// Removes a moved object in one of two ways, after first detaching the target from the
        /// MountPoint of a SnappingSurface parent. If the scene registry has entries, each
        /// SnappingSettings under the target is handled on its own: registered scene objects are
        /// reset, hidden and recorded in destroyedSceneSnappingObjects, while unregistered ones are
        /// unregistered from ReplayManager and destroyed. In that branch the target's own object
        /// goes only through the SnappingSettings it carries. Otherwise every IReplayable under the
        /// target is unregistered and the whole target is destroyed.
        /// </summary>
        public static void Destroy(ITargetMoveObject target)
        {
            //remove from linked targets on MountPoint
            if(target.transform.parent != null)
            {
                SnappingSurface surface = target.transform.parent.GetComponent<SnappingSurface>();
                if(surface != null)
                {
                    MountPoint mp = surface.GetTargetOnMountPoint(target);
                    if(mp != null)
                    {
                        mp.RemoveLinkedTarget(target);
                    }
                }
            }

            //Unregister from ReplayManager
            if (instance.sceneSnappingObjects != null && instance.sceneSnappingObjects.Count > 0)
            {
                // Includes inactive children; the array is in depth-first order, so walking it
                // backwards reaches nested SnappingSettings before the ones that contain them.
                SnappingSettings[] snappingSettings = target.transform.GetComponentsInChildren<SnappingSettings>(true);
                HashSet<SnappingSettings> handled = new HashSet<SnappingSettings>();
                for (int index = snappingSettings.Length - 1; index > - 1; index--)
                {
                    if (!instance.sceneSnappingObjects.ContainsKey(snappingSettings[index].gameObject))
                    {
                        // Only a SnappingSettings with no other SnappingSettings below it is
                        // destroyed in this pass, so a destroyed object never takes a
                        // still-registered child with it.
                        SnappingSettings[] setts = snappingSettings[index].GetComponentsInChildren<SnappingSettings>(true);
                        if (setts.Length == 1)
                        {
                            IReplayable[] settingsReplayables = snappingSettings[index].GetComponentsInChildren<IReplayable>(true);
                            for (int j = 0; j < settingsReplayables.Length; j++)
                            {
                                ReplayManager.instance.Unregister(settingsReplayables[j]);
                            }
                            GameObject.Destroy(snappingSettings[index].gameObject);
                            handled.Add(snappingSettings[index]);
                        }
                    }
                    else
                    {
                        // Registered scene objects stay alive: their state is marked unmoved, an
                        // entry with the replay id and transform is queued for
                        // RestoreDestroyedSceneObjects, then the stored state's RestoreTransform
                        // is applied and the object is hidden.
                        instance.sceneSnappingObjects[snappingSettings[index].gameObject].hasMoved = false;
                        instance.destroyedSceneSnappingObjects.Add(new SnappingSettingsSceneState() { replayId = snappingSettings[index].replayId, transform = snappingSettings[index].transform});
                        instance.sceneSnappingObjects[snappingSettings[index].gameObject].RestoreTransform(snappingSettings[index].transform);
                        snappingSettings[index].gameObject.SetActive(false);
                    }
                }
                // GameObject.Destroy is deferred to the end of the frame, so objects destroyed
                // above still appear in GetComponentsInChildren, and the handled set discounts
                // them. Example: unregistered P holding unregistered C gives [P, C]; the first
                // pass destroys C but skips P (two SnappingSettings), and this pass destroys P
                // because only P remains unhandled.
                for (int index = snappingSettings.Length - 1; index > -1; index--)
                {
                    if (!instance.sceneSnappingObjects.ContainsKey(snappingSettings[index].gameObject) && !handled.Contains(snappingSettings[index]))
                    {
                        SnappingSettings[] setts = snappingSettings[index].GetComponentsInChildren<SnappingSettings>(true);
                        if (setts.Count(s => !handled.Contains(s)) == 1)
                        {
                            IReplayable[] settingsReplayables = snappingSettings[index].GetComponentsInChildren<IReplayable>(true);
                            for (int j = 0; j < settingsReplayables.Length; j++)
                            {
                                ReplayManager.instance.Unregister(settingsReplayables[j]);
                            }
                            GameObject.Destroy(snappingSettings[index].gameObject);
                            handled.Add(snappingSettings[index]);
                        }
                        else
                        {
                            Debug.LogFormat("WRONG !");
                        }
                    }
                }
            }
            else
            {
                // With no registry entries, replayables are gathered from the target and all
                // descendants. Any matching registry entry is dropped and recorded by replay id
                // only, and each replayable is unregistered before the whole target is destroyed.
                List<IReplayable> replayables = new List<IReplayable>();
                GetReplayable(target.transform, ref replayables, true);

                for (int i = 0; i < replayables.Count; i++)
                {
                    //Correspond à un snappingSettings
                    SnappingSettings set = replayables[i] as SnappingSettings;
                    if (set != null && instance.sceneSnappingObjects.ContainsKey(set.gameObject))
                    {
                        instance.sceneSnappingObjects.Remove(set.gameObject);
                        instance.destroyedSceneSnappingObjects.Add(new SnappingSettingsSceneState() { replayId = set.replayId});
                    }
                    ReplayManager.instance.Unregister(replayables[i]);
                }

                GameObject.Destroy(target.gameObject);
            }

        }

        /// <summary>
        /// Depth-first, parent before children; each transform contributes at most one IReplayable,
        /// the one GetComponent returns. With includeChilds false only the given transform is
        /// checked.
        /// </summary>
        private static void GetReplayable(Transform transform, ref List<IReplayable> replayables, bool includeChilds = true)
        {
            if(transform.GetComponent<IReplayable>() != null)
            {
                replayables.Add(transform.GetComponent<IReplayable>());
            }

            if(includeChilds)
            {
                for (int index = 0; index < transform.childCount; index++)
                {
                    GetReplayable(transform.GetChild(index), ref replayables, includeChilds);
                }
            }
        }

        /// <summary>
        /// Set by Awake or OnValidate and cleared only by the OnDestroy of the object holding it;
        /// static callers such as GetVisualTarget and Destroy require it to be non-null.
        /// </summary>
        public static SnappingOptions instance
        {
            get;
            private set;
        }

        /// <summary>
        /// True when the logs are started
        /// </summary>
        public bool loggersStarted
        {
            // Set by StartLoggers and never cleared in this class.
            get; private set;
        } = false;

        /// <summary>
        /// Does nothing if an instance exists or Resources.pool tests false. Otherwise it
        /// instantiates the pooled SnappingOptions prefab; for an active prefab Unity runs Awake
        /// during Instantiate, so the copy claims instance. OnValidate then makes sure a
        /// SnappingPermissionsManager is attached.
        /// </summary>
        public static void CheckInstance()
        {
            if (instance == null && Resources.pool)
            {
                GameObject go = Pool<GameObject>.Get("SnappingOptions");
                if (go != null)
                {
                    SnappingOptions options = GameObject.Instantiate(go).GetComponent<SnappingOptions>();
                    options.name = "SnappingOptions";
                    options.OnValidate();
                }
            }
        }

        /// <summary>
        /// Every entry must carry a SnappingSettings: Awake reads its replayId and its initial
        /// parent, local position, Euler rotation and scale into sceneSnappingObjects.
        /// </summary>
        [SerializeField]
        private GameObject[] _sceneObjectsCache;

        /// <summary>
        /// Runs only for an object active in the hierarchy. It claims instance if free, then finds
        /// or adds a SnappingPermissionsManager and calls its OnValidate so it can assign its
        /// settings; CheckInstance also calls this directly.
        /// </summary>
        private void OnValidate()
        {
            if(gameObject.activeInHierarchy)
            {
                if(instance == null)
                {
                    instance = this;
                }

                if(permissionsManager == null)
                {
                    permissionsManager = GetComponent<SnappingPermissionsManager>();
                    if(permissionsManager == null)
                    {
                        permissionsManager = gameObject.AddComponent<SnappingPermissionsManager>();
                    }
                    permissionsManager.OnValidate();
                }
            }
        }

        /// <summary>
        /// Displacement logger for SnappingHands
        /// </summary>
        public SnappingHandsLogger snappingHandLogger
        {
            get;
            private set;
        }

        /// <summary>
        /// Complexity logger
        /// </summary>
        public ComplexityManager complexityManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Events logger
        /// </summary>
        public LogEventsManager logEventsManager
        {
            get; private set;
        }

        /// <summary>
        /// Created in CreateLoggers; StartLoggers does not start it.
        /// </summary>
        public SnappingLogs logs
        {
            get; private set;
        }

        /// <summary>
        /// Log event hash key for Snapping object displacment event
        /// </summary>
        public static int snappingLogEventHash
        {
            get
            {
                // Recomputed on every read from a fixed title and description.
                return LogEvents.CalculateHash("Déplacement d'objet", "Evenements déclenchés lors du déplacement d'un objet");
            }
        }


        /// <summary>
        /// Static, so a changed value is shared by all instances and outlives OnDestroy.
        /// </summary>
        private static float _rotationSpeed = 20f;

        /// <summary>
        /// Speed at which an object rotates when the gizmos are displayed.
        /// </summary>
        public static float rotationSpeed
        {
            get
            {
                return _rotationSpeed;
            }
            set
            {
                _rotationSpeed = value;
            }
        }

        /// <summary>
        /// Compute saving folder based on current scene name.
        /// </summary>
        public static string GetSaveFolder()
        {
            // For example, an active scene named "Lab" gives <appExePath>/ZALRAZO/Snapping/Lab.
            return Path.Combine(XREnvironment.appExePath, string.Format("{0}{1}", __SAVE_FOLDER, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
        }

        /// <summary>
        /// Compute log saving folder
        /// </summary>
        public static string GetLogsFolder()
        {
            // Needs NotifyManager to have an active user; the folder comes from that user's
            // session.
            return NotifyManager.instance.activeUser.GetSessionLogPath(true);
        }


        /// <summary>
        /// Compute saving folder based on current scene name.
        /// </summary>
        public static string GetPermissionSaveFolder()
        {
            // Same layout as GetSaveFolder under the Permissions subfolder; an active scene named
            // "Lab" gives <appExePath>/ZALRAZO/Snapping/Permissions/Lab.
            return Path.Combine(XREnvironment.appExePath, string.Format("{0}{1}", __SAVE_PERMISSIONS_FOLDER, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name));
        }

        /// <summary>
        /// Saves all the snapping information for the scene.
        /// Really should not called during runtime.
        /// </summary>
        public static void SaveAllMeshData(List<SnappingSettingsData> data)
        {
            // An empty list writes nothing, so an existing file stays as it is. Otherwise the
            // scene folder is created when missing and the file is rewritten with a new header
            // each time. Only IOException is caught and logged; other exceptions reach the caller.
            try
            {
                if (data.Count > 0)
                {
                    if (!System.IO.Directory.Exists(GetSaveFolder()))
                        System.IO.Directory.CreateDirectory(GetSaveFolder());

                    string path = Path.Combine(GetSaveFolder(), __SNAPPING_FILE);
                    
                    SnappingDataFile datas = new SnappingDataFile();
                    datas.type = "SnappingDataFile";
                    datas.active = true;
                    datas.data = data;
                    datas.typeOfClass = typeof(SnappingDataFile).FullName;
                    datas.fileName = System.IO.Path.GetFileName(path);

                    datas.header = new SerializationHeader
                    {
                        firstCreation = true,
                        version = 1,
                        creationAuthor = "ZALRAZO",
                        lastAuthor = "ZALRAZO",
                    };
                    datas.Serialize(path);
                }
            }
            catch (System.IO.IOException e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The snapping information from the file
        /// </summary>
        public static Dictionary<int, SnappingSettingsData> snappingVerticeData;

        /// <summary>
        /// Loads the file containing all the informations necessary for
        /// the snapping process on start.
        /// </summary>
        public static void LoadAllMeshData()
        {
            try
            {
                // A missing file returns early and leaves snappingVerticeData unchanged, which is
                // null until a load succeeds.
                string path = System.IO.Path.Combine(GetSaveFolder(), __SNAPPING_FILE);
                if (!System.IO.File.Exists(path))
                    return;

                // The file must deserialize to a SnappingDataFile; any other type gives null here,
                // and reading datas.data then throws.
                SnappingDataFile datas = BaseFile.DeserializeBase(path) as SnappingDataFile;

                snappingVerticeData = new Dictionary<int, SnappingSettingsData>(datas.data.Count, new IntComparer());

                for (int i = 0; i < datas.data.Count; i++)
                {
                    // Keyed by the hash of each entry's guid; two entries with the same key make
                    // Add throw ArgumentException, which the IOException handler does not catch.
                    snappingVerticeData.Add(datas.data[i].guid.GetHashCode(), datas.data[i]);
                }
            }
            catch (System.IO.IOException e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Both hold 0 until an instance runs Awake, which fills them with Shader.PropertyToID
        /// results.
        /// </summary>
        public static int colorCacheID;
        public static int outlineCacheID;

        private ITooltip _tooltip;
        public SnappingPermissionsManager permissionsManager;

        /// <summary>
        /// Creates the tooltip on first read; it stays null when the pool has no Tooltip prefab.
        /// </summary>
        public ITooltip tooltipInstance
        {
            get
            {
                if (_tooltip == null)
                {
                    CreateTooltip();
                }
                return _tooltip;
            }
        }
        
        /// <summary>
        /// Parents the pooled tooltip under this object at its origin with no rotation.
        /// </summary>
        private void CreateTooltip()
        {
            GameObject toolt = Pool<GameObject>.Get("Tooltip");
            if(toolt != null)
            {
                _tooltip = GameObject.Instantiate(toolt).GetComponent<ITooltip>();
                _tooltip.transform.SetParent(transform);
                _tooltip.transform.localPosition = Vector3.zero;
                _tooltip.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Sets the text, then shows the tooltip only when the text has more than one character and
        /// the tooltip is not already enabled: "OK" shows a hidden tooltip, while "A" or "" only
        /// changes the text. It never hides the tooltip; HideTooltip does that.
        /// </summary>
        public void SetTooltipText(string text)
        {
            if (_tooltip == null)
            {
                CreateTooltip();
            }

            _tooltip.text = text;

            if (_tooltip.text.Length > 1 && !_tooltip.enabled)
            {
                _tooltip.Show(true);
            }
        }

        public void SetTooltipText(string text, Vector3 position)
        {
            if(_tooltip == null)
            {
                CreateTooltip();
            }

            // The anchor is moved before the text is set, so a tooltip shown by SetTooltipText
            // appears at the new position.
            _tooltip.anchor.position = position;
            SetTooltipText(text);
        }

        public void HideTooltip()
        {
            // Does not create a tooltip just to hide it.
            if(_tooltip != null)
            {
                _tooltip.Hide(true);
            }
        }

        public DistributorSpawnedInstancesManager distributorManager
        {
            get; private set;
        }

        /// <summary>
        /// Keyed by the cached scene GameObjects; each state holds the initial parent and local
        /// pose used when Destroy resets and hides the object.
        /// </summary>
        public Dictionary<GameObject, SnappingSettingsSceneState> sceneSnappingObjects
        {
            get;
            private set;
        }

        /// <summary>
        /// Appended by Destroy and replayed by RestoreDestroyedSceneObjects; nothing in this class
        /// removes entries, so a second restore replays the same ones.
        /// </summary>
        public List<SnappingSettingsSceneState> destroyedSceneSnappingObjects
        {
            get; private set;
        }


        private void Awake()
        {
            // The instance == this test admits an object whose OnValidate already claimed the
            // slot; any other copy destroys its own GameObject.
            if(instance == null || instance == this)
            {
                instance = this;

                distributorManager = new DistributorSpawnedInstancesManager();

                // Presized to the cache; a GameObject listed twice makes Add throw.
                sceneSnappingObjects = new Dictionary<GameObject, SnappingSettingsSceneState>(_sceneObjectsCache.Length);
                for (int i = 0; i < _sceneObjectsCache.Length; i++)
                {
                    SnappingSettingsSceneState state = new SnappingSettingsSceneState()
                    {
                        hasMoved = false,
                        replayId = _sceneObjectsCache[i].GetComponent<SnappingSettings>().replayId,
                        initialParent = _sceneObjectsCache[i].transform.parent,
                        initialLocalPosition = _sceneObjectsCache[i].transform.localPosition,
                        initialLocalRotation = _sceneObjectsCache[i].transform.localEulerAngles,
                        initialLocalScale = _sceneObjectsCache[i].transform.localScale
                    };
                    sceneSnappingObjects.Add(_sceneObjectsCache[i], state);
                }

                destroyedSceneSnappingObjects = new List<SnappingSettingsSceneState>();

                // Fills the static snappingVerticeData from the active scene's save folder.
                LoadAllMeshData();

                colorCacheID = Shader.PropertyToID("_Color");
                outlineCacheID = Shader.PropertyToID("_OutlineColor");

                MeshCache.LoadAllMeshData();

                // Loggers are only created here; StartLoggers must be called later to start them.
                CreateLoggers();
            }
            else
            {
                GameObject.Destroy(gameObject);
            }
        }

        private void Start()
        {
            // Same setup as GetVisualTarget for both sides; a target that already exists is just
            // hidden. ReplayManager.instance must exist by this point.
            if(_visualTarget01 == null)
            {
                _visualTarget01 = GameObject.Instantiate(Pool<GameObject>.Get("VisualTarget")).GetComponent<VisualTarget>();
                _visualTarget01.GetComponent<IReplayable>().replayId = "_012_visualTarget01";
                _visualTarget01.transform.SetParent(transform);
                ReplayManager.instance.Register(_visualTarget01);
                _visualTarget01.gameObject.SetActive(false);
            }
            else
            {
                _visualTarget01.gameObject.SetActive(false);
            }
            
            if (_visualTarget02 == null)
            {
                _visualTarget02 = GameObject.Instantiate(Pool<GameObject>.Get("VisualTarget")).GetComponent<VisualTarget>();
                _visualTarget02.GetComponent<IReplayable>().replayId = "_012_visualTarget02";
                _visualTarget02.transform.SetParent(transform);
                ReplayManager.instance.Register(_visualTarget02);
                _visualTarget02.gameObject.SetActive(false);
            }
            else
            {
                _visualTarget02.SetActive(false);
            }

            if (_tooltip == null)
            {
                CreateTooltip();
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                // Only the singleton clears the static data and slot; a copy destroyed in its
                // Awake leaves them untouched.
                snappingVerticeData = null;
                instance = null;
            }
        }

        private void CreateLoggers()
        {
            logEventsManager = new LogEventsManager();

            snappingHandLogger = new SnappingHandsLogger();

            complexityManager = new ComplexityManager();

            logs = new SnappingLogs();
        }

        public void StartLoggers()
        {
            // Needs the loggers created in Awake; the flag is set before they start, and logs is
            // not started here.
            loggersStarted = true;
            logEventsManager.StartLogger();
            
            snappingHandLogger.StartLogger();

            complexityManager.StartLogger();
        }

        public void GetSceneSnappingObjects()
        {
        }

        /// <summary>
        /// Generates log files for the event logger and the complexity logger
        /// </summary>
        public void GenerateLogFiles()
        {
            // Finalizes only the event and complexity logs, both into the session log folder; the
            // hand logger is not written here.
            logEventsManager.FinalizeLogFile(GetLogsFolder());
            complexityManager.FinalizeLogFile(GetLogsFolder());
        }

        /// <summary>
        /// Restores deleted objects to their initial position
        /// </summary>
        /// <param name="autoUpdateSnappingSurfaces">depuis artifice (saveLoadManager).</param>
        public void RestoreDestroyedSceneObjects(bool autoUpdateSnappingSurfaces = false)
        {
            // Each recorded state restores its object; the list itself is kept.
            for (int i = 0; i < destroyedSceneSnappingObjects.Count; i++)
            {
                destroyedSceneSnappingObjects[i].RestoreDestroyedTransform();
            }

            if(autoUpdateSnappingSurfaces)
            {
                // With the flag set, every SnappingSurface in the scene has its non-public
                // instance Start invoked through reflection so it runs again after the objects are
                // back. SnappingSurface must declare such a method, or m is null and Invoke
                // throws.
                SnappingSurface[] sfs = FindObjectsOfType<SnappingSurface>();
                MethodInfo m = typeof(SnappingSurface).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < sfs.Length; i++)
                {
                    m.Invoke(sfs[i], null);
                }
            }
        }

        public static void LogComplexityAndEvent(int logHash, string entryName, ComplexityType complexityType, Transform objectTransform, float complexityValue)
        {
            // Requires instance and its loggers; the event is added under logHash, then the
            // object, value and type are passed to ValidateComplexityObject under the same entry
            // name.
            instance.logEventsManager.AddElement(logHash, entryName);
            instance.complexityManager.ValidateComplexityObject(objectTransform,
                                                        complexityValue,
                                                        complexityType,
                                                        entryName);
        }

    
        private static ILogger _logger;

        public static ILogger logger
        {
            get
            {
                // Resolved lazily; while no ILogging implementation is registered the result stays
                // null and the lookup is retried on the next read.
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "SNAPPING");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Logs a message
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void Log(string format, params object[] paramList)
        {
            // Calls are compiled out, arguments included, unless DEBUG_SNAPPING is defined where
            // they are made.
            logger.Info(format, paramList);
        }

        /// <summary>
        /// Logs a warning
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void LogWarning(string format, params object[] paramList)
        {
            // Same DEBUG_SNAPPING rule as Log; when it is defined, logger must be non-null.
            logger.Warn(format, paramList);
        }

        /// <summary>
        /// Logs an error
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
