using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;

namespace ZALRAZO.Unity {
	/// <summary>
	/// A <see cref="MonoBehaviour"/> component for create animations with the TWEEN system
	/// </summary>
	public class ScoreAnimation : MonoBehaviour, ISequence {

		#region Variables

		/// <summary>
		/// A private variable for saving the last <see cref="Sequence"/> used in this class
		/// </summary>
		private Sequence currentSequence;

		/// <summary>
		/// A private variable for saving the initial <see cref="TransformData"/> which acts as a copy from this object
		/// </summary>
		private TransformData _transformData = new TransformData();

		#endregion

		#region Methods

		/// <summary>
		/// This method stores the initial <see cref="TransformData"/> of the current object copy
		/// </summary>
		public void StoreInitialTranform() {
			// Must be called before RestoreInitialTranform, otherwise the restore applies default
			// TransformData values.
			this._transformData.CopyFrom(this.transform);
		}
		/// <summary>
		/// This method restores the initial <see cref="TransformData"/> that the object has obtained
		/// </summary>
		public void RestoreInitialTranform() {
			this.transform.parent = this._transformData.parent;
			this.transform.localPosition = this._transformData.localPosition;
			this.transform.localRotation = this._transformData.localRotation;
			this.transform.localScale = this._transformData.localScale;
		}

		/// <summary>
		/// This method are for modified the global scale of the current object
		/// </summary>
		/// <param name="globalScale">
		/// Is the target value of the scale modification
		/// </param>
		/// <param name="animated">
		/// If is <value>true</value>, the scale will be modified with an animated Sequence
		/// Otherwise, the scale is set at once
		/// </param>
		/// <param name="ease">
		/// A <see cref="Ease"/> type for the scale animation
		/// </param>
		/// <param name="duration">
		/// The time used in the scale animation
		/// </param>
		/// <returns></returns>
		public Sequence Scale(float globalScale, bool animated = true, Ease ease = Ease.Linear, float duration = 0.25f)
		{
			Vector3 target = new Vector3(globalScale, globalScale, globalScale);

			Sequence seq = DOTween.Sequence();

			if (animated) {
				seq.Append(transform.DOScale(target, duration).SetEase(ease));
			} else {
				transform.localScale = target;
			}
			currentSequence = seq;
			return seq;
		}

		/// <summary>
		/// This method is used for move the current <see cref="Transform"/> to the target <see cref="Transform"/>
		/// </summary>
		/// <param name="target">
		/// A <see cref="Transform"/> as the objective transform of the move
		/// </param>
		/// <param name="animated">
		/// If is <value>true</value>, the transform will be modified with an animated Sequence
		/// Otherwise, the transform is set at once
		/// </param>
		/// <param name="duration">
		/// The time used in the move transform animation
		/// </param>
		/// <returns></returns>
		public Sequence MoveToTarget(Transform target, bool animated = true, float duration = 0.25f) {
			Sequence seq = DOTween.Sequence();

			if (animated) {
				seq.Append(transform.DOMove(target.position, duration).SetEase(Ease.InOutQuint));
				seq.Join(transform.DORotate(target.rotation.eulerAngles, duration));
			} else {
				transform.transform.position = target.position;
				transform.transform.rotation = target.rotation;
			}
			this.currentSequence = seq;
			return seq;
		}

		/// <summary>
		/// This method is for stop the last sequence created
		/// </summary>
		/// <param name="complete">
		/// If is <value>true</value>, the sequence is completed before being stopped
		/// </param>
		public void Kill(bool complete = false) {
			if (this.currentSequence != null) {
				this.currentSequence.Kill(complete);
			}
		}
		/// <summary>
		/// This method is for complete the last sequence created (it is for control/avoid sequence broke)
		/// </summary>
		/// <param name="withCallbacks">If is <value>true</value>, the sequence callbacks are fired</param>
		public void Complete(bool withCallbacks = true) {
			if (this.currentSequence != null) {
				this.currentSequence.Complete(withCallbacks);
			}
		}
		#endregion
	}
}
