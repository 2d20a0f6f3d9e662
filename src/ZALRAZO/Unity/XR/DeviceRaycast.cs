using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Sphere-cast targeting of the devices (DeviceBase.RaycastWith).
	/// </summary>
	public static class DeviceRaycast
	{
		/// <summary>
		/// Sphere-casts ray with the settings' radius and distance and sets the device's activeHit.
		/// Hits on the device's own user (its rig and what its hands hold, but for a target that a
		/// held device carries, as the sheet the tablet prints) and on objects in the layers named
		/// by passThrough are skipped. With targetSearch, the first hit carrying an active T (on
		/// its object or a parent) is the target; with targetCount, the first hit counts whatever
		/// it is, so a non-target in front hides the targets behind it. Without a target,
		/// activeHit is the first hit (or no hit) and default(T) is returned.
		/// </summary>
		public static T RaycastSinglePass<T>(this DeviceBase device, DeviceSphereCastSettings settings, Ray ray, string[] passThrough = null, bool targetSearch = true, bool targetCount = true) where T : ITargetInteractive
		{
			RaycastHit firstHit = new RaycastHit();
			bool hasFirstHit = false;

			if (settings != null && ray.direction.sqrMagnitude > 0)
			{
				RaycastHit[] hits = Physics.SphereCastAll(ray, settings.radius, settings.distance);
				Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

				Transform user = device.activeUser != null ? device.activeUser.transform : null;
				foreach (RaycastHit hit in hits)
				{
					if (hit.collider == null || IsPassThrough(hit.collider.gameObject, passThrough))
					{
						continue;
					}
					if (user != null && hit.collider.transform.IsChildOf(user) && !IsCarried(hit.collider.GetComponentInParent<T>(), hit.collider.GetComponentInParent<IUserDevice>()))
					{
						continue;
					}

					if (!hasFirstHit)
					{
						firstHit = hit;
						hasFirstHit = true;
					}

					if (targetSearch)
					{
						T target = hit.collider.GetComponentInParent<T>();
						if (target != null && target.active)
						{
							device.activeHit = hit;
							return target;
						}
					}

					if (targetCount)
					{
						break;
					}
				}
			}

			device.activeHit = firstHit;
			return default(T);
		}

		private static bool IsCarried(ITargetInteractive target, IUserDevice device)
		{
			return target != null && device != null && target.transform != device.transform && target.transform.IsChildOf(device.transform);
		}

		private static bool IsPassThrough(GameObject go, string[] passThrough)
		{
			if (passThrough == null || passThrough.Length == 0)
			{
				return false;
			}
			string layer = LayerMask.LayerToName(go.layer);
			return Array.IndexOf(passThrough, layer) >= 0;
		}
	}
}
