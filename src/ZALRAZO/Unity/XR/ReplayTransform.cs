/*
 * Records the transform's world position, rotation and lossy scale into a ReplayData buffer each
 * time SaveData is called. During replay it sets the transform by interpolating between the two
 * frames fd1 and fd2 that LoadData selected. It registers with ReplayManager.instance in Start and
 * unregisters when destroyed.
 */
using System;

using UnityEngine;

namespace ZALRAZO.Unity.XR {

	[DisallowMultipleComponent]
	[AddComponentMenu("ZALRAZO/Replayable/Replay Transform [IReplayable]")]
	public class ReplayTransform: MonoBehaviour, IReplayable {

		/// <summary>
		/// Frame data for the replay system
		/// Saves the position, rotation and scale of the transform.
		/// </summary>
		class FrameData {
			public Vector3 position;
			public Quaternion rotation;
			public Vector3 scale;

			/// <summary>
			/// Two frames are equal only when all three fields compare equal with Unity's ==
			/// operators for Vector3 and Quaternion.
			/// </summary>
			public override bool Equals(System.Object obj) {
				bool isEqual = (obj is FrameData);
				if (isEqual) {
					if (this.position != (obj as FrameData).position) {
						isEqual = false;
					}
					if (this.rotation != (obj as FrameData).rotation) {
						isEqual = false;
					}
					if (this.scale != (obj as FrameData).scale) {
						isEqual = false;
					}
				}
				return isEqual;
			}

			public override int GetHashCode() {
				// Combines the three hashes as ((13*7 + position)*7 + rotation)*7 + scale.
				int hash = 13;
				hash = (hash * 7) + position.GetHashCode();
				hash = (hash * 7) + rotation.GetHashCode();
				hash = (hash * 7) + scale.GetHashCode();
				return hash;
			}

			public override string ToString() {
				return string.Format("{0} Transform: {1} {2} {3}", ReplayManager.prefix, position, rotation, scale);
			}
		}

		public string _replayId = null;

		/// <summary>
		/// Holds one reusable FrameData between SaveData calls, so no new object is allocated until
		/// the buffer has taken the current one.
		/// </summary>
		private FrameData _frameDataCache = null;

		ReplayData<FrameData> data = new ReplayData<FrameData>();


		[ContextMenu("Generate a new Replay Id")]
		public void GenerateReplayId() {
			_replayId = ReplayManager.GenerateReplayId();
		}

		void Reset() {
			GenerateReplayId();
		}

		void Start() {
			ReplayManager.instance.Register(this);
		}

		void OnDestroy() {
			// This is checked first, so destroying the object when no manager exists never goes
			// through ReplayManager.instance.
			if (ReplayManager.isInstantiated) {
				ReplayManager.instance.Unregister(this);
			}
		}

		public void ReplayAwake() {
		}

		public void ReplayPreUpdate() {
		}

		public void ReplayUpdateRecording() {
		}

		public void ReplayUpdateReplaying() {
			// Nothing is written until a frame has been loaded. A ratio of 0.25 places the
			// transform a quarter of the way from fd1 to fd2, and rotation is blended the same
			// way.
			if (data.lastFrameLoaded) {
				transform.position = Vector3.Lerp(data.fd1.position, data.fd2.position, data.ratio);
				transform.rotation = Quaternion.Lerp(data.fd1.rotation, data.fd2.rotation, data.ratio);
				// lossyScale is recorded, so it is written back as the world scale.
				transform.SetLossyScale(Vector3.Lerp(data.fd1.scale, data.fd2.scale, data.ratio));
			}
		}

		public void ReplayUpdate() {
		}

		public void ReplayPostUpdate() {
		}

		public void SaveData(long tick, long subtick) {
			if (_frameDataCache == null) {
				_frameDataCache = new FrameData();
			}

			_frameDataCache.position = transform.position;
			_frameDataCache.rotation = transform.rotation;
			_frameDataCache.scale    = transform.lossyScale;

			// When SaveFrame returns true, the cached instance is dropped and the next call
			// allocates a new one, so the object just passed in is never refilled. On false, the
			// same object is overwritten on the next tick.
			if (data.SaveFrame(tick, subtick, _frameDataCache)) {
				_frameDataCache = null;
			}
		}

		public void LoadData(long tick, long subtick, float ratio) {
			// Selects the frame pair and ratio that ReplayUpdateReplaying reads later. This call
			// does not move the transform itself.
			data.LoadFrame(tick, subtick, ratio);
		}

		public IReplayData replayData {
			get {
				return data;
			}
			set {
				// The value is cast with as, so only a ReplayData<FrameData> is kept. Any other
				// type leaves data null.
				data = value as ReplayData<FrameData>;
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
