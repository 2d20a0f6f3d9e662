/*
 * Logs a user's or device's game object to the Unity console, with this component as context, only
 * under DEBUG_LEVEL_LOG.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR
{
	public class DebugLogXR : MonoBehaviour
	{
		[Conditional("DEBUG_LEVEL_LOG")]
		public void User(IUser user)
		{
			Debug.Log(user.gameObject, this);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		public void Device(IUserDevice device)
		{
			Debug.Log(device.gameObject, this);
		}
	}
}
