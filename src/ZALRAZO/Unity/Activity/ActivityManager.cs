/*
 * Runs the lifecycle of a training activity in a Unity scene. A single scene-wide instance picks
 * one configured ActivityBase and loads the settings file that activities.json names for its type.
 * It can show a directions dialog first, then starts statistics, equipment tracking and path
 * recording until EndActivity exports them to statistics.json. Each replay update tests the user's
 * position against the areas of mainAreas, counting entries and adding up time per area hash, with
 * key 0 holding time spent outside every area. In standalone mode, setting the user rebuilds the
 * activities folder from an embedded zip, copies defaults next to their Default folders and uses
 * activities.json to decide which launcher entries are locked.
 */
namespace ZALRAZO.Unity.Activity
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;

	using UnityEngine;
	using UnityEngine.UI;

	using Ionic.Zip;

	using Utils.IO;
	using Utils.JSON;
	using Utils.Log;

	using UI;
	using UI.Pages;

	using XR;
	using XR.Generic;
	using XR.Snapping;
	using XR.Tablet;
	using XR.Dialog;
	using Serialization;
	using Extensions;
	using Statistics;
	using Attributes;
	using Validator;

	/// <summary>
	/// Registered with ReplayManager in Start, so the Replay* and SaveData/LoadData methods below
	/// are driven by the replay system each frame, both while recording and while replaying.
	/// </summary>
	public class ActivityManager : MonoBehaviour, XR.IReplayable, IGameObject
	{

		/// <summary>
		/// Relative path checked with File.Exists, so it resolves against the process working
		/// directory; SetupActivityFolder extracts its contents over the activities folder,
		/// overwriting existing files.
		/// </summary>
		public const string ENCAPSULATED_ZIP = "ZALRAZO/Activities/DefaultActivities.zip";
		/// <summary>
		/// Extension of an empty marker file: GetActivitySettingsFilesFromDirectory only reads
		/// settings from a folder holding a file whose FileInfo.Extension equals this value, and
		/// Path.Combine(folder, ".activityFolder") produces exactly such a file.
		/// </summary>
		public const string __FILE_ACTIVITYFOLDER = ".activityFolder";
		/// <summary>
		/// Settings files are recognised only by these two extensions, compared case-sensitively
		/// against FileInfo.Extension.
		/// </summary>
		public const string __FILE_EXTENSION = ".activity";
		public const string __FILE_JSON_EXTENSION = ".json";

		public const int JSON_VERSION = 1;

		public static int currentUserLevel = 1;

		/// <summary>
		/// Called before loading the activity
		/// At this point, another activty can be still loaded
		/// </summary>
		public IntEvent OnPreLoadActivity;

		/// <summary>
		/// Called after loading the activity
		/// At this point, the previous activity (if any) has been destroyed
		/// </summary>
		public IntEvent OnPostLoadActivity;

		/// <summary>
		/// Raised by ReplayUpdate with the full list of areas the user is now inside, or with null
		/// once the user has left all of them; Start subscribes OnPlayerAreaChanged to it.
		/// </summary>
		public PlayerAreaChanged OnAreaChanged;

		[Optional]
		public TabletMessageBoxPopup messageBox;

		[Optional]
		public DialogController directionsDialog;

		[SerializeField, Optional]
		private UISettingsCanvas _settingsCanvas = null;

		[HideInInspector]
		public int directionsAccess = 0;

		/// <summary>
		/// Every slot must be non-null, or Start quits play mode and throws. The array index is
		/// what LoadActivity takes and what OnPreLoadActivity and OnPostLoadActivity receive.
		/// </summary>
		[SerializeField, Reorderable(false, false, false, false)]
		internal ActivityBase[] _activities = null;

		[Optional]
		public EquipmentData equipmentsData;

		[Optional]
		public PlayerPath playerPathRecorder;

		[Optional]
		public ActivityLauncher activityLauncher = null;

		private DeviceStatistics _deviceStatistics = null;
		private NavigationStatistics _navigationStatistics = null;

		/// <summary>
		/// Start computes each area's hash and uses it as the key into _areaTime and
		/// _areaInCounter.
		/// </summary>
		public AreaManager[] mainAreas;
		/// <summary>
		/// Hashes of the areas the user is in now: null until the first change, and the single key
		/// 0 once the user has left every area.
		/// </summary>
		private List<int> _currentAreas;
		/// <summary>
		/// Sum of every interval measured between _lastTime and Time.time, used as the denominator
		/// when area times are shown as shares.
		/// </summary>
		private float _totalAreaTime;
		private float _lastTime;

		/// <summary>
		/// Keys are area hashes plus the extra key 0 for time outside all areas; values are seconds
		/// of Time.time.
		/// </summary>
		private Dictionary<int,float> _areaTime = new Dictionary<int, float>(new IntComparer());
		/// <summary>
		/// Entry count per area, with the same keys as _areaTime; ReplayUpdate only increments
		/// hashes of areas just entered, so key 0 stays at 0.
		/// </summary>
		private Dictionary<int,int> _areaInCounter = new Dictionary<int, int>(new IntComparer());

		public delegate void PlayerAreaChanged(List<CubicArea> newAreas);

		private XR.IUser _activeUser = null;

		/// <summary>
		/// Copied into the user's navigation lock when the user is set, so movement stays blocked
		/// until an activity start unlocks it.
		/// </summary>
		[SerializeField]
		private bool _startLock = true;

		/// <summary>
		/// Previous EvaluateTime result. ReplayUpdate compares each new result with it, so each
		/// time warning appears only on the frame its flag first turns true.
		/// </summary>
		private ActivitySettingsTime.Result _activityTime = default;
		private bool _activityStarted = false;
		/// <summary>
		/// Holds -1 until an activity starts, then the Time.time of that start, which
		/// ExportAllStatistics uses as the base for totalTime.
		/// </summary>
		private float _activityStartTime = -1f;

		public ActivityBase currentActivity { get; private set; }

		public DeviceStatistics deviceStatistics
		{
			get
			{
				return _deviceStatistics;
			}
		}

		public NavigationStatistics navigationStatistics
		{
			get
			{
				return _navigationStatistics;
			}
		}

		/// <summary>
		/// Returns the live dictionary itself, so callers see counts change as ReplayUpdate updates
		/// them.
		/// </summary>
		public IDictionary<int, int> areaInCounter
		{
			get
			{
				return _areaInCounter;
			}
		}

		/// <summary>
		/// Set by the first Awake; any later ActivityManager destroys its own GameObject.
		/// </summary>
		public static ActivityManager instance { get; private set; }

		/// <summary>
		/// Wall-clock span since the current activity's startTime, measured with DateTime.Now
		/// rather than Time.time; needs both instance and currentActivity to be set.
		/// </summary>
		public static System.TimeSpan elapsedTime
		{
			get
			{
				return System.DateTime.Now - ActivityManager.instance.currentActivity.startTime;
			}
		}

		/// <summary>
		/// Splits a camel-case word: each uppercase letter after the first character becomes a
		/// space plus its lowercase form, so "MaxSpeedLimit" becomes "Max speed limit". Non-letter
		/// characters are copied unchanged.
		/// </summary>
		public static string GetFormattedString(string text)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (char.IsUpper(text[i]))
				{
					if (i == 0)
						builder.Append(text[i]);
					else
						builder.Append(string.Format(" {0}", char.ToLower(text[i])));
				}
				else
					builder.Append(text[i]);
			}
			return builder.ToString();
		}



		/// <summary>
		/// Builds a new ARGB32 texture with mipmaps by sampling the source bilinearly. Its size is
		/// destSize when given; otherwise it is the source size divided by sizeFactor with integer
		/// division, so 512x300 with factor 2 gives 256x150.
		/// </summary>
		public static Texture2D ResizeSpriteForEvaluation(Texture2D fromTexture, Vector2Int? destSize = null, int sizeFactor = 2)
		{
			int orgW = fromTexture.width;
			int orgH = fromTexture.height;

			int width, height;

			if (destSize.HasValue)
			{
				width = destSize.Value.x;
				height = destSize.Value.y;
			}
			else
			{
				width = orgW / sizeFactor;
				height = orgH / sizeFactor;
			}

			Texture2D newTexture = new Texture2D(width,height,TextureFormat.ARGB32,true);

			Color[] colors = new Color[width * height];
			// Each ratio reduces to 1/width or 1/height, so output column x samples normalized u =
			// x / width; for width 256, column 128 samples u = 0.5.
			float longXRatio = 1f / (float)orgW * ((float)orgW / (float)width);
			float longYRatio = 1f / (float)orgH * ((float)orgH / (float)height);
			for (int i = 0; i < colors.Length; i++)
			{
				// Index i walks row by row (x = i % width, y = i / width), the same order
				// SetPixels uses to fill the texture from its bottom-left corner.
				colors[i] = fromTexture.GetPixelBilinear(longXRatio * ((float)i % width),  longYRatio * Mathf.Floor(i / width));
			}

			newTexture.SetPixels(colors);
			newTexture.Apply();

			return newTexture;
		}

		public static string RetrieveUserName()
		{
			return NotifyManager.instance.activeUser.userName;
		}

		/// <summary>
		/// Formats seconds as French text, dropping any fraction. Under 60 only seconds are shown.
		/// For 125.7, (int)125.7 = 125, 125 / 60 = 2 and 125 - 120 = 5, giving 2 minutes and 5
		/// seconds; minutes are not capped, so 3700 gives 61 minutes 40 seconds.
		/// </summary>
		public static string GetTimeFromFloat(float time)
		{
			if (time < 60f)
			{
				return string.Format("{0} secondes", (int)time);
			}

			int minutes = (int)time / 60;
			int seconds = (int)time - minutes * 60;
			return string.Format("{0} minutes {1} secondes", minutes, seconds);
		}

		/// <summary>
		/// Runs on each frame change of the path replay. It takes, from each manager flagged
		/// includeInEvaluation, the first area containing the user's position and passes that list
		/// to the replay.
		/// </summary>
		private void OnPathPlayerReplayFrameChanged()
		{
			List<CubicArea> list = new List<CubicArea>();
			for (int i = 0; i < mainAreas.Length; i++)
			{
				if (mainAreas[i].includeInEvaluation)
				{
					if (mainAreas[i].GetFirstInside(_activeUser.transform.position) != null)
						list.Add(mainAreas[i].GetFirstInside(_activeUser.transform.position));
				}
			}

			if (playerPathRecorder != null)
			{
				playerPathRecorder.replay.ChangeCurrentArea(list);
			}
		}

		/// <summary>
		/// Linear search by managerName that returns the first match, or null when no manager has
		/// that name.
		/// </summary>
		private AreaManager GetAreaManager(string name)
		{
			AreaManager mgr = null;

			for (int i = 0; i < mainAreas.Length; i++)
			{
				if (mainAreas[i].managerName == name)
				{
					mgr = mainAreas[i];
					break;
				}
			}

			return mgr;
		}

		/// <summary>
		/// Get an area from an manager. If <see cref="managerName"/> is not knew,
		/// it returns the first occurence found.
		/// </summary>
		/// <param name="name">Area Name</param>
		/// <param name="managerName">Manager Name</param>
		public CubicArea GetArea(string name, string managerName = null)
		{
			CubicArea area = null;
			if (managerName == null)
			{
				for (int i = 0; i < mainAreas.Length; i++)
				{
					area = mainAreas[i].GetArea(name);
					if (area != null)
						break;

				}
			}
			else
			{
				// With a manager name given, the name must match a manager: a null result from
				// GetAreaManager makes this GetArea call throw a NullReferenceException.
				area = GetAreaManager(managerName).GetArea(name);
			}

			return area;
		}

		/// <summary>
		/// Tests every area of every manager whatever includeInEvaluation says, so overlapping
		/// areas from one manager can all be returned, unlike the replay frame handler.
		/// </summary>
		private List<CubicArea> GetActualPlayerAreas()
		{

			List<CubicArea> areas = new List<CubicArea>();

			for (int i = 0; i < mainAreas.Length; i++)
			{
				for (int j = 0; j < mainAreas[i].areas.Length; j++)
				{
					if (mainAreas[i].areas[j].isInside(_activeUser.transform.position))
						areas.Add(mainAreas[i].areas[j]);
				}
			}

			return areas;
		}

		/// <summary>
		/// Same search as GetArea without a manager name: managers are tried in array order and the
		/// first non-null match wins.
		/// </summary>
		public CubicArea GetFirstArea(string name)
		{
			CubicArea area = null;
			for (int i = 0; i < mainAreas.Length; i++)
			{
				area = mainAreas[i].GetArea(name);
				if (area != null)
					break;

			}

			return area;
		}

		public float totalAreaTime
		{
			get { return _totalAreaTime; }
		}

		/// <summary>
		/// Runs once a user exists, either from Start or on an active_user_change message. It locks
		/// navigation, prepares folders, and with a settings canvas makes sure the Common folder
		/// and activities.json exist before initialising the canvas and recomputing launcher locks.
		/// UpdateLockState reads activities.json, so it must come after the file is created.
		/// </summary>
		private void SetActiveUser(XR.IUser user)
		{
			_activeUser = user;
			_activeUser.activeNavigation.locked = _startLock;

			// Folder setup, zip extraction and default copying run only when the scene configures
			// at least one activity.
			if (_activities != null && _activities.Length > 0)
			{
				SetupActivityFolder();
			}

			if (_settingsCanvas)
			{
				string dir = Path.Combine(XREnvironment.activitiesPath, "Common");
				if (!Directory.Exists(dir))
				{
					CreateActivityFolderFiles("Common");
				}

				string activitiesFile = Path.Combine(XREnvironment.activitiesPath, "activities.json");
				if (!File.Exists(activitiesFile))
				{
					// activities.json is generated only when it is missing; later changes go
					// through UpdateActivitiesFile.
					CreateActiveActivitiesJSON(activitiesFile, dir);
				}

				_settingsCanvas.Init();

				if (activityLauncher)
				{
					UpdateLockState();
				}
			}
			else
			{
				// A scene that has activities requires the settings canvas; without it, play mode
				// is asked to quit and an exception is thrown.
				if (_activities != null && _activities.Length > 0)
				{
					PlayMode.Quit();
					throw new ArgumentNullException("Missing SettingsCanvas ◀ Application will be STOPPED as soon as possible");
				}

				for (int i = 0; i < _activities.Length; i++)
				{
					if (_activities[i].launcherActivity)
						_activities[i].launcherActivity.Lock(true);
				}
			}
		}

		public bool activityStarted
		{
			get { return _activityStarted; }
		}

		public float activityStartTime
		{
			get { return _activityStartTime; }
		}

		/// <summary>
		/// Returns a read-only wrapper over a fresh list, so callers cannot replace entries of
		/// _activities through it.
		/// </summary>
		public IEnumerable<IActivity> GetActivities()
		{
			List<IActivity> list = new List<IActivity>();
			for (int i = 0; i < _activities.Length; i++)
				list.Add(_activities[i]);

			return list.AsReadOnly();
		}

		/// <summary>
		/// Several activities may share an ID; all of them are returned, in array order.
		/// </summary>
		public IEnumerable<IActivity> GetActivitiesByID(ID id)
		{
			List<IActivity> list = new List<IActivity>();
			for (int i = 0; i < _activities.Length; i++)
			{
				if(_activities[i].activityID == id)
					list.Add(_activities[i]);
			}

			return list.AsReadOnly();
		}

		/// <summary>
		/// Compares exact runtime types, so subclasses of T do not match, and the loop stops at the
		/// first match, so the result holds at most one activity.
		/// </summary>
		public IEnumerable<IActivity> GetActivitiesOfType<T>()
		{
			List<IActivity> list = new List<IActivity>();
			for (int i = 0; i < _activities.Length; i++)
			{
				if(_activities[i].GetType() == typeof(T))
				{
					list.Add(_activities[i]);
					break;
				}
			}

			return list.AsReadOnly();
		}

		#region MonoBehaviour Methods

		void Awake()
		{
			if (instance == null)
				instance = this;
			else
				GameObject.Destroy(gameObject);

		}

		/// <summary>
		/// Null activity slots are rejected before anything else reads _activities. The area
		/// dictionaries are filled before OnAreaChanged is subscribed, and ReplayManager
		/// registration makes the Replay* methods run.
		/// </summary>
		void Start()
		{
			for (int i = 0; i < _activities.Length; i++)
			{
				if (_activities[i] == null)
				{
					PlayMode.Quit();
					throw new ArgumentNullException(string.Format("Activity slot at index {0} is null", i));
				}
			}

			ReplayManager.instance.Register(this);

			if (NotifyManager.instance.activeUser != null)
			{
				SetActiveUser(NotifyManager.instance.activeUser);
			}

			NotifyManager.instance.OnMessage += OnMessage;

			for (int i = 0; i < mainAreas.Length; i++)
			{
				for (int j = 0; j < mainAreas[i].areas.Length; j++)
				{
					// Each hash is computed once here. Two areas with the same hash would make
					// Dictionary.Add throw.
					mainAreas[i].areas[j].hash = mainAreas[i].areas[j].CalculateHash();
					_areaTime.Add(mainAreas[i].areas[j].hash, 0f);
					_areaInCounter.Add(mainAreas[i].areas[j].hash, 0);
				}
			}

			// Key 0 stands for being outside every area; ReplayUpdate and OnPlayerAreaChanged put
			// 0 into _currentAreas when the user leaves all areas.
			_areaTime.Add(0,0f);
			_areaInCounter.Add(0,0);

			OnAreaChanged += OnPlayerAreaChanged;

			if (directionsDialog != null)
			{
				directionsDialog.HideUIDialog();
			}

			if (!equipmentsData.IsDestroyed())
			{
				equipmentsData.Init();
				equipmentsData.mainAreas = mainAreas;
			}

			if (!playerPathRecorder.IsDestroyed())
			{
				playerPathRecorder.OnLoadFile += OnLoadPlayerPathReplay;
				playerPathRecorder.replay.OnFrameChanged += OnPathPlayerReplayFrameChanged;
			}
		}

		/// <summary>
		/// Unsubscribes and destroys the statistics only while the application is playing and
		/// NotifyManager is both instantiated and not destroyed.
		/// </summary>
		void OnDestroy()
		{
			if (instance == this)
				instance = null;

			if (PlayMode.application.isPlaying && NotifyManager.isInstantiated && NotifyManager.instance)
			{
				NotifyManager.instance.OnMessage -= OnMessage;

				if (_navigationStatistics != null) _navigationStatistics.Destroy();
				if (_deviceStatistics != null) _deviceStatistics.Destroy();
			}
		}

		#endregion

		/// <summary>
		/// Casts the integer to ID, stores it in Log.current and loads the first activity with that
		/// ID; an ID that no activity has loads nothing.
		/// </summary>
		public void LoadActivityWithID(int idInt)
		{
			ID activityID = (ID)idInt;

			global::ZALRAZO.Unity.Activity.Log.current = activityID;

			for (int i = 0; i < _activities.Length; i++)
			{
				if (_activities[i].activityID == activityID)
				{
					LoadActivity(i);
					break;
				}

			}


		}

		/// <summary>
		/// Loads an activity (if any)
		/// </summary>
		/// <remarks>
		/// 'index' parameter :
		/// -1 = no settings file chosen
		/// >= 0 = indexed activity
		/// </remarks>
		public void LoadActivity(int index)
		{
			// Loading is ignored while ReplayManager is replaying.
			if (ReplayManager.instance.state == ReplayManager.State.Replaying)
			{
				return;
			}

			string strName;

			// Index -1 starts a discovery session: no settings file and no directions, with
			// navigation unlocked right away.
			if (index < 0)
			{
				strName = "Découverte";
				XREnvironment.sessionName = "Activité de découverte";
			}
			else
			{
				// Trim removes invalid file-name characters only from both ends of the name. The
				// session number is the activity ID, or index + 1 when the ID is 0, so index 2
				// with ID 0 gives "Activité 3 - name".
				strName = (_activities[index].activityName).Trim(Path.GetInvalidFileNameChars());
				XREnvironment.sessionName = string.Format("Activité {0} - {1}", (int)(_activities[index].activityID != 0 ? _activities[index].activityID : (ID)(index + 1)), strName);
			}


			// Nothing is loaded while an activity is still alive, though the path recorder and
			// loggers below still start.
			if (currentActivity.IsDestroyed())
			{
				if (index < 0)
				{
					NotifyManager.instance.activeUser.activeNavigation.locked = false;

					if (!equipmentsData.IsDestroyed())
					{
						equipmentsData.StartActivity();
					}

					StartStatistics();

					_activityStartTime = Time.time;
					_activityStarted = true;
					NotifyManager.SendMessage(this, "activity_started");
				}
				else
				{
					if (OnPreLoadActivity != null)
						OnPreLoadActivity(index);

					// Every other activity is disabled before the chosen one is enabled.
					for (int i = 0; i < _activities.Length; i++)
					{
						if (i != index)
						{
							_activities[i].DisableActivity();
						}
					}

					for (int i = 0; i < _activities.Length; i++)
					{
						if (i == index)
						{
							JSONNode activitiesNode = ReadActivitiesFile();

							// The settings path comes from activities.json under the activity's
							// type string and is relative to activitiesPath.
							string settingsPath = Path.Combine(XREnvironment.activitiesPath, (string)activitiesNode[_activities[i].type]);
							settingsPath = PathEx.Normalize(settingsPath);

							_activities[i].EnableActivity();
							currentActivity = _activities[i];

							currentActivity.currentSettings = BaseFile.DeserializeBase(settingsPath) as ActivitySettingsBase;

							// If the file does not deserialize to ActivitySettingsBase, the
							// exception below is thrown after the activity has already been
							// enabled and made current.
							if (currentActivity.currentSettings != null)
							{
								// Counting starts at load time, and _activityTime is reset so each
								// warning can fire once for this run.
								if (currentActivity.currentSettings.settingsTime.useTime)
								{
									currentActivity.currentSettings.settingsTime.StartCounting(Time.time);
									_activityTime = new ActivitySettingsTime.Result()
									{
										firstWarning = false,
										additionalTimeElapsed = false,
										baseTimeElapsed = false
									};
								}

								// When there are directions, starting is deferred to
								// OnClickDirectionsDialog, which repeats the start steps below
								// once the user confirms.
								if (directionsDialog != null && currentActivity.currentSettings.settingsDirections != string.Empty)
								{
									// Get the dialog data
									CreateAndShowDirectionsDialog();
								}
								else
								{
									_activities[i].StartActivity();
									NotifyManager.instance.activeUser.activeNavigation.locked = false;

									if (!equipmentsData.IsDestroyed())
									{
										equipmentsData.StartActivity();
									}
									StartStatistics();
									// ReplayUpdate and ReplayUpdateRecording only run statistics,
									// level updates and timers once _activityStarted is true.
									_activityStartTime = Time.time;
									_activityStarted = true;
									_activities[i].StartLevelSequence();
									NotifyManager.SendMessage(this, "activity_started");
								}
							}
							else
							{
								throw new System.Exception("Unable to find a valid settings for this activity");
							}

						}
					}

				}
			}

			// Area time is measured from this moment, not from before the load.
			_lastTime = Time.time;
			if (!playerPathRecorder.IsDestroyed())
				playerPathRecorder.StartRecording();
			if (SnappingOptions.instance != null)
				SnappingOptions.instance.StartLoggers();
			if (index >= 0 && OnPostLoadActivity != null)
				OnPostLoadActivity(index);
		}

		/// <summary>
		/// Sends activity_finished, exports statistics, closes the last area interval, stops
		/// recording, then stops the activity, or restarts NotifyManager when the activity object
		/// is gone. _activityStarted is cleared first, so ReplayUpdate no longer updates levels or
		/// timers.
		/// </summary>
		public void EndActivity()
		{
			NotifyManager.SendMessage(this, "activity_finished", currentActivity, currentActivity.IsDestroyed() ? null : currentActivity.currentSettings);
			_activityStarted = false;

			// We cannot apply it to an IsDestroyed(currentActivity)
			// because the activity can be destroyed in the LevelSequence Controller
			if (!currentActivity.IsDestroyed())
			{
				// Only export statistics when the user interacts with the simulation
				if (currentActivity.levelSequence.IsDestroyed() ||
					!currentActivity.levelSequence.started)
				{
					if (currentActivity.tablet)
					{

						ExportAllStatistics(activityStartTime, _deviceStatistics, _navigationStatistics, currentActivity.tablet.statistics);
					}
					else
					{
						ExportAllStatistics(activityStartTime, _deviceStatistics, _navigationStatistics);
					}
				}

				// Deactivate the activity which was raising the event
				// to avoid receiving them during the end activity
				currentActivity.active = false;
			}
			else
			{
				// With no current activity, any TabletBehaviour found in the scene supplies the
				// tablet statistics.
				TabletBehaviour tablet = GameObject.FindObjectOfType<TabletBehaviour>();
				if (tablet != null)
				{
					ExportAllStatistics(activityStartTime, _deviceStatistics, _navigationStatistics, tablet.statistics);
				}
				else
				{
					ExportAllStatistics(activityStartTime, _deviceStatistics, _navigationStatistics);
				}
			}

			if (!equipmentsData.IsDestroyed())
			{
				equipmentsData.EndActivity();
			}

			// The time since the last area change is added to each current area and to the total,
			// so the final stay is counted before the counters are appended to the path recording.
			float t = Time.time;
			if (_currentAreas != null)
			{
				for (int i = 0; i < _currentAreas.Count; i++)
				{
					_areaTime[_currentAreas[i]] += (t - _lastTime);
				}
			}

			_totalAreaTime += (Time.time - _lastTime);
			_lastTime = Time.time;

			if (!playerPathRecorder.IsDestroyed())
			{
				playerPathRecorder.StopRecording();
				// Keys and Values of one unmodified Dictionary enumerate in matching order, so the
				// two arrays stay paired by index.
				playerPathRecorder.AppendAreaManager(_areaInCounter.Keys.ToArray(), _areaInCounter.Values.ToArray(), this);
			}

			if (SnappingOptions.instance != null)
				SnappingOptions.instance.GenerateLogFiles();

			if (!currentActivity.IsDestroyed())
			{
				// Last call to disable the activity
				currentActivity.StopActivity();
			}
			else
			{
				NotifyManager.instance.Restart();
			}
		}

		/// <summary>
		/// Hides the activity launcher when a recorded path is loaded for replay.
		/// </summary>
		private void OnLoadPlayerPathReplay()
		{
			if (activityLauncher != null)
			{
				activityLauncher.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Creates new collectors on each start and subscribes them to NotifyManager;
		/// ExportAllStatistics later destroys them. Navigation statistics take the current
		/// Time.time as their start.
		/// </summary>
		private void StartStatistics()
		{
			_deviceStatistics = new DeviceStatistics(_activeUser);
			_navigationStatistics = new NavigationStatistics(_activeUser, Time.time);
			NotifyManager.instance.OnMessage += _deviceStatistics.OnMessage;
			NotifyManager.instance.OnMessage += _navigationStatistics.OnMessage;
		}

		#region Static Methods

		/// <summary>
		/// Can run before Awake has set instance, by finding a UISettingsCanvas in the scene. With
		/// no settings UIs it only creates the folder. Otherwise each UI's folder gets a marker
		/// file; in the editor, unless standalone is simulated, the parent of that folder and the
		/// UI's default folder are marked instead.
		/// </summary>
		public static void CreateActivityFolderFiles(string folderName)
		{
			string path = PathEx.Normalize(Path.Combine(XREnvironment.activitiesPath, folderName));

			UISettingsCanvas tmpSCanvas = null;
			if (instance == null)
			{
				tmpSCanvas = GameObject.FindObjectOfType<UISettingsCanvas>();
			}
			else
			{
				tmpSCanvas = instance._settingsCanvas;

			}


			if (tmpSCanvas._uis.Length == 0)
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			else
			{
				for (int i = 0; i < tmpSCanvas._uis.Length; i++)
				{
					UISettingsBase set = tmpSCanvas._uis[i];
					string pathToTest = Path.Combine(path, set.folder);

					if (!XREnvironment.simulateStandalone && Application.isEditor)
					{
						DirectoryInfo dInfo = new DirectoryInfo(pathToTest);
						pathToTest = dInfo.Parent.FullName;
					}

					CreateActivityFolderFileInternal(pathToTest);

					if (!XREnvironment.simulateStandalone && Application.isEditor)
					{
						pathToTest = Path.Combine(path, set.defaultFolder);
						CreateActivityFolderFileInternal(pathToTest);
					}
				}
			}
		}

		/// <summary>
		/// Makes sure the folder exists and holds a marker file. Any file whose extension is the
		/// marker extension counts. The stream File.Create returns is disposed at once, so the
		/// empty file is not left open.
		/// </summary>
		private static void CreateActivityFolderFileInternal(string folder)
		{
			if (Directory.Exists(folder))
			{

				bool hasFile = false;

				string[] files = Directory.GetFiles(folder);

				for (int i = 0; i < files.Length; i++)
				{
					FileInfo fInfo = new FileInfo(files[i]);
					if (fInfo.Extension == __FILE_ACTIVITYFOLDER)
					{
						hasFile = true;
						break;
					}
				}

				if (!hasFile)
				{
					using (File.Create(Path.Combine(folder, __FILE_ACTIVITYFOLDER)))
					{

					}
				}
			}
			else
			{
				Directory.CreateDirectory(folder);
				using (File.Create(Path.Combine(folder, __FILE_ACTIVITYFOLDER)))
				{

				}
			}
		}

		/// <summary>
		/// Depth-first walk that collects every folder named exactly "Default" (case-sensitive),
		/// including rootDir itself and Default folders nested inside others.
		/// </summary>
		public static void GetDefaultFolders(List<string> defaultFolders, string rootDir)
		{
			DirectoryInfo dInfo = new DirectoryInfo(rootDir);
			if (dInfo.Name == "Default")
			{
				defaultFolders.Add(dInfo.FullName);
			}

			string[] dirs = Directory.GetDirectories(rootDir);
			for (int i = 0; i < dirs.Length; i++)
			{
				GetDefaultFolders(defaultFolders, dirs[i]);
			}
		}

		/// <summary>
		/// Recursively collects .activity and .json files from folders that hold a marker file. In
		/// a standalone build, or when standalone is simulated, folders named Default are skipped
		/// but their subfolders are still walked. A caller may pass the same list for both outputs.
		/// </summary>
		public static void GetActivitySettingsFilesFromDirectory(List<string> binaryFiles, List<string> jsonFiles, string dir)
		{
			DirectoryInfo dInfo = new DirectoryInfo(dir);

			bool isDefaultFolder = false;
			if (!Application.isEditor || XREnvironment.simulateStandalone)
			{
				if (dInfo.Name == "Default")
				{
					isDefaultFolder = true;
				}
			}

			if (!isDefaultFolder)
			{
				FileInfo[] fInfos = dInfo.GetFiles();

				bool hasFile = false;
				for (int i = 0; i < fInfos.Length; i++)
				{
					if (fInfos[i].Extension == __FILE_ACTIVITYFOLDER)
					{
						hasFile = true;

						if (!Application.isEditor || XREnvironment.simulateStandalone)
						{
							if (dInfo.Name == "Default")
							{
								hasFile = false;
							}
						}

						break;
					}
				}

				if (hasFile)
				{
					for (int i = 0; i < fInfos.Length; i++)
					{
						if (fInfos[i].Extension == __FILE_EXTENSION)
						{
							binaryFiles.Add(fInfos[i].FullName);
						}


						if (fInfos[i].Extension == __FILE_JSON_EXTENSION)
						{
							jsonFiles.Add(fInfos[i].FullName);
						}
					}

					// The existence pass covers the whole list, including entries added by earlier
					// calls, and walks backward so RemoveAt does not shift entries not yet
					// checked.
					for (int i = binaryFiles.Count - 1; i > -1; i--)
					{
						if (!File.Exists(binaryFiles[i]))
						{
							binaryFiles.RemoveAt(i);
						}
					}

					for (int i = jsonFiles.Count - 1; i > -1; i--)
					{
						if (!File.Exists(jsonFiles[i]))
						{
							jsonFiles.RemoveAt(i);
						}
					}

				}
			}

			string[] dirs = Directory.GetDirectories(dir);
			for (int i = 0; i < dirs.Length; i++)
			{
				GetActivitySettingsFilesFromDirectory(binaryFiles, jsonFiles, dirs[i]);
			}

		}

		/// <summary>
		/// For each settings file in a Default folder, writes a copy into the parent folder with
		/// every "default_" removed from its name, so Default/default_speed.json becomes
		/// speed.json. An existing copy that fails to deserialize is deleted and rewritten; a
		/// readable one is kept. Returns the paths it created and outputs every file of the folder.
		/// </summary>
		private static List<string> CopyDefaultSettings(string defaultDir, out string[] defaultFiles)
		{
            var parent = Directory.GetParent(defaultDir);
			defaultFiles = Directory.GetFiles(defaultDir);
			var createdFiles = new List<string>(defaultFiles.Length);

			for (int i = 0; i < defaultFiles.Length; i++)
			{
				FileInfo fInfo = new FileInfo(defaultFiles[i]);

				if ( fInfo.Extension == __FILE_EXTENSION ||
						fInfo.Extension == __FILE_JSON_EXTENSION)
				{
					string path = Path.Combine(parent.FullName, fInfo.Name.Replace("default_", string.Empty));

					if (File.Exists(path))
					{
						try
						{
							IBaseFile bFile = BaseFile.DeserializeBase(path);
						}
						catch (Exception)
						{
							File.Delete(path);
						}
					}

					if (!File.Exists(path))
					{
						createdFiles.Add(path);

						IBaseFile baseFile = null;

						try
						{
							baseFile = BaseFile.DeserializeBase(defaultFiles[i]);
						}
						catch (Exception)
						{
							baseFile = null;
						}
						finally
						{
							if (baseFile != null)
							{
								// isDefault is looked up by reflection on the runtime type; when
								// the type has no such property, nothing is written, even though
								// the path was already added to the result.
								PropertyInfo prop = baseFile.GetType().GetProperty("isDefault");
								if (prop != null)
								{
									bool def = (bool)prop.GetGetMethod().Invoke(baseFile, null);
									prop.GetSetMethod().Invoke(baseFile, new object[] { true });

									Debug.LogFormat("Copying the default file GUID={0}",baseFile.GUID);
									baseFile.Serialize(path);
								}
							}
						}
					}
				}
			}

			return createdFiles;
		}

		/// <summary>
		/// Export all statistics to a JSON file
		/// </summary>
		public static void ExportAllStatistics(float startTime, DeviceStatistics deviceStatistics, NavigationStatistics navigationStatistics, TabletStatistics tabletStatistics = null)
		{
			JSONNode rootNode = new JSONClass();

			// Version numbers of the three sections come first; totalTime is the seconds elapsed
			// since startTime.
			rootNode["deviceVERSION"].AsInt = DeviceStatistics.VERSION;
			rootNode["tabletVERSION"].AsInt = TabletStatistics.VERSION;
			rootNode["navigationVERSION"].AsInt = NavigationStatistics.VERSION;

			rootNode["totalTime"].AsFloat = Time.time - startTime;

			// Navigation and device collectors are destroyed right after their data is written;
			// tablet statistics are not destroyed here.
			if (navigationStatistics != null)
			{
				navigationStatistics.GetAllDataAsJSONNode(rootNode, startTime);
				navigationStatistics.Destroy();
			}

			// The cast to object compares the reference directly, bypassing any overloaded == on
			// the type.
			if((object)tabletStatistics != null)
			{
				tabletStatistics.GetAllDataAsJSONNode(rootNode, startTime);
			}

			if (deviceStatistics != null)
			{
				deviceStatistics.GetAllDataAsJSONNode(rootNode, startTime);
				deviceStatistics.Destroy();
			}

			// Written to the active user's session log folder, replacing any earlier
			// statistics.json there.
			string path = Path.Combine(NotifyManager.instance.activeUser.GetSessionLogPath(true), "statistics.json");
			File.WriteAllText(path, rootNode.ToString(JSONFormat.PrettyPrint));
		}

		/// <summary>
		/// Appends the area presence task when any area manager exists, the time task when the
		/// settings use a time limit, and the equipment task when equipment data is given.
		/// </summary>
		public static void AddBasicTasksInActivityReport(ref List<Task> tasks, IActivitySettings currentSettings, EquipmentData equipmentsData)
		{
			if (instance.mainAreas.Length > 0)
			{
				tasks.Add(GetAreaPresence());
			}

			if (currentSettings != null && currentSettings.settingsTime.useTime)
			{
				tasks.Add(currentSettings.settingsTime.GetTimeTaskEvaluation());
			}

			if (equipmentsData != null)
			{
				tasks.Add(equipmentsData.GetEquipmentTask());
			}
		}

		/// <summary>
		/// For each evaluated area, reports the entry count and the time spent, with a progress
		/// equal to its share of the total measured time; 30 s out of 120 s gives 0.25. The last
		/// line covers key 0, the time spent outside every area.
		/// </summary>
		public static Task GetAreaPresence()
		{
			Task task = new Task("Répartition spatiale", "Temps passé dans chaque zone");

			for (int i = 0; i < instance.mainAreas.Length; i++)
			{
				if (instance.mainAreas[i].includeInEvaluation)
				{
					foreach (CubicArea area in instance.mainAreas[i].areas)
					{
						task.AddItem(string.Format("Nombre de fois que l'utilisateur est entré dans la zone \"<b>{0}</b>\" : <b>{1}</b>", area.name, instance._areaInCounter[area.hash]), Result.None, null);
						task.AddItem(string.Format("Temps passé dans la zone \"<b>{0}</b>\" : <b>{1}</b>", area.name, GetTimeFromFloat(instance._areaTime[area.hash])), Result.None, new ScoreProgress(instance._areaTime[area.hash] / instance.totalAreaTime, true));
					}
				}
			}

			task.AddItem(string.Format("Temps passé dans d'autres zones : <b>{0}</b>", GetTimeFromFloat(instance._areaTime[0])), Result.None, new ScoreProgress(instance._areaTime[0] / instance.totalAreaTime, true));

			return task;
		}

		/// <summary>
		/// Handles NotifyManager messages. active_user_change sets the user only when none is set
		/// yet and the sender is NotifyManager. "added" and "removed" carry one object, a Component
		/// or a GameObject, whose Tool (found directly or through a TargetDefaultProxy's
		/// interactive target) is equipped or released.
		/// </summary>
		private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			if ((message == "active_user_change"))
			{
				// We can't get an active user BEFORE NotifyManager
				if(_activeUser == null && sender is NotifyManager)
				SetActiveUser(NotifyManager.instance.activeUser);

			}

			if (!equipmentsData.IsDestroyed())
			{
				if (message == "added")
				{
					// parameters[0] is read before the Length == 1 check, so these messages must
					// carry at least one parameter.
					GameObject o = parameters[0] is Component ? ((Component)parameters[0]).gameObject : parameters[0] as GameObject;
					Tool tool = o.GetComponent<Tool>();
					if (tool.IsDestroyed())
					{
						tool = o.GetComponent<TargetDefaultProxy>()?.interactiveTarget?.transform.GetComponent<Tool>();
					}

					if (parameters.Length == 1 && !tool.IsDestroyed())
					{
						equipmentsData.Equip(tool);
					}
				}

				if (message == "removed")
				{
					GameObject o = parameters[0] is Component ? ((Component)parameters[0]).gameObject : parameters[0] as GameObject;
					Tool tool = o.GetComponent<Tool>();
					if (tool.IsDestroyed())
					{
						tool = o.GetComponent<TargetDefaultProxy>()?.interactiveTarget?.transform.GetComponent<Tool>();
					}

					if (parameters.Length == 1 && !tool.IsDestroyed())
					{
						equipmentsData.Release(tool);
					}
				}
			}
		}

		/// <summary>
		/// Callback of the last time-over message box: confirming it ends the activity.
		/// </summary>
		private void OnTimeOverValidated(ZALRAZO.Unity.UI.DialogResult r)
		{
			EndActivity();
		}

		/// <summary>
		/// Closes the interval since _lastTime by adding it to each area in _currentAreas and to
		/// the total, then replaces _currentAreas. If the user has been in A since t=10 and enters
		/// B at t=25, A and the total each gain 15 s, and _currentAreas becomes the hashes of the
		/// whole list passed in. Nothing is counted before an activity starts.
		/// </summary>
		private void OnPlayerAreaChanged(List<CubicArea> actualAreas)
		{
			if (_activityStarted)
			{
				if (actualAreas != null)
				{

					if (!equipmentsData.IsDestroyed())
					{
						equipmentsData.OnPlayerAreaChanged(actualAreas);
					}

					if (_currentAreas != null)
					{
						for (int i = 0; i < _currentAreas.Count; i++)
						{
							if (_areaTime.ContainsKey(_currentAreas[i]))
								_areaTime[_currentAreas[i]] += (Time.time - _lastTime);
						}
					}

					_totalAreaTime += (Time.time - _lastTime);
					_lastTime = Time.time;

					_currentAreas = new List<int>(actualAreas.Count);
					for (int i = 0; i < actualAreas.Count; i++)
					{
						_currentAreas.Add(actualAreas[i].hash);
					}
				}
				else
				{
					// Null means the user left every area, so time from now on goes to key 0.
					for (int i = 0; i < _currentAreas.Count; i++)
					{
						if (_areaTime.ContainsKey(_currentAreas[i]))
							_areaTime[_currentAreas[i]] += (Time.time - _lastTime);
					}

					_totalAreaTime += (Time.time - _lastTime);
					_lastTime = Time.time;

					_currentAreas = new List<int>() { 0 };

				}
			}
		}

		/// <summary>
		/// Builds a one-conversation dialog in code: a header line, then the directions (or a
		/// pointer to the tablet when they exceed 300 characters), the time limit when one is used,
		/// and a tablet hint when a message box exists. Its single right-hand footer button calls
		/// OnClickDirectionsDialog, and the tablet stays locked until then.
		/// </summary>
		private void CreateAndShowDirectionsDialog()
		{
			DialogData dialog = new GameObject("__DYNAMIC_DialogData", typeof(DialogData)).GetComponent<DialogData>();

			FieldInfo fInfo = typeof(DialogData).GetField("conversations", BindingFlags.Instance | BindingFlags.NonPublic);
			Conversation[] convs = fInfo.GetValue(dialog) as Conversation[];
			convs = new Conversation[1];

			Conversation dialConv = new Conversation();
			dialConv.ID = "Directions";
			string dialText = "Consigne de l'activité:\r\n";
			if (currentActivity.currentSettings.settingsDirections.Length > 300)
				dialText = string.Format("{0}[...] Pour afficher l'intégralité de la consigne, veuillez utiliser la tablette\r\n", dialText);
			else
				dialText = string.Format("{0}{1}\r\n", dialText, currentActivity.currentSettings.settingsDirections);

			if (currentActivity.currentSettings.settingsTime != null && currentActivity.currentSettings.settingsTime.useTime)
				dialText = string.Format("{0}Vous avez {1} pour effectuer l'activité.\r\n", dialText, GetTimeFromFloat(currentActivity.currentSettings.settingsTime.timeLimit));

			if (messageBox != null)
				dialText = string.Format("{0}\r\n<i>Vous pouvez accéder aux consignes à partir de la tablette virtuelle</i>", dialText);

			dialConv.dialogText = dialText;

			FooterButtonContent dialBtn1 = new FooterButtonContent();
			dialBtn1.Type = XR.Dialog.UI.FooterButton.Type.Right;
			dialBtn1.OnClick = new UnityEngine.Events.UnityEvent();
			dialBtn1.OnClick.AddListener(OnClickDirectionsDialog);
			dialConv.footersButtons = new List<FooterButtonContent>() { dialBtn1 };

			convs[0] = dialConv;

			directionsDialog.activeConversation = dialConv;
			directionsDialog.UpdateConversationAndShowUIDialog("Directions");
			NotifyManager.SendMessage(this, "tablet_lock");
		}

		/// <summary>
		/// Runs the start that LoadActivity deferred, once the directions are confirmed. It unlocks
		/// navigation and the tablet, starts the activity, equipment and statistics, sets the start
		/// time and flag, then begins the level sequence. The dialog component is disabled last.
		/// </summary>
		private void OnClickDirectionsDialog()
		{
			NotifyManager.instance.activeUser.activeNavigation.locked = false;
			NotifyManager.SendMessage(this, "tablet_unlock");

			currentActivity.StartActivity();
			directionsDialog.HideUIDialog();

			if (!equipmentsData.IsDestroyed())
			{
				equipmentsData.StartActivity();
			}

			StartStatistics();

			_activityStartTime = Time.time;
			_activityStarted = true;
			currentActivity.StartLevelSequence();

			NotifyManager.SendMessage(this, "activity_started");

			directionsDialog.enabled = false;
		}

		/// <summary>
		/// In standalone or simulated mode, rebuilds the default settings each time the user is
		/// set. It deletes the settings files in every Default folder, extracts the zip over
		/// activitiesPath and copies defaults into their parent folders. Parent files matching no
		/// copied default count as user files and are re-saved with isDefault cleared.
		/// activity_folders_ready is sent in every mode.
		/// </summary>
		private void SetupActivityFolder()
		{
			if (!Application.isEditor || XREnvironment.simulateStandalone)
			{
				string activitiesPath = XREnvironment.activitiesPath;
				DirectoryInfo dInfo = null;
				List<string> defaultFolders = new List<string>();
				GetDefaultFolders(defaultFolders, activitiesPath);

				for (int i = 0; i < defaultFolders.Count; i++)
				{
					dInfo = new DirectoryInfo(defaultFolders[i]);
					FileInfo[] files = dInfo.GetFiles();
					for (int j = 0; j < files.Length; j++)
					{
						if (files[j].Extension == __FILE_EXTENSION || files[j].Extension == __FILE_JSON_EXTENSION)
						{
							File.Delete(files[j].FullName);
						}
					}
				}

				if (File.Exists(ENCAPSULATED_ZIP))
				{
					// The zip is read from an open FileStream, and files already on disk are
					// overwritten without prompting.
					using (ZipFile zip = ZipFile.Read(new FileStream(ENCAPSULATED_ZIP, FileMode.Open)))
					{
						zip.ExtractAll(activitiesPath, ExtractExistingFileAction.OverwriteSilently);
						Debug.LogFormat("Extracted default files to {0}", activitiesPath);
					}
				}

				// Default folders are searched again, since the extraction may have added new
				// ones.
				defaultFolders.Clear();
				GetDefaultFolders(defaultFolders, activitiesPath);

				for (int i = 0; i < defaultFolders.Count; i++)
				{
					string[] defaultFiles = null;
					CopyDefaultSettings(defaultFolders[i], out defaultFiles);

					DirectoryInfo parentInfo = new DirectoryInfo(defaultFolders[i]).Parent;
					FileInfo[] parentFiles = parentInfo.GetFiles();

					for (int j = 0; j < parentFiles.Length; j++)
					{
						if (parentFiles[j].Extension == __FILE_EXTENSION || parentFiles[j].Extension == __FILE_JSON_EXTENSION)
						{
							bool isUserFile = true;
							for (int k = 0; k < defaultFiles.Length; k++)
							{
								// A parent file is a copied default when its name equals a default
								// file's name with "default_" removed; with default_a.json in
								// Default, a.json is not treated as a user file.
								string copiedName = new FileInfo(defaultFiles[k]).Name.Replace("default_", string.Empty);
								if (parentFiles[j].Name == copiedName)
								{
									isUserFile = false;
									break;
								}
							}

							if (isUserFile)
							{
								IBaseFile baseFile = null;

								try
								{
									baseFile = BaseFile.DeserializeBase(parentFiles[j].FullName);
								}
								catch (Exception)
								{
									baseFile = null;
								}
								finally
								{
									if (baseFile != null)
									{
										PropertyInfo prop = baseFile.GetType().GetProperty("isDefault");
										if (prop != null)
										{
											prop.GetSetMethod().Invoke(baseFile, new object[] { false });
											baseFile.Serialize(parentFiles[j].FullName);
										}
									}
								}
							}
						}
					}
				}
			}

			NotifyManager.SendMessage(this, "activity_folders_ready");
		}

		#endregion

		#region JSON Activities File

		/// <summary>
		/// Reads and parses activities.json from activitiesPath; File.ReadAllText throws if the
		/// file is missing. SetActiveUser creates the file when a settings canvas is present.
		/// </summary>
		internal static JSONNode ReadActivitiesFile()
		{
			string activitiesFile = Path.Combine(XREnvironment.activitiesPath, "activities.json");
			string json_content = File.ReadAllText(activitiesFile);
			return JSONNode.Parse(json_content);
		}

		/// <summary>
		/// This methods iterates over the content to find an activities with these types
		/// </summary>
		private void CreateActiveActivitiesJSON(string activitiesFile, string directory)
		{
			// Scans each subfolder of directory, with one list collecting both .activity and .json
			// files. The first file that deserializes as an active ActivitySettingsBase ends that
			// subfolder's scan and is stored, relative to activitiesPath, under its matching
			// activity type. A later subfolder with the same type replaces that entry.
			JSONNode newNode = new JSONClass();
			// Get activity files
			string[] userDirs = Directory.GetDirectories(directory);
			for (int i = 0; i < userDirs.Length; i++)
			{
				List<string> binaryFiles = new List<string>();
				GetActivitySettingsFilesFromDirectory(binaryFiles, binaryFiles, userDirs[i]);

				if (binaryFiles.Count > 0)
				{
					for (int j = 0; j < binaryFiles.Count; j++)
					{
						try
						{
							var def = BaseFile.DeserializeBase(binaryFiles[j]) as ActivitySettingsBase;
							if(def != null && def.active)
							{
								for (int k = 0; k < _activities.Length; k++)
								{
									if(def.type == _activities[k].type)
									{
										newNode[_activities[k].type] = PathEx.MakeRelative(XREnvironment.activitiesPath, binaryFiles[j]);
										break;
									}
								}
							break;
							}
						}
						catch (IOException e)
						{
							Debug.LogException(e);
						}
					}
				}
			}

			File.WriteAllText(activitiesFile, newNode.ToString(JSONFormat.PrettyPrint));
		}

		/// <summary>
		/// Deserializes fileName to learn its type, so the file must still load even when removing.
		/// Each activity of that type then points to the file by relative path, or gets an empty
		/// entry when removeEntry is true. activities.json is rewritten and launcher locks are
		/// recomputed.
		/// </summary>
		internal void UpdateActivitiesFile(string fileName, bool removeEntry = false)
		{
			ActivitySettingsBase settings = BaseFile.DeserializeBase(fileName) as ActivitySettingsBase;

			JSONNode mainNode = ReadActivitiesFile();

			if (mainNode == null)
				mainNode = new JSONClass();

			for (int i = 0; i < _activities.Length; i++)
			{
				if (_activities[i].type == settings.type)
				{
					if (!removeEntry)
					{
						mainNode[_activities[i].type] = PathEx.MakeRelative(XREnvironment.activitiesPath, fileName);
					}
					else
					{
						mainNode[_activities[i].type] = string.Empty;
					}
				}
			}

			File.WriteAllText(Path.Combine(XREnvironment.activitiesPath, "activities.json"), mainNode.ToString(JSONFormat.PrettyPrint));
			if (activityLauncher)
			{
				UpdateLockState();
			}
		}

		/// <summary>
		/// Locks or unlocks each launcher entry from activities.json; an entry unlocks only when
		/// its path is set, forceLock is off and the file deserializes. In standalone mode a path
		/// inside a Default folder is redirected to its parent copy (X/Default/default_a.json
		/// becomes X/a.json), and the new relative path is saved back.
		/// </summary>
		private void UpdateLockState()
		{
			JSONNode activitiesNode = ReadActivitiesFile();

			if (activitiesNode != null)
			{
				bool hasChanged = false;

				for (int i = 0; i < _activities.Length; i++)
				{

					string filePath = (string)activitiesNode[_activities[i].type];
					if (!string.IsNullOrEmpty(filePath))
					{
						if (!_activities[i].launcherActivity.forceLock)
						{
							string filePathRes = PathEx.Normalize(Path.Combine(XREnvironment.activitiesPath, filePath));

							if (!Application.isEditor || XREnvironment.simulateStandalone)
							{
								DirectoryInfo dInfo = new DirectoryInfo(filePathRes);

								if (dInfo.Parent.Name.ToLower() == "default")
								{
									string activityPath = dInfo.Parent.Parent.ToString();

									string fileName = Path.GetFileName(filePathRes);
									fileName = fileName.Replace("default_", string.Empty);

									activityPath = PathEx.Normalize(Path.Combine(activityPath, fileName));

									filePathRes = activityPath;
									hasChanged = true;
									Debug.Log("Converting to default");
								}
							}

							if (File.Exists(filePathRes))
							{
								try
								{
									var settings = BaseFile.DeserializeBase(filePathRes) as ActivitySettingsBase;

									_activities[i].launcherActivity.Unlock(true);

									if (hasChanged)
									{
										filePathRes = PathEx.MakeRelative(XREnvironment.activitiesPath, filePathRes);
										activitiesNode[_activities[i].type] = PathEx.Normalize(filePathRes);
									}
								}
								catch (Exception)
								{
									Debug.LogError("Unable to load the activity file !");
									_activities[i].launcherActivity.Lock(true);
								}
							}
							else
							{
								Debug.LogErrorFormat("Unable to locate the activity file {0} !", filePathRes);
								_activities[i].launcherActivity.Lock(true);

							}
						}
						else
						{
							_activities[i].launcherActivity.Lock(true);
						}
					}
					else
					{
						_activities[i].launcherActivity.Lock(true);
					}
				}

				if (hasChanged)
				{
					File.WriteAllText(Path.Combine(XREnvironment.activitiesPath, "activities.json"), activitiesNode.ToString(JSONFormat.PrettyPrint));
				}
			}
		}

		/// <summary>
		/// Method only called by UI
		/// </summary>
		internal string GetActiveSettings(string typeToFind)
		{
			JSONNode activitiesNode = ReadActivitiesFile();
			string path = string.Empty;

			if (activitiesNode != null)
			{
				for (int i = 0; i < _activities.Length; i++)
				{
					if (_activities[i].type == typeToFind)
					{
						string filePath = (string)activitiesNode[_activities[i].type];
						if (!string.IsNullOrEmpty(filePath))
						{
							path = filePath;
						}
						break;
					}
				}
			}

			return path;
		}
		#endregion

		#region Statistics Methods

		/// <summary>
		/// Reused across SaveData calls until data.SaveFrame returns true; a fresh instance is
		/// created on the next call.
		/// </summary>
		private FrameData _frameDataCache;

		/// <summary>
		/// Payload saved in each replay frame. Equality compares activityIndex and the
		/// activitySettings array reference, not the array contents.
		/// </summary>
		private class FrameData : IEquatable<FrameData>
		{
			public int activityIndex;
			public byte[] activitySettings;

			public FrameData()
			{

			}
			public override bool Equals(object obj)
			{
				FrameData other = obj as FrameData;
				if (other == null)
					return false;

				if (activityIndex != other.activityIndex)
					return false;

				if (activitySettings != other.activitySettings)
					return false;

				return true;
			}

			public bool Equals(FrameData other)
			{
				if (activityIndex != other.activityIndex)
					return false;

				if (activitySettings != other.activitySettings)
					return false;

				return true;
			}

			public override int GetHashCode()
			{
				int hash = 13;
				hash = hash * 7 + activityIndex.GetHashCode();
				hash = hash * 7 + activitySettings.GetHashCode();
				return hash;
			}

			public override string ToString()
			{
				return base.ToString();
			}
		}

		/// <summary>
		/// Fetches the ACTIVITY logger from the registered ILogging implementation on first use.
		/// While none is registered it stays null and is looked up again on the next access.
		/// </summary>
		public static Utils.Log.ILogger logger
		{
			get {
				if(_logger == null)
				{
					var logging = Utils.Implementator.Get<Utils.Log.ILogging>();
					if (logging != null)
						_logger = logging.Get("UnityLogger", "ACTIVITY");
				}
				return _logger;
			}
		}
		/// <summary>
		/// Calls to Log, LogWarning and LogError are dropped unless the DEBUG_ACTIVITY symbol is
		/// defined at the calling site.
		/// </summary>
		[Conditional("DEBUG_ACTIVITY")]
		public static void Log (string format, params object[] paramList)
		{
			logger.Info(format,paramList);
		}

		[Conditional("DEBUG_ACTIVITY")]
		public static void LogWarning (string format, params object[] paramList)
		{
			logger.Warn(format,paramList);
		}
		[Conditional("DEBUG_ACTIVITY")]
		public static void LogError (string format, params object[] paramList)
		{
			logger.Error(format,paramList);
		}

		#region IGameObject implementation

		/// <summary>
		/// The explicit IGameObject members forward to the MonoBehaviour's own transform,
		/// gameObject and enabled.
		/// </summary>
		Transform IGameObject.transform {
			get {
				return base.transform;
			}
		}

		GameObject IGameObject.gameObject {
			get {
				return base.gameObject;
			}
		}

		bool IGameObject.enabled {
			get {
				return base.enabled;
			}
			set {
				base.enabled = value;
			}
		}

		#endregion
		private static Utils.Log.ILogger _logger = null;
		#endregion

		#region IReplayable
		/// <summary>
		/// The setter keeps only a ReplayData&lt;FrameData&gt;; any other IReplayData type becomes
		/// null through the as cast.
		/// </summary>
		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		public XR.IReplayData replayData
		{
			get
			{
				return data;
			}
			set
			{
				data = value as ReplayData<FrameData>;
			}
		}

		/// <summary>
		/// Fixed identifier for the replay system; assignments through the setter are ignored.
		/// </summary>
		public string replayId
		{
			get
			{
				return "_000001_ActivityManager";
			}
			set
			{
			}
		}

		public void ReplayAwake()
		{
		}

		public void ReplayPreUpdate()
		{

		}

		/// <summary>
		/// While recording, feeds both statistics collectors every update once an activity has
		/// started. Every path that sets _activityStarted calls StartStatistics first, so both
		/// collectors exist by then.
		/// </summary>
		public void ReplayUpdateRecording()
		{
			if (_activityStarted)
			{
				_deviceStatistics.Process();
				_navigationStatistics.Process();
			}
		}

		public void ReplayUpdateReplaying()
		{
			if (data.lastFrameLoaded)
			{
			}

		}

		/// <summary>
		/// Detects newly entered areas by checking the current containment list against the hashes
		/// in _currentAreas. An entry fires OnAreaChanged, sends player_area_changed and increments
		/// each entered area's counter; leaving one area while still inside another raises nothing.
		/// While an activity runs, it then advances the level sequence and checks the time limits.
		/// </summary>
		public void ReplayUpdate()
		{
			if (_activeUser != null)
			{
				// Check areas
				List<CubicArea> actualAreas = GetActualPlayerAreas();
				List<CubicArea> enteredAreas = new List<CubicArea>(actualAreas.Count);
				bool hasChanged = false;
				for (int i = 0; i < actualAreas.Count; i++)
				{
					bool hasArea = false;
					if (_currentAreas != null)
					{
						for (int j = 0; j < _currentAreas.Count; j++)
						{
							if (actualAreas[i].hash == _currentAreas[j])
							{
								hasArea = true;
								break;
							}
						}
					}

					if (!hasArea)
					{
						enteredAreas.Add(actualAreas[i]);
						hasChanged = true;
					}
				}

				if (hasChanged)
				{
					if (OnAreaChanged != null)
					{
						OnAreaChanged(actualAreas);
					}

					NotifyManager.SendMessage(this, "player_area_changed");

					for (int i = 0; i < enteredAreas.Count; i++)
					{
						_areaInCounter[enteredAreas[i].hash]++;
					}

					// The current set is replaced when something was entered. It then holds
					// every area the user is in now, not just the new ones.
					_currentAreas = new List<int>(actualAreas.Count);
					for (int i = 0; i < actualAreas.Count; i++)
					{
						_currentAreas.Add(actualAreas[i].hash);
					}
				}
				else if (actualAreas.Count == 0 && _currentAreas != null && _currentAreas[0] != 0)
				{
					// Leaving every area: the handler counts the stay and the time goes to key 0.
					if (OnAreaChanged != null)
					{
						OnAreaChanged(null);
					}

					_currentAreas = new List<int>() { 0 };
				}
			}

			if (_activityStarted && !currentActivity.IsDestroyed())
			{
				if ( currentActivity.currentSettings != null && 
					!currentActivity.levelSequence.IsDestroyed() &&
					currentActivity.levelSequence.started)
				{
					currentActivity.levelSequence.DoUpdate();
				}

				if (currentActivity.currentSettings != null && currentActivity.currentSettings.settingsTime.useTime)
				{
					// Each flag is compared with the previous result, so a firstWarning that goes
					// from false to true shows the remaining-time box once; the next frame
					// compares true with true.
					ActivitySettingsTime.Result r = currentActivity.currentSettings.settingsTime.EvaluateTime();
					
					if(!_activityTime.firstWarning && r.firstWarning)
					{
						// The message shows timeLimit minus firstWarningTime, so 600 and 480 give
						// "2 minutes 0 secondes".
						messageBox.ShowMessageBox(string.Format("Il vous reste encore {0}", GetTimeFromFloat(currentActivity.currentSettings.settingsTime.timeLimit - currentActivity.currentSettings.settingsTime.firstWarningTime)), "Temps restant");
					}

					if (!_activityTime.baseTimeElapsed && r.baseTimeElapsed)
					{
						messageBox.ShowMessageBox(string.Format("Temps limite écoulé!\r\nDu temps supplémentaire vous a été accordé : +{0}", GetTimeFromFloat(currentActivity.currentSettings.settingsTime.additionnalTime)), "Temps écoulé");
					}

					if (!_activityTime.additionalTimeElapsed && r.additionalTimeElapsed)
					{
						// The last box locks navigation and, once confirmed, ends the activity
						// through OnTimeOverValidated.
						messageBox.ShowMessageBox("Temps additionnel écoulé!\r\nRéessayez ou baissez la difficulté", "Temps écoulé", null, ZALRAZO.Unity.UI.MessageBoxButtons.OK, OnTimeOverValidated);
						_activeUser.activeNavigation.locked = true;
					}

					_activityTime = r;
				}
			}
		}

		public void ReplayPostUpdate()
		{
		}

		/// <summary>
		/// Saves the cached FrameData for this tick, creating one when none is cached.
		/// </summary>
		public void SaveData(long tick, long subtick)
		{
			if (_frameDataCache == null)
			{
				_frameDataCache = new FrameData();
			}

			if (data.SaveFrame(tick, subtick, _frameDataCache))
			{
				_frameDataCache = null;
			}
		}

		/// <summary>
		/// Playback only restores the frame data for this tick; no activity state is changed here.
		/// </summary>
		public void LoadData(long tick, long subtick, float ratio)
		{
			data.LoadFrame(tick, subtick, ratio);
		}

		#endregion

	}
}
