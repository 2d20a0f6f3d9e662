/*
 * Base for a user's pointing device that looks for interactive targets by sphere casting along
 * rays supplied by its active user. RaycastWith tries a grab pass first and falls back to a click
 * pass only when nothing was grabbed, and that outcome decides which settings radius and distance
 * report. The active user is gated by ReplayManager ticks, and targeterReady requires activation,
 * a user, an unlocked user and active input. Deactivating clears both the shared target list and
 * subclass state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Utils.Log;
using UnityEngine;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	public abstract class DeviceBase : MonoBehaviour, IUserDevice, IUserItem, IGameObject, IActivable, IHighlight
	{
		[SerializeField]
		private bool _active;
		public string _replayId;

		[ContextMenu("Generate a new Replay Id")]
		public void GenerateReplayId()
		{
			_replayId = ReplayManager.GenerateReplayId();
		}

		[SerializeField]
		private DeviceSphereCastSettings _grab = new DeviceSphereCastSettings(0.1f, 0.001f, true);

		[Header("Raycasting Settings")]
		[Obsolete("Please use grab.active instead")]
		[SerializeField]
		public bool _allowGrab;

		/// <summary>
		/// Click settings apply only when the grab pass in RaycastWith finds nothing or is switched
		/// off.
		/// </summary>
		[SerializeField]
		private DeviceSphereCastSettings _click = new DeviceSphereCastSettings(0.01f, 2f, false);

		private RaycastPass _raycastPass;
		private Side _side;
		private RaycastHit _activeHit;

		protected bool _targetGrabbed;
		protected bool _targetLocked;

		[NonSerialized]
		public GizmoSettings gizmoSettings = new GizmoSettings();

		public bool active
		{
			get
			{
				return _active;
			}
			set
			{
				// Only a real change does anything; switching off clears targets through the
				// interface method, so both the shared list and subclass state are emptied.
				if (_active != value)
				{
					_active = value;
					if (!value)
					{
						((IUserDevice) this).ClearTargets();
					}
				}
			}
		}

		[Obsolete("Please use grab.active instead")]
		public bool allowGrab
		{
			get
			{
				// Reads true only if both the obsolete flag and grab.active are set; the setter
				// writes both so they stay in step.
				return _allowGrab && grab.active;
			}
			set
			{
				_allowGrab = value;
				grab.active = value;
			}
		}

		public RaycastPass raycastPass
		{
			get
			{
				return _raycastPass;
			}
			protected set
			{
				_raycastPass = value;
			}
		}

		public DeviceSphereCastSettings grab
		{
			get
			{
				return _grab;
			}
		}

		public DeviceSphereCastSettings click
		{
			get
			{
				return _click;
			}
		}

		public Side side
		{
			get
			{
				return _side;
			}
			set
			{
				_side = value;
			}
		}

		public IControllerInput input
		{
			get
			{
				IControllerInput result = null;
				if (activeUser != null)
				{
					switch (side)
					{
						case Side.Right:
							result = activeUser.input.right;
							break;
						case Side.Left:
							result = activeUser.input.left;
							break;
					}
				}
				return result;
			}
		}

		public RaycastHit activeHit
		{
			get
			{
				return _activeHit;
			}
			set
			{
				_activeHit = value;
			}
		}

		public bool targetGrabbed
		{
			get
			{
				return _targetGrabbed;
			}
		}

		public bool targetLocked
		{
			get
			{
				return _targetLocked;
			}
			set
			{
				_targetLocked = value;
			}
		}

		protected long activeTick;

		protected IUser _activeUser;
		public IUser activeUser
		{
			get
			{
				//If last userActive detection is no longer valid, reset
				if (activeTick > 0 && ReplayManager.currentTick > activeTick)
				{
					// Expires the tick stamp once ReplayManager has moved past the tick at which
					// the user was first assigned.
					activeTick = 0;
				}

				//If we have no last userActive we return null, else we wait for next detection
				if (activeTick <= 0)
				{
					return _activeUser;
				}

				// While the stamp is still current both branches yield null, so a user assigned in
				// tick N is reported only from tick N+1 on.
				return _activeUser == null ? null : null;
			}
			set
			{
				//If we had no activeUser and set it to a user ==> new given activeUser
				if (value != null && _activeUser == null)
				{
					// Only a change from no user to a user stamps the tick; replacing one user
					// with another, or clearing to null, leaves activeTick unchanged.
					activeTick = ReplayManager.currentTick;
				}

				_activeUser = value;
			}
		}

		protected List<ITargetInteractive> _activeTargets;
		public virtual List<ITargetInteractive> activeTargets
		{
			get
			{
				if (_activeTargets == null)
				{
					_activeTargets = new List<ITargetInteractive>();
				}
				return _activeTargets;
			}
		}

		/// <summary>
		/// Entry used by the active setter: empties the shared list first, then lets the subclass
		/// reset its own state.
		/// </summary>
		void IUserDevice.ClearTargets()
		{
			activeTargets.Clear();
			ClearTargets();
		}

		protected abstract void ClearTargets();

		protected List<Type> _targetTypes;
		public abstract List<Type> targetTypes
		{
			get;
		}

		public abstract ZALRAZO.Unity.XR.Highlight.Color highlightColor
		{
			get;
			set;
		}

		public float radius
		{
			// Follows the last RaycastWith outcome: grab radius while a target is grabbed, click
			// radius otherwise; distance below selects the same way.
			get
			{
				if (targetGrabbed)
				{
					return grab.radius;
				}
				return click.radius;
			}
		}

		public float distance
		{
			get
			{
				if (targetGrabbed)
				{
					return grab.distance;
				}
				return click.distance;
			}
		}

		protected void OnDrawGizmos()
		{
			if (targeterReady)
			{
				// Oscillates between 0 and 1 roughly every 2.1 seconds; at time 0 sin is 0, giving
				// 0.5, so the sphere starts halfway along the ray.
				float forward = (Mathf.Sin(Time.timeSinceLevelLoad * 3) + 1) / 2;

				Ray ray;
				for (int i = 0; i <= 1; i++)
				{
					Color color = Color.red;
					DeviceSphereCastSettings settings = null;

					switch (i)
					{
						case 0:
							if (!gizmoSettings.drawGrab || !grab.active)
							{
								continue;
							}
							ray = GetRay(side, RaycastPass.Grab);
							settings = grab;
							color = gizmoSettings.grabColor;
							break;
						case 1:
							if (!gizmoSettings.drawClick || !click.active)
							{
								continue;
							}
							ray = GetRay(side, RaycastPass.Click);
							settings = click;
							color = gizmoSettings.clickColor;
							break;
						default:
							ray = new Ray();
							break;
					}

					color.a = .8f;
					Gizmos.color = color;
					Vector3 origin = ray.origin;
					Vector3 destination = ray.origin + ray.direction * settings.distance;
					Vector3 position = Vector3.Lerp(origin, destination, forward);
					Gizmos.DrawSphere(position, settings.radius);

					if (gizmoSettings.selected)
					{
						GizmosUtils.DrawText("RAY", position, 18, 0, color);
						// Alternates labels each whole second: even seconds mark the origin, odd
						// seconds the destination.
						if ((int) Time.timeSinceLevelLoad % 2 == 0)
						{
							GizmosUtils.DrawText("ORIGIN", origin, 18, 0, color);
						}
						else
						{
							GizmosUtils.DrawText("DESTINATION", destination, 18, 0, color);
						}
					}

					color = Color.magenta;
					color.a = .8f;
					// A hit point of exactly Vector3.zero is treated as no hit, so nothing is
					// drawn for it.
					if (!activeHit.point.Equals(Vector3.zero))
					{
						Gizmos.color = color;
						Gizmos.DrawSphere(activeHit.point, settings.radius);
						Gizmos.DrawLine(ray.origin, activeHit.point);
					}
				}
			}
			// Cleared after every drawing, so the labels depend on OnDrawGizmosSelected setting
			// the flag again.
			gizmoSettings.selected = false;
		}

		protected virtual void OnDrawGizmosSelected()
		{
			gizmoSettings.selected = true;
		}

		[Obsolete("Please use targeterReady")]
		protected virtual bool userReady
		{
			get
			{
				return targeterReady;
			}
		}

		public virtual bool targeterReady
		{
			get
			{
				// Checked before ray work because GetRay goes straight through activeUser, and
				// input is null without one.
				return active && activeUser != null && !activeUser.locked && input.active;
			}
		}

		public virtual Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.Both)
		{
			// Requires an active user, since the call is made directly on activeUser.
			return activeUser.GetRay(side, pass);
		}

		public T RaycastWith<T>(string[] passThrough = null, bool targetSearch = true, bool targetCount = true) where T : ITargetInteractive
		{
			// Example: grab active with a hit sets targetGrabbed and skips the click pass; grab
			// active with no hit runs the click pass, whose result replaces the empty one; both
			// inactive returns default(T).
			T hitInfo = default(T);
			if (grab.active)
			{
				Ray gr = GetRay(side, RaycastPass.Grab);
				hitInfo = this.RaycastSinglePass<T>(grab, gr, passThrough, targetSearch, targetCount);
				_targetGrabbed = hitInfo != null;
			}
			else
			{
				_targetGrabbed = false;
			}

			if (!targetGrabbed && click.active)
			{
				Ray gr = GetRay(side, RaycastPass.Click);
				hitInfo = this.RaycastSinglePass<T>(click, gr, passThrough, targetSearch, targetCount);
			}
			return hitInfo;
		}

		[Conditional("DEBUG_DEVICE")]
		public static void Draw(Bounds bounds, Color lineColor)
		{
		}

		private static float HitDistance<T>(RaycastHit h) where T : ITargetInteractive
		{
			return h.distance;
		}

		private static ILogger _logger;

		public static ILogger logger
		{
			get
			{
				// Resolved lazily from Implementator; if no ILogging is registered the field stays
				// null and the lookup is retried on the next access.
				if (_logger == null)
				{
					ILogging logging = Utils.Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "DEVICE");
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Calls are removed at compile time unless DEBUG_DEVICE is defined, so their arguments are
		/// not evaluated in other builds.
		/// </summary>
		[Conditional("DEBUG_DEVICE")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[Conditional("DEBUG_DEVICE")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[Conditional("DEBUG_DEVICE")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}

		Transform IGameObject.transform
		{
			get
			{
				return transform;
			}
		}

		GameObject IGameObject.gameObject
		{
			get
			{
				return gameObject;
			}
		}

		bool IGameObject.enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}
	}
}
