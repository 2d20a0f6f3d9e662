/*
 * An abstract component on a collider that stands in front of an interactiveTarget. When a pointer
 * ray hits it, RaycastAcrossThisProxy casts through it to find an active ITargetInteractive
 * further along the ray. Pointer events and highlighting then go to that target instead of
 * interactiveTarget. The one target found is kept in _raycastAcrossTarget, and
 * SetRaycastAcrossTarget hands the events back to interactiveTarget when it is cleared. Subclasses
 * supply the accepted targetTypes and RedirectPointerEvent, which Stay falls back to when nothing
 * lies beyond.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public abstract class BaseProxy : MonoBehaviour
	{
		public ITargetInteractive interactiveTarget;

		public abstract List<Type> targetTypes { get; }
		public abstract bool RedirectPointerEvent(PointerEvent pointer, IUserDevice userDevice);

		/// <summary>
		/// These are the return codes of RaycastAcrossThisProxy: no result, an event sent to a
		/// target behind this proxy, or the Stay event redirected to interactiveTarget.
		/// </summary>
		public const int __NO_RESULT = 0;
		public const int __RAYCAST_ACROSS = 1;
		public const int __BACK_TO_INTERACTIVE_TARGET = 2;

		public bool redirectRaycast = true;

		private ITargetInteractive _raycastAcrossTarget = null;

		public bool isRaycastAcrossProxyValid { get { return _raycastAcrossTarget != null; } }

		/// <summary>
		/// When the target changes, the old target gets Exit and loses its highlight, then the new
		/// one gets Enter. The highlight moves from interactiveTarget to the new target only if it
		/// accepts Enter. Clearing to null sends Enter back to interactiveTarget instead. Passing
		/// the same non-null target sends Stay, and OnInteract follows only when Stay succeeds.
		/// </summary>
		protected void SetRaycastAcrossTarget(ITargetInteractive value, IUserDevice userDevice)
		{
			if (_raycastAcrossTarget != value)
			{
				if (_raycastAcrossTarget != null)
				{
					_raycastAcrossTarget.OnPointer(PointerEvent.Exit, userDevice);
					NotifyManager.highlight.Off(_raycastAcrossTarget.gameObject);
				}

				_raycastAcrossTarget = value;

				if (_raycastAcrossTarget != null)
				{
					if (_raycastAcrossTarget.OnPointer(PointerEvent.Enter, userDevice))
					{
						NotifyManager.highlight.Off(interactiveTarget.gameObject);
						NotifyManager.highlight.On(_raycastAcrossTarget.gameObject, userDevice.highlightColor, true, true);
					}
				}
				else if (interactiveTarget.OnPointer(PointerEvent.Enter, userDevice))
				{
					NotifyManager.highlight.On(interactiveTarget.gameObject, userDevice.highlightColor, true, true);
				}
			}
			else if (_raycastAcrossTarget != null && _raycastAcrossTarget.OnPointer(PointerEvent.Stay, userDevice))
			{
				_raycastAcrossTarget.OnInteract(userDevice);
			}
		}

		/// <summary>
		/// Returns whether the type is in the list the subclass's targetTypes getter returns.
		/// </summary>
		public bool isAllowed(Type t)
		{
			return targetTypes.Contains(t);
		}

		protected virtual int RaycastAcrossThisProxy(PointerEvent pointer, IUserDevice userDevice)
		{
			// Only devices that list ITargetDefault may reach through a proxy; any other device
			// returns at once and leaves the stored target untouched.
			bool validDevice = userDevice.targetTypes.Contains(typeof(ITargetDefault));
			if (!validDevice)
				return __NO_RESULT;

			int result = __NO_RESULT;
			
			if (pointer == PointerEvent.Enter)
			{
				Debug.Log("ENTER");
				//Enter - Check for inline object
				Ray ray = userDevice.activeUser.GetRay(userDevice.side);

				// RaycastAll returns hits in no set order, so they are sorted nearest first. Being
				// behind this proxy then means coming later in the array.
				RaycastHit[] hits = Physics.RaycastAll(ray, userDevice.click.distance).OrderBy(h => h.distance).ToArray();
				// Hits before this proxy's own collider are skipped; foundThis is set at the hit
				// whose transform is this one.
				bool foundThis = false;

				ITargetInteractive hitTarget = null;
				for (int i = 0; i < hits.Length; ++i)
				{
					if (foundThis)
					{
						hitTarget = hits[i].collider.GetComponent<ITargetInteractive>();
						if (hitTarget == null || !hitTarget.active)
							continue;

						// A hit on another proxy stands for that proxy's interactiveTarget. If it
						// resolves to this proxy's own target, the loop goes on to the next hit.
						BaseProxy proxy = hits[i].collider.GetComponent<BaseProxy>();
						if (proxy != null)
						{
							hitTarget = proxy.interactiveTarget;
							if (hitTarget != interactiveTarget)
							{
								Debug.LogFormat("TempTarget={0}", hitTarget);
								userDevice.activeHit = hits[i];
								SetRaycastAcrossTarget(hitTarget, userDevice);
								break;
							}
						}
						else
						{
							if (hitTarget != interactiveTarget)
							{
								Debug.LogFormat("Found object that has no Proxy => TempTarget={0}", hitTarget);
								userDevice.activeHit = hits[i];
								SetRaycastAcrossTarget(hitTarget, userDevice);
								break;
							}
							else
								break;
						}
					}
					else if (hits[i].collider.transform == transform)
					{
						foundThis = true;
						continue;
					}
				}
				// hitTarget keeps the value from the last hit examined. Null clears any stored
				// target, which sends Enter back to interactiveTarget.
				if (hitTarget == null)
				{
					result = __NO_RESULT;
					SetRaycastAcrossTarget(null, userDevice);
				}
				else
					result = __RAYCAST_ACROSS;
			}

			if (pointer == PointerEvent.Stay)
			{
				Debug.Log("STAY");
				Ray ray = userDevice.activeUser.GetRay(userDevice.side);

				RaycastHit[] hits = Physics.RaycastAll(ray, userDevice.click.distance).OrderBy(h => h.distance).ToArray();
				bool foundThis = false;

				ITargetInteractive hitTarget = null;
				for (int i = 0; i < hits.Length; ++i)
				{
					if (foundThis)
					{
						hitTarget = hits[i].collider.GetComponent<ITargetInteractive>();
						if (hitTarget == null || !hitTarget.active)
							continue;

						// Unlike Enter, Stay takes the first active target behind this proxy
						// without comparing it to interactiveTarget.
						if (hitTarget != null && hits[i].collider.GetComponent<BaseProxy>() != null)
						{
							hitTarget = hits[i].collider.GetComponent<BaseProxy>().interactiveTarget;
						}
						if (hitTarget != null)
						{
							userDevice.activeHit = hits[i];
							SetRaycastAcrossTarget(hitTarget, userDevice);
							break;
						}
					}
					else if (hits[i].collider.transform == transform)
					{
						foundThis = true;
						continue;
					}
				}

				//hitTarget Null meaning back to this intereactiveTarget
				if (hitTarget == null)
				{
					// With nothing behind, the stored target is dropped and the subclass gets the
					// Stay. Its success is reported as __BACK_TO_INTERACTIVE_TARGET.
					SetRaycastAcrossTarget(null, userDevice);

					if (RedirectPointerEvent(PointerEvent.Stay, userDevice))
						result = __BACK_TO_INTERACTIVE_TARGET;
				}
				else
					result = __RAYCAST_ACROSS;
			}

			if (pointer == PointerEvent.Exit)
			{
				Debug.Log("EXIT");
				// The field is cleared directly, not through SetRaycastAcrossTarget, so
				// interactiveTarget gets no Enter on the way out. Exit always returns __NO_RESULT.
				if (_raycastAcrossTarget != null)
				{
					_raycastAcrossTarget.OnPointer(PointerEvent.Exit, userDevice);
					NotifyManager.highlight.Off(_raycastAcrossTarget.gameObject);
					_raycastAcrossTarget = null;
				}
				NotifyManager.highlight.Off(interactiveTarget.gameObject);
			}

			return result;
		}
	}
}
