using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// One sphere-cast of a device: radius, distance, and whether it is used.
	/// </summary>
	[Serializable]
	public class DeviceSphereCastSettings
	{
		public bool active;
		public float radius;
		public float distance;

		public DeviceSphereCastSettings()
		{
		}

		public DeviceSphereCastSettings(float radius, float distance, bool active)
		{
			this.radius = radius;
			this.distance = distance;
			this.active = active;
		}

		/// <summary>
		/// Copies radius and distance into other; active is left to the caller.
		/// </summary>
		public void CopyTo(DeviceSphereCastSettings other)
		{
			if (other != null)
			{
				other.radius = radius;
				other.distance = distance;
			}
		}
	}
}
