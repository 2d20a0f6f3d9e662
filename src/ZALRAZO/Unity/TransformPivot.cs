using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// A pivot object put above a target transform: the pivot takes the target's world pose and
	/// the target becomes its child, so moving or turning the pivot turns the target around that
	/// point, while the target's local pose stays an offset inside the pivot.
	/// </summary>
	[Serializable]
	public class TransformPivot
	{
		/// <summary>
		/// The pivot.
		/// </summary>
		public Transform transform;

		/// <summary>
		/// The transform put under the pivot.
		/// </summary>
		public Transform target;

		/// <summary>
		/// Parent the pivot is created under; when left empty, the parent of the target.
		/// </summary>
		public Transform previousTargetParent;

		[SerializeField]
		private Transform _targetParent;

		/// <summary>
		/// A new pivot above target.
		/// </summary>
		public static TransformPivot Create(Transform target)
		{
			TransformPivot pivot = new TransformPivot();
			pivot.CreateFor(target);
			return pivot;
		}

		/// <summary>
		/// Makes the pivot object at target's world pose, under previousTargetParent (or target's
		/// parent), and puts target under it, keeping target where it is.
		/// </summary>
		public void CreateFor(Transform target)
		{
			if (target == null)
			{
				return;
			}

			this.target = target;
			_targetParent = target.parent;
			if (previousTargetParent == null)
			{
				previousTargetParent = _targetParent;
			}

			GameObject go = new GameObject(string.Format("Pivot({0})", target.name));
			transform = go.transform;
			transform.position = target.position;
			transform.rotation = target.rotation;
			transform.SetParent(previousTargetParent, true);
			go.layer = target.gameObject.layer;

			target.SetParent(transform, true);
		}

		/// <summary>
		/// Puts the target back under its former parent, where it is now, and destroys the pivot
		/// object.
		/// </summary>
		public void Destroy()
		{
			if (target != null && transform != null && target.parent == transform)
			{
				target.SetParent(_targetParent, true);
			}
			if (transform != null)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
			transform = null;
		}
	}
}
