using System;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.UnityEvents
{
	/// <summary>
	/// Inspector event raised with the device that interacts.
	/// </summary>
	[Serializable]
	public class OnInteractType : UnityEvent<IUserDevice>
	{
	}
}
