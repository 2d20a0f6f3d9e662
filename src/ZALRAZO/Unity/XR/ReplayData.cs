/*
 * Records one object's timeline of frame values for replay and reads it back by tick. SaveFrame
 * appends a value only when it differs from the last one stored, and maps each tick in keyFraming
 * to the index of the newest stored value, so a run of equal frames shares one entry. LoadFrame
 * looks up a recorded tick, puts that tick's value in fd1 and the value stored for the following
 * tick in fd2, and keeps the caller's interpolation ratio. The public lists hold the recording,
 * the non-serialized fields hold playback state, and Clear resets both.
 */
using UnityEngine;
using MiscUtil;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// T must have a parameterless constructor; deduplication uses T.Equals, so frames compare by
	/// value only when T is a value type or overrides Equals.
	/// </summary>
	public class ReplayData<T> : IReplayData where T : new()
    {
		//FIELDS
		[System.NonSerialized] protected long _tick;
		[System.NonSerialized] protected float _ratio;
        [System.NonSerialized] private T _fd1;
        [System.NonSerialized] private T _fd2;

        public List<T> frameData = new List<T>();

        /// <summary>
        /// Maps each tick to an index in frameData, kept sorted by tick; several ticks can point to
        /// the same index when their frames were equal.
        /// </summary>
        public SortedList<long, int> keyFraming = new SortedList<long, int>();

		protected IReplayable replayable;

		//CONSTRUCTORS
		public ReplayData() {
			replayable = null;
		}
		public ReplayData(IReplayable replayable) {
			this.replayable = replayable;
		}

		// ### ### ### ### ###

        public long tick {
			get {
				return _tick;
			}
		}

        public float ratio {
            get {
                return _ratio;
            }
            set {
                _ratio = value;
            }
        }

        public T fd1 {
            get {
                return _fd1;
            }
        }

        public T fd2 {
            get {
                return _fd2;
            }
        }

		//METHODS
		public bool ValidateContent(long tick, long subtick)
		{
			// Only whether the tick was recorded decides the result; subtick is not read.
			bool result = false;

			if(keyFraming.ContainsKey(tick)) {
				result = true;
			}

			return result;
		}
        /// <summary>
        /// The tick must be in keyFraming, or the first lookup throws. fd2 falls back to fd1 when
        /// tick is at least keyFraming.Count - 1 (with 100 keyframes, ticks 99 and up) or when tick
        /// + 1 was never recorded.
        /// </summary>
        public void Get(long tick, out T fd1, out T fd2)
        {
            int i = keyFraming[tick];

            fd1 = frameData[i];
            
            if(tick >= keyFraming.Count - 1) {
                fd2 = fd1;
            }
            else {
                try {
                    // A missing tick + 1 throws KeyNotFoundException here, which the catch turns
                    // into fd2 = fd1.
                    i = keyFraming[tick + 1];
                    fd2 = frameData[i];
                }
                catch(System.Exception) {
                    fd2 = fd1;
                }
            }
        }

        [System.NonSerialized]
        private T _previousfd1;
        public T previousfd1 {
            get {
                return _previousfd1;
            }
        }

        [System.NonSerialized]
        private bool _lastFrameLoaded = false;

        public bool lastFrameLoaded {
            get {
                return _lastFrameLoaded;
            }
        }

		/// <summary>
		/// Returns false and leaves fd1, fd2, tick and ratio unchanged when the tick was not
		/// recorded; lastFrameLoaded always mirrors the return value.
		/// </summary>
		public bool LoadFrame(long tick, long subtick, float ratio = 0.0f)
		{
            _lastFrameLoaded = false;

			// Load datas if there is at least 1 datas saved
			if(ValidateContent(tick, subtick)) {
				// Get datas
                Get(tick, out _fd1, out _fd2);

                if(!_fd1.Equals(_previousfd1)) {
                    _previousfd1 = _fd1;
                }
                _lastFrameLoaded = true;

				//set tick
				_tick = tick;
				_ratio = ratio;
			}

            // Return true if done
            return _lastFrameLoaded;
		}

        [System.NonSerialized]
        private bool _lastFrameSaved = false;
        public bool lastFrameSaved {
            get {
                return _lastFrameSaved;
            }
        }

        /// <summary>
        /// Returns true only when a new value was stored, and tick is updated only then. Saving A
        /// at tick 0, A at tick 1 and B at tick 2 stores [A, B] with keys 0→0, 1→0 and 2→1; saving
        /// an existing tick again points it at the newest frame.
        /// </summary>
        public bool SaveFrame(long tick, long subtick, T fd)
		{
            _lastFrameSaved = false;

			// Consecutive equal frames are not duplicated; the tick still gets a keyframe pointing
			// at the last stored frame, and the first frame is always stored.
			if(frameData.Count == 0 || !fd.Equals(frameData.LastOrDefault())) {
				// Save followed data
				frameData.Add(fd);

                // General saving success
                _lastFrameSaved = true;

				//Set tick
				_tick = tick;
			}
				

			// Keep last framing positions
			if(keyFraming.ContainsKey(tick)) {
				keyFraming[tick] = frameData.Count - 1;
			}
			else {
				keyFraming.Add(tick, frameData.Count - 1);
			}

            return _lastFrameSaved;
		}

        #region Debug
        /// <summary>
        /// Empty when no replayable was passed to the constructor.
        /// </summary>
        private string GetOwnerName()
        {
            return replayable != null ? replayable.gameObject.name : string.Empty;
        }

		public override string ToString()
		{
            return string.Format("ReplayData {0} frameData.Count = {1}", GetOwnerName(), frameData.Count());
        }
        #endregion

        /// <summary>
        /// Empties the recording and the playback state; after this, LoadFrame returns false for
        /// every tick until frames are saved again.
        /// </summary>
        public void Clear()
        {
            frameData.Clear();
            keyFraming.Clear();
            
            // Last frame
            _tick = 0;
            _ratio = 0;
            _previousfd1 = default(T);
            _fd1 = default(T);
            _fd2 = default(T);
            _lastFrameLoaded = false;
        }

        #region Logger

        private static ZALRAZO.Utils.Log.ILogger _logger;
        /// <summary>
        /// Resolved and cached like NotifyManager's logger, but the static field is separate for
        /// each closed type ReplayData&lt;T&gt;, so each T resolves and caches its own.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger {
            get {
                if(_logger == null) {
                    ZALRAZO.Utils.Log.ILogging logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if(logging != null) {
                        _logger = logging.Get("UnityLogger", "REPLAY");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls are removed from callers compiled without DEBUG_REPLAY.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_REPLAY")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_REPLAY")]
        public static void LogWarning(string format, params object[] paramList) {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_REPLAY")]
        public static void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
