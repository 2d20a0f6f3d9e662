/*
 * A component that stores a serialized family hash on a GameObject. It exposes its transform,
 * gameObject and enabled state through IGameObject by forwarding each one to the MonoBehaviour
 * base member.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Unity.Activity
{
	public class MonoErrorFamilyData : MonoBehaviour, IMonoFamilyData
	{
		#region ATTRIBUTES

		[SerializeField] private int _familyDataHash;

		#endregion

		#region PROPERTIES

		public int familyDataHash { get { return _familyDataHash; } set {_familyDataHash = value;} }

		Transform IGameObject.transform
		{
			get { return base.transform; }
		}

		GameObject IGameObject.gameObject
		{
			get { return base.gameObject; }
		}

		bool IGameObject.enabled
		{
			get { return base.enabled; }
			set { base.enabled = value; }
		}
		#endregion
	}
}
