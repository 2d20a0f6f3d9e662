using DG.Tweening;

using UnityEngine;

namespace ZALRAZO.Unity.XR {
	/// <summary>
	/// This script represents a platform made up of 2 different states of a same game object which have an interpolating movement between those 2 states.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Environment/Platform")]
	public class Platform : MonoBehaviour, ISequence {

		/// <summary>
		/// The platform's floor
		/// </summary>
		public GameObject floor;

		/// <summary>
		/// The position that the platform will follow towards to.
		/// </summary>
		public Vector3 positionA;

		/// <summary>
		/// The position that the platform will follow towards to.
		/// </summary>
		public Vector3 positionB;

		/// <summary>
		/// Current Sequence of the interpolation.
		/// </summary>
		Sequence currentSequence;

		/// <summary>
		/// Speed of each interpoaltion step.
		/// </summary>
		public float progressSpeed = 1.0f;

		/// <summary>
		/// The animation curve type of the progress.
		/// </summary>
		public Ease progressEase = Ease.OutQuad;

		/// <summary>
		/// The multiplier of the stopping animation time.
		/// </summary>
		public float stoppingTime = 0.5f;

		/// <summary>
		/// The animation curve type of the stopping.
		/// </summary>
		public Ease stoppingEase = Ease.OutQuad;

		/// <summary>
		/// Adds a Floor only when no IUserFloor is already present, so a custom floor component is
		/// never doubled, and makes this object the floor that carries the user.
		/// </summary>
		private void Reset() {
			if (gameObject.GetComponent<IUserFloor>() == null) {
				gameObject.AddComponent<Floor>();
			}
			floor = gameObject;
		}

		/// <summary>
		/// Stops the movement interpolation.
		/// </summary>
		public void Stop() {
			// Eases the time scale down to zero over stoppingTime seconds instead of killing the
			// tween, so the platform slows to a halt and keeps its sequence. A later GoToA or
			// GoToB replaces that sequence.
			if (currentSequence != null) {
				currentSequence
					.DOTimeScale(0, stoppingTime)
					.SetEase(stoppingEase);
			}
		}

		/// <summary>
		/// Moves the platform towards positionA
		/// </summary>
		public void GoToA() {
			// Outside play mode the platform snaps straight to the target so it can be placed in
			// the editor.
			if (PlayMode.application.isPlaying) {
				GoToPosition(positionA);
			}
			else {
				transform.position = positionA;
			}
		}

		/// <summary>
		/// Moves the platform towards positionB
		/// </summary>
		public void GoToB() {
			if (PlayMode.application.isPlaying) {
				GoToPosition(positionB);
			}
			else {
				transform.position = positionB;
			}
		}

		/// <summary>
		/// Tween the platform's transform to the position specified by 'position'
		/// </summary>
		void GoToPosition(Vector3 position) {
			// Kills any running move first, so two sequences never drive the transform at once.
			Kill();

			Vector3 currentPosition = transform.position;
			float distance = Vector3.Distance(currentPosition, position);
			// Duration is distance divided by speed, so speed is in units per second: a 6 unit
			// move at progressSpeed 2 takes 3 seconds. A zero progressSpeed gives an infinite or
			// NaN duration.
			currentSequence = DOTween.Sequence().Join(transform.DOMove(position, distance / progressSpeed).SetEase(progressEase));
			// Each tween step moves a grounded user standing on this floor by the same delta the
			// platform moved. currentPosition is then advanced, so a delta is never applied twice.
			currentSequence.OnUpdate(() => {
				Vector3 diff = transform.position - currentPosition;
				IUser user = NotifyManager.instance.activeUser;
				// This assumes an active user with a non-null activeFloor; either being null
				// throws inside the tween callback.
				if (user.activeFloor.gameObject == floor && user.isGrounded) {
					user.transform.position += diff;
				}
				currentPosition = transform.position;
			});
		}

		/// <summary>
		/// Sets the current position as the position A.
		/// </summary>
		public void SetAsA() {
			positionA = transform.position;
		}

		/// <summary>
		/// Sets the current position as the position B.
		/// </summary>
		public void SetAsB() {
			positionB = transform.position;
		}

		/// <summary>
		/// Kills the platform's movement interpolation.
		/// Prevents memory leakage.
		/// </summary>
		/// <param name='complete'>
		/// If 'complete' flag is set to TRUE, it will set the current position as the target(goal) position.
		/// </param>
		public void Kill(bool complete = false) {
			if(currentSequence != null) {
				currentSequence.Kill(complete);
				// Also kills any other tween on this transform that was started outside the
				// sequence.
				transform.DOKill();
			}
		}

		/// <summary>
		/// Completes platform's movement interpolation immediately.
		/// </summary>
		/// <param name='withCallbacks'>
		/// If set to true all OnUpdate and OnComplete callbacks will be triggered
		/// </param>
		public void Complete(bool withCallbacks = true) {
			if(currentSequence != null) {
				currentSequence.Complete(withCallbacks);
			}
		}
	}
}
