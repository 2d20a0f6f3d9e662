using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// The per-frame engine of the XR objects. Every registered IReplayable gets, each frame:
	/// in Update, ReplayPreUpdate, then (Replaying) LoadData for the replayed tick and
	/// ReplayUpdateReplaying, or (Recording) ReplayUpdateRecording, then ReplayUpdate; in
	/// LateUpdate, (Recording) SaveData for the recorded tick, then ReplayPostUpdate (where
	/// UserInput samples the input that the next frame uses). The recording keeps one frame per
	/// tick in memory, in each object's ReplayData.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Manager/Replay Manager")]
	[DisallowMultipleComponent]
	public class ReplayManager : MonoBehaviour
	{
		public enum State
		{
			Recording,
			Replaying,

			REPLAY = Replaying,
		}

		public delegate void OnStateChangeDelegate(State state);

		/// <summary>
		/// Raised when state changes.
		/// </summary>
		public event OnStateChangeDelegate OnStateChange;

		#region Singleton

		[NonSerialized]
		private static ReplayManager _instance = null;

		public static ReplayManager GetOrCreateInstance()
		{
			if (_instance == null || _instance.Equals(null))
			{
				_instance = null;
				// No new object while the application quits.
				if (!PreDefaultTime.applicationQuit)
				{
					ReplayManager found = FindObjectOfType<ReplayManager>();
					if (found == null)
					{
						GameObject go = new GameObject("ReplayManager");
						// AddComponent runs Awake, which assigns _instance.
						found = go.AddComponent<ReplayManager>();
					}
					_instance = found;
				}
			}
			return _instance;
		}

		public static ReplayManager instance
		{
			get { return GetOrCreateInstance(); }
		}

		public static bool isInstantiated
		{
			get { return _instance != null && !_instance.Equals(null); }
		}

		/// <summary>
		/// The time singleton running first in the frame.
		/// </summary>
		public static PreDefaultTime preDefaultTime
		{
			get { return PreDefaultTime.instance; }
		}

		/// <summary>
		/// The time singleton running last in the frame.
		/// </summary>
		public static PostDefaultTime postDefaultTime
		{
			get { return PostDefaultTime.instance; }
		}

		#endregion

		#region Ticks

		private static long _currentTick = 0;

		/// <summary>
		/// Frames run by the manager since the application started; it only grows (devices
		/// compare it with the tick they were given a user at).
		/// </summary>
		public static long currentTick
		{
			get { return _currentTick; }
		}

		/// <summary>
		/// Text put before the replay logs: the current tick.
		/// </summary>
		public static string prefix
		{
			get { return string.Format("[{0}]", _currentTick); }
		}

		/// <summary>
		/// Tick of the recording being made, or of the frame being replayed. It starts again from
		/// zero with RestartRecordFromZero and when the replay starts.
		/// </summary>
		private long _tick = 0;

		/// <summary>
		/// Last tick saved by the recording.
		/// </summary>
		private long _lastRecordedTick = -1;

		#endregion

		#region State

		[SerializeField]
		private State _state = State.Recording;

		/// <summary>
		/// Replaying plays the recording back from its first tick; Recording records from the
		/// next tick on.
		/// </summary>
		public State state
		{
			get { return _state; }
			set
			{
				if (_state != value)
				{
					_state = value;
					// Replay starts at the beginning of the recording; recording goes on after
					// its last saved tick.
					_tick = _state == State.Replaying ? 0 : System.Math.Max(0, _lastRecordedTick);
					RaiseStateChange();
				}
			}
		}

		private void RaiseStateChange()
		{
			if (OnStateChange != null)
			{
				OnStateChange(_state);
			}
		}

		/// <summary>
		/// Starts the recording again at tick zero. clearData empties every recorded frame;
		/// notifyStateChange raises OnStateChange (Recording) even when the state is unchanged.
		/// </summary>
		public void RestartRecordFromZero(bool clearData, bool notifyStateChange)
		{
			_tick = 0;
			_lastRecordedTick = -1;
			if (clearData)
			{
				foreach (IReplayable replayable in Snapshot())
				{
					if (!IsDestroyed(replayable) && replayable.replayData != null)
					{
						replayable.replayData.Clear();
					}
				}
			}

			bool changed = _state != State.Recording;
			_state = State.Recording;
			if (changed || notifyStateChange)
			{
				RaiseStateChange();
			}
		}

		#endregion

		#region Registry

		private readonly List<IReplayable> _replayables = new List<IReplayable>();
		private readonly Dictionary<string, IReplayable> _byId = new Dictionary<string, IReplayable>();

		/// <summary>
		/// A new unique replay id.
		/// </summary>
		public static string GenerateReplayId()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Adds an object to the frame loop and calls its ReplayAwake. An object without an id,
		/// or with the id of another registered object, gets a new id.
		/// </summary>
		public void Register(IReplayable replayable)
		{
			if (IsDestroyed(replayable) || _replayables.Contains(replayable))
			{
				return;
			}

			IReplayable other;
			if (string.IsNullOrEmpty(replayable.replayId) || (_byId.TryGetValue(replayable.replayId, out other) && other != replayable && !IsDestroyed(other)))
			{
				if (!string.IsNullOrEmpty(replayable.replayId))
				{
					LogWarning("Replay id {0} of {1} is already used, a new one is given", replayable.replayId, replayable.GetName());
				}
				replayable.replayId = GenerateReplayId();
			}

			_replayables.Add(replayable);
			_byId[replayable.replayId] = replayable;
			Log("Register {0}", replayable.GetName());

			replayable.ReplayAwake();
		}

		public void Unregister(IReplayable replayable)
		{
			if (replayable == null)
			{
				return;
			}
			if (_replayables.Remove(replayable))
			{
				IReplayable registered;
				if (replayable.replayId != null && _byId.TryGetValue(replayable.replayId, out registered) && registered == replayable)
				{
					_byId.Remove(replayable.replayId);
				}
			}
		}

		public bool IsRegistered(IReplayable replayable)
		{
			return replayable != null && _replayables.Contains(replayable);
		}

		/// <summary>
		/// Id by which target can be found again during a replay: the replay id of the registered
		/// object on its GameObject, else the path of its GameObject prefixed with "/". Null for
		/// no target.
		/// </summary>
		public string GetReplayUniqueId(object target)
		{
			GameObject go = GetGameObject(target);
			if (go == null)
			{
				return null;
			}

			IReplayable replayable = target as IReplayable;
			if (replayable != null && IsRegistered(replayable))
			{
				return replayable.replayId;
			}
			foreach (IReplayable item in _replayables)
			{
				if (!IsDestroyed(item) && item.gameObject == go)
				{
					return item.replayId;
				}
			}

			return GetPath(go);
		}

		/// <summary>
		/// The component T of the object that GetReplayUniqueId gave id for; default when there is
		/// none.
		/// </summary>
		public T GetReplayObjectComponent<T>(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return default(T);
			}

			GameObject go = null;
			IReplayable replayable;
			if (_byId.TryGetValue(id, out replayable) && !IsDestroyed(replayable))
			{
				if (replayable is T)
				{
					return (T)replayable;
				}
				go = replayable.gameObject;
			}
			else if (id.StartsWith("/"))
			{
				go = GameObject.Find(id);
			}

			if (go == null)
			{
				return default(T);
			}

			foreach (Component component in go.GetComponents<Component>())
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		private static GameObject GetGameObject(object target)
		{
			if (target == null || target.Equals(null))
			{
				return null;
			}
			if (target is GameObject)
			{
				return (GameObject)target;
			}
			if (target is Component)
			{
				return ((Component)target).gameObject;
			}
			if (target is IGameObject)
			{
				return ((IGameObject)target).gameObject;
			}
			return null;
		}

		private static string GetPath(GameObject go)
		{
			StringBuilder path = new StringBuilder();
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				path.Insert(0, t.name);
				path.Insert(0, "/");
			}
			return path.ToString();
		}

		private static bool IsDestroyed(IReplayable replayable)
		{
			return replayable == null || replayable.Equals(null);
		}

		private IReplayable[] Snapshot()
		{
			// Hooks may register or unregister objects, so the loop walks a copy.
			return _replayables.ToArray();
		}

		/// <summary>
		/// Only live objects whose GameObject is active take part in a frame.
		/// </summary>
		private static bool IsRunning(IReplayable replayable)
		{
			if (IsDestroyed(replayable))
			{
				return false;
			}
			GameObject go = replayable.gameObject;
			return go != null && go.activeInHierarchy;
		}

		#endregion

		#region Serializer

		/// <summary>
		/// Text form of recorded values, for the replay logs.
		/// </summary>
		public class Serializer
		{
			public string SerializeAsString(object value)
			{
				if (value == null)
				{
					return "null";
				}
				if (value is string)
				{
					return (string)value;
				}
				if (value is IEnumerable)
				{
					List<string> items = new List<string>();
					foreach (object item in (IEnumerable)value)
					{
						items.Add(SerializeAsString(item));
					}
					return string.Format("[{0}]", string.Join(",", items.ToArray()));
				}
				return value.ToString();
			}
		}

		private readonly Serializer _serializer = new Serializer();

		public Serializer serializer
		{
			get { return _serializer; }
		}

		#endregion

		#region MonoBehaviour

		private void Awake()
		{
			if (_instance == null || _instance.Equals(null))
			{
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else if (_instance != this)
			{
				// Only one manager runs the frames.
				Destroy(this);
			}
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void Update()
		{
			_currentTick++;
			_tick++;

			IReplayable[] replayables = Snapshot();

			foreach (IReplayable replayable in replayables)
			{
				if (IsRunning(replayable))
				{
					Call(replayable, "ReplayPreUpdate", replayable.ReplayPreUpdate);
				}
			}

			if (_state == State.Replaying)
			{
				foreach (IReplayable replayable in replayables)
				{
					if (IsRunning(replayable))
					{
						IReplayable r = replayable;
						Call(r, "LoadData", () => r.LoadData(_tick, 0, 0.0f));
					}
				}
				foreach (IReplayable replayable in replayables)
				{
					if (IsRunning(replayable))
					{
						Call(replayable, "ReplayUpdateReplaying", replayable.ReplayUpdateReplaying);
					}
				}
			}
			else
			{
				foreach (IReplayable replayable in replayables)
				{
					if (IsRunning(replayable))
					{
						Call(replayable, "ReplayUpdateRecording", replayable.ReplayUpdateRecording);
					}
				}
			}

			foreach (IReplayable replayable in replayables)
			{
				if (IsRunning(replayable))
				{
					Call(replayable, "ReplayUpdate", replayable.ReplayUpdate);
				}
			}
		}

		private void LateUpdate()
		{
			IReplayable[] replayables = Snapshot();

			if (_state == State.Recording)
			{
				foreach (IReplayable replayable in replayables)
				{
					if (IsRunning(replayable))
					{
						IReplayable r = replayable;
						Call(r, "SaveData", () => r.SaveData(_tick, 0));
					}
				}
				_lastRecordedTick = _tick;
			}

			foreach (IReplayable replayable in replayables)
			{
				if (IsRunning(replayable))
				{
					Call(replayable, "ReplayPostUpdate", replayable.ReplayPostUpdate);
				}
			}
		}

		/// <summary>
		/// One object's failure is logged and does not stop the others.
		/// </summary>
		private static void Call(IReplayable replayable, string hook, Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				LogError("{0} {1} failed on {2}: {3}", prefix, hook, replayable.GetName(), e.Message);
			}
		}

		#endregion

		#region Logger

		private static ILogger _logger;

		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "REPLAYMANAGER");
					}
				}
				return _logger;
			}
		}

		[System.Diagnostics.Conditional("DEBUG_REPLAYMANAGER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_REPLAYMANAGER")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		public static void LogError(string format, params object[] paramList)
		{
			if (logger != null)
			{
				logger.Error(format, paramList);
			}
		}

		#endregion
	}
}
