/*
 * Declares a hand-held device held by a user on a side. It exposes the controller input, the
 * current raycast hit, the active targets and the accepted target types, the grab and click
 * sphere-cast settings, and a target lock.
 */
namespace ZALRAZO.Unity.XR
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public interface IUserDevice : IUserItem, IActivable, IHighlight, IGameObject
	{
		Side side { get; set; }

		IControllerInput input { get; }

		RaycastHit activeHit { get; set; }

		List<ITargetInteractive> activeTargets { get; }

		List<System.Type> targetTypes { get; }

		bool targetGrabbed { get; }

		/// <summary>
		/// Marked obsolete, so any use compiles with a warning.
		/// </summary>
		[Obsolete ("Please use grab.active instead")]
		bool allowGrab { get; set; }

		RaycastPass raycastPass { get; }

		/// <summary>
		/// Gets a ray from device.
		/// </summary>
		/// <returns>The ray.</returns>
		/// <param name="side">Device/Hand side.</param>
		/// <param name="pass">Ray raycast filter.</param>
		Ray GetRay (Side side = Side.Any, RaycastPass pass = RaycastPass.IgnoreNone);

		DeviceSphereCastSettings grab { get; }
		DeviceSphereCastSettings click { get; }

		bool targetLocked { get; set; }

		float radius { get; }
		float distance { get; }

		/// <summary>
		/// Empties the active target list.
		/// </summary>
		void ClearTargets ();

		bool targeterReady { get; }
	}
}
