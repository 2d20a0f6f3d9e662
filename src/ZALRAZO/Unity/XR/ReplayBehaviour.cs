/*
 * Gives a game object a replay id and registers it with the replay manager, but records and
 * replays nothing itself. Every replay hook is empty, and it exposes no replay data.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {
	[AddComponentMenu("ZALRAZO/Replayable/Replay Behaviour [IReplayable]")]
	[DisallowMultipleComponent]
	public class ReplayBehaviour: MonoBehaviour, IReplayable {

		public string _replayId = null;

		[ContextMenu("Generate a new Replay Id")]
		public void GenerateReplayId() {
			_replayId = ReplayManager.GenerateReplayId();
		}

		void Reset() {
			GenerateReplayId();
		}

		void Start() {
			// Reset is an editor callback, so an object that still has no serialized id gets one
			// here before it registers. An id that already exists is kept.
			if (replayId == null) {
				GenerateReplayId();
			}
			// GetOrCreateInstance is used here, so registration does not rely on a manager already
			// being in the scene.
			ReplayManager.GetOrCreateInstance().Register(this);
		}

		public void ReplayAwake() {
		}

		public void ReplayPreUpdate() {
		}

		public void ReplayUpdateRecording() {
		}

		public void ReplayUpdateReplaying() {
		}

		public void ReplayUpdate() {
		}

		public void ReplayPostUpdate() {
		}

		public void SaveData(long tick, long subtick) {
		}

		public void LoadData(long tick, long subtick, float ratio) {
		}

		/// <summary>
		/// The getter always returns null and the setter throws the value away, so this component
		/// stores no frames.
		/// </summary>
		public IReplayData replayData {
			get {
				return null;
			}
			set {
			}
		}

		public string replayId {
			get {
				return _replayId;
			}
			set {
				_replayId = value;
			}
		}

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
	}
}
