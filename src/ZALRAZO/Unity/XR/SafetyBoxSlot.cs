/*
 * Marks a storage position and names the one object allowed in it.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class SafetyBoxSlot : MonoBehaviour
	{
		#region Public Fields

		[Tooltip("Place here the object allowed to be stored at this position.")]
		public GameObject reference;

		#endregion
	}

}
