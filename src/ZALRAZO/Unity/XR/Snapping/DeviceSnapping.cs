/*
 * Carries a grabbed object along the user's pointing ray and snaps it onto surfaces, mount points,
 * containers, ordering shapes or special targets until it is placed or released. Grab creates a
 * GameObject holding this component, unlinks the target from its surface and mount point, nests
 * the target under an anchor and offset transform pair, and attaches the device to the user's
 * hand. While recording, each update runs CheckRelease first, then ordering shapes and doors on
 * the nearest hit, then containers and special targets on all hits, and otherwise ApplyMovement.
 * Every placement goes through PlaceItem, which restores the target and destroys this device.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Unity.XR.Highlight;
using Color = UnityEngine.Color;
using ZALRAZO.Unity.XR.Ordering;
using ZALRAZO.Unity.XR.Snapping.Logs;
using System;

namespace ZALRAZO.Unity.XR.Snapping
{
	public class DeviceSnapping : DeviceBase, IReplayable, IGameObject
	{
		public const float __RAYLENGTH = 2;
		/// <summary>
		/// OnSnap is invoked by PlaceItem only for placements that are not releases; OnRelease is
		/// invoked by CheckRelease once the hold timer runs out.
		/// </summary>
		public SnappingEvent OnSnap;

		public SnappingEvent OnRelease;
		/// <summary>
		/// Invoked on a destroying release; when it is null, PlaceItem calls
		/// SnappingOptions.Destroy on the target instead.
		/// </summary>
		public SnappingEvent OnDestroy;

		/// <summary>
		/// Colour used when a hovered container is highlighted by the container setter.
		/// </summary>
		private Highlight.Color _highlightColor = Highlight.Color.blue;

		public override Highlight.Color highlightColor
		{
			get
			{
				return _highlightColor;
			}

			set
			{
				_highlightColor = value;
			}
		}

		private ITargetMoveObject _selectedTarget;
		/// <summary>
		/// Setting a value disables the object's colliders, so the per-frame raycasts pass through
		/// the carried object. It also enables its child surfaces and makes sure it has a
		/// pass-through component. Setting null while a target is held undoes this: the target
		/// leaves activeTargets, its pass-through is switched off and its colliders come back.
		/// </summary>
		public ITargetMoveObject selectedTarget
		{
			get
			{
				return _selectedTarget;
			}

			set
			{
				if (value == null && _selectedTarget != null)
				{
					activeTargets.Remove(_selectedTarget);
					_selectedTarget.transform.GetComponent<Teleporter.IPassThrough>().active = false;

					SnappingFunctions.SetCollidersActive(true, _selectedTarget.transform);
				}

				if (value != null)
				{
					SnappingFunctions.SetCollidersActive(false, value.transform);

					_snappingSettings = value.transform.GetComponent<SnappingSettings>();
                    SetChildSurfaceState(true, value.transform);
					
					// The surface the object sat on is re-enabled only while not replaying, so a
					// replay does not change surface state.
					if(ReplayManager.GetOrCreateInstance().state != ReplayManager.State.REPLAY)
						if (value.transform.parent != null)
							if (value.transform.parent.GetComponent<SnappingSurface>() != null)
								value.transform.parent.GetComponent<SnappingSurface>().active = true;

					// Forces bounds selection to start fresh for the new target;
					// RotateAroundLastSnap and ManualAlign do nothing until a bounds is chosen
					// again.
					_lastBounds = null;

					Teleporter.IPassThrough iPassThrough = value.transform.GetComponent<Teleporter.IPassThrough>();

					// A pass-through is added when missing, so the null-setting branch above can
					// always find one to switch off later.
					if (iPassThrough == null) iPassThrough = value.transform.gameObject.AddComponent<TeleporterPassThrough>();

					iPassThrough.active = true;
					activeTargets.Add(value);
				}

				_selectedTarget = value;
			}
		}

		private ISpecialSnappingTarget _specialTarget;
		public ISpecialSnappingTarget specialTarget
		{
			get
			{
				return _specialTarget;
			}

			set
			{
				// Only a real change has effects. The old target is unhighlighted and told the
				// held object has left it before the new one is highlighted.
				if (_specialTarget != value)
				{
					if (_specialTarget != null)
					{
						_specialTarget.Highlight(false);
						_specialTarget.ExitSpecialTarget(_selectedTarget);
					}

					if (value != null)
					{
						value.Highlight(true);
					}

					_specialTarget = value;
				}
			}
		}

		private GenericInteractionChecker _doorInteractionChecker;
		private List<SnappingFunctions.MaterialData> _childs = new List<SnappingFunctions.MaterialData>();

		private Container _container;
		public Container container
		{
			get
			{
				return _container;
			}
			set
			{
				// Only a real change has effects. The old container loses its highlight and gets a
				// pointer-exit before the field changes; the new one is highlighted and gets a
				// pointer-enter after.
				if (_container != value)
				{
					if (_container != null)
					{
						NotifyManager.highlight.Off(_container.gameObject);

						if(_container is SnappingContainer)
						{
							(_container as SnappingContainer).OnDeviceSnappingPointerExit(_selectedTarget);
						}
					}

					_container = value;

					if (_container != null)
					{
						NotifyManager.highlight.On(_container.gameObject, _highlightColor, true, true);

						if (_container is SnappingContainer)
						{
							(_container as SnappingContainer).OnDeviceSnappingPointerEnter(_selectedTarget);
						}
					}
				}
			}
		}

		private bool _isMoving;
		public bool isMoving
		{
			get { return _isMoving; }
			set
			{
				_isMoving = value;

				// Clearing the flag hides this hand's visual snap marker; setting it true does
				// nothing else.
				if (!value)
				{
					SnappingOptions.GetVisualTarget(side).SetActive(false);
				}
			}
		}

		/// <summary>
		/// When set, a completed release passes needDestroy to PlaceItem, and the hold indicator
		/// shows the remove style.
		/// </summary>
		public bool destroyAfterRelease;
		/// <summary>
		/// Reset at the start of each SnapToSurface call and set when the object lands on a mount
		/// point.
		/// </summary>
		private bool _lastWasMountPoint;

		/// <summary>
		/// Present only when the grabbed object can be ordered into an I3DShape; RaycastOrdering
		/// skips all work when it is null.
		/// </summary>
		private ITargetOrderedObject _targetOrdering;
		/// <summary>
		/// Ghost copy that follows the hand when useGhost is set; PlaceItem destroys it.
		/// </summary>
		private GameObject _objectCopy;
		private SnappingSettings _snappingSettings;
		/// <summary>
		/// Cleared at the start of every ApplyMovement and set only when a hit surface passes all
		/// checks. PlaceObject parents the object to it, and the events receive it.
		/// </summary>
		private SnappingSurface _lastSnappingSurface;
		/// <summary>
		/// Filled through the out parameter of SelectBounds. It supplies the rotation axis for
		/// RotateAroundLastSnap and the direction RotateTarget compares with the hit normal.
		/// </summary>
		private SnappingBounds _lastBounds;
		private SnappingContainerItem _containerItem;

		/// <summary>
		/// Mount point the object occupied before the grab; a release with
		/// releaseTargetOnMountPoint links the object back to it.
		/// </summary>
		private MountPoint _persistentMountPoint;
		/// <summary>
		/// Mount point nearest to the current hit, or null; CheckMountPointState links the placed
		/// object to it.
		/// </summary>
		private MountPoint _currentMountPoint;

		/// <summary>
		/// Hold-to-release state: armed when button A goes down, compared with Time.time while A
		/// stays pressed.
		/// </summary>
		private bool _waitingForReleaseTimer;
		private float _releaseTimerStartTime;
		/// <summary>
		/// Rotation at grab time, restored whenever the object floats free instead of snapping to a
		/// surface.
		/// </summary>
		private Quaternion _targetBaseRotation;

		/// <summary>
		/// Changed in 0.1 steps by vertical quick swipes on a ViveUser and clamped at zero.
		/// </summary>
		private float _distanceFromPlayer = 2;
		/// <summary>
		/// ReplayUpdateRecording skips raycasting on this frame, so no placement logic runs in the
		/// frame the grab happened.
		/// </summary>
		private int _grabFrame;

		/// <summary>
		/// Hierarchy is anchor, then offset, then target. The anchor sits at the ray or hit point,
		/// and the offset carries the bounds correction, so the target's own local position can
		/// stay zero.
		/// </summary>
		private Transform _anchor;
		private Transform _snappingOffset;

		//========================================================================================================
        //Spécialis targetObject
        //		Obligation de changer le type des targets, generalement l'état de départ étant vide

        public DeviceSnapping()
        {
		}

        /// <summary>
        /// Built once. TryToPlaceObject and ForcePlaceObjectForSaveSystem remove ITargetDefault
        /// around OnPointer and OnInteract, then add it back at the end of the list.
        /// </summary>
        public override List<Type> targetTypes
        {
            get
			{
				if (_targetTypes == null)
				{
					_targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetMoveObject));
                    _targetTypes.Add(typeof(ISpecialSnappingTarget));
					_targetTypes.Add(typeof(ITargetDefault));
				}

				return _targetTypes;
			}
        }

        /// <summary>
        /// Only the door checker holds targets to clear, so it must exist; Grab creates it.
        /// </summary>
        protected override void ClearTargets()
        {
            _doorInteractionChecker.ClearTargets();
        }
        //========================================================================================================

        public static DeviceSnapping Grab(ITargetMoveObject target, SnappingEvent SnapEvent = null, SnappingEvent ReleaseEvent = null, SnappingEvent DestroyEvent = null, Side side = Side.right)
		{
			// The device lives on its own new GameObject; the steps below must run in this order,
			// because the selectedTarget setter has to run before CreateAnchor, which does nothing
			// without a target.
			GameObject gameObject = new GameObject("deviceSnapping", typeof(DeviceSnapping));

			DeviceSnapping component = gameObject.GetComponent<DeviceSnapping>();

			component.grab.active = false;

			// The door checker reacts to RotatingDoor, ControlButton and SlidingDoor hits;
			// RaycastDoor and ClearTargets rely on it existing.
			component._doorInteractionChecker = new GenericInteractionChecker(component, typeof(RotatingDoor), typeof(ControlButton), typeof(SlidingDoor));

			// Paired with the tablet_unlock message sent by PlaceItem.
			NotifyManager.SendMessage(component, "tablet_lock");

			component._grabFrame = Time.frameCount;

			SnappingSoundData soundData = target.movingObjectData.soundData;

			SoundEntityManager.PlaySound(soundData.grabClips, target.transform.position);

			component._targetBaseRotation = target.transform.rotation;
			component._targetOrdering = target.transform.GetComponent<ITargetOrderedObject>();
			component.OnSnap = SnapEvent;
			component.OnRelease = ReleaseEvent;
			component.OnDestroy = DestroyEvent;

			component._containerItem = target.transform.GetComponent<SnappingContainerItem>();

			// When the object sits on a surface, that surface is re-enabled and the object is
			// unlinked from its mount point. The mount point is kept in _persistentMountPoint, so
			// a plain release can link it back.
			if (target.transform.parent != null)
			{
				SnappingSurface surface = target.transform.parent.GetComponent<SnappingSurface>();

				if (surface != null)
				{
					surface.active = true;
					MountPoint mountPoint = surface.GetTargetOnMountPoint(target);

					if (mountPoint != null)
					{
						mountPoint.RemoveLinkedTarget(target);

						component._persistentMountPoint = mountPoint;
					}
				}
			}

			NotifyManager.highlight.Off(target.gameObject);
			// The object is moved to the scene root first, so CreateAnchor, which parents the
			// anchor under the object's parent, makes the anchor a root object too.
			target.transform.SetParent(null);

			if (target.movingObjectData.useGhost)
			{
				component._objectCopy = GameObject.Instantiate(target.gameObject);
				component._objectCopy.transform.SetParent(component.transform);
				// The ghost is scaled relative to the original: a localScale of (1,1,1) with
				// scaleFactor 0.2 gives (0.2,0.2,0.2).
				component._objectCopy.transform.localScale = target.transform.localScale * target.movingObjectData.scaleFactor;
				component._objectCopy.transform.localPosition = Vector3.zero;
				component._objectCopy.transform.localRotation = Quaternion.identity;

				SnappingFunctions.RemoveComponents(component._objectCopy.transform);
			}

			// Runs the setter: it disables colliders, reads SnappingSettings into
			// _snappingSettings and registers the target in activeTargets.
			component.selectedTarget = target;

			if (target.movingObjectData.useGhost)
			{
				if (side == Side.right)
				{
					component.transform.position = NotifyManager.instance.activeUser.rightHand.transform.position;
				}
				else
				{
					component.transform.position = NotifyManager.instance.activeUser.leftHand.transform.position;
				}

				// The device is moved to the chosen hand before the ghost materials are built.
				SnappingFunctions.CreateGhostMaterial(component, ref component._childs);
			}

			component.isMoving = true;

			// The anchor starts at the object's current position, so the object does not jump
			// before the first ApplyMovement.
			component.CreateAnchor(target.transform.position, NotifyManager.instance.activeUser.GetRay(side).origin);

			NotifyManager.instance.activeUser.Grab(side, component.gameObject);

			if (side == Side.left)
			{
				component.transform.SetParent(NotifyManager.instance.activeUser.leftHand.transform);
			}
			else
			{
				component.transform.SetParent(NotifyManager.instance.activeUser.rightHand.transform);
			}

			// After parenting to the hand, zero local values make the device and the ghost follow
			// the hand exactly.
			component.transform.localPosition = Vector3.zero;
			component.transform.localRotation = Quaternion.identity;

			SnappingSettings item = target.transform.GetComponent<SnappingSettings>();

            // Marks the object as moved in the scene registry when it is listed there.
            if (SnappingOptions.instance.sceneSnappingObjects.ContainsKey(target.gameObject))
            {
                SnappingOptions.instance.sceneSnappingObjects[target.gameObject].hasMoved = true;
            }

            item.Init();

			// Limits the raycasts in RaycastUpdate to the object's maximum snapping distance.
			component.click.distance = item.maxSnappingDistance;
			// One movement pass right away, with an unlimited sorted RaycastAll, so the object
			// lands on the ray before the first update.
			component.ApplyMovement();

			// The id uses the counter before it is incremented: with a counter of 3 the id ends in
			// _3.
			component.replayId = string.Format("_010_deviceSnapping_{0}", SnappingOptions.instance.deviceCounter);

			SnappingOptions.instance.IncrementDeviceCounter(component);

			ReplayManager.instance.Register(component);

			// Loggers are started the first time any object is grabbed.
			if (!SnappingOptions.instance.loggersStarted)
			{
				SnappingOptions.instance.StartLoggers();
			}

			SnappingOptions.instance.logs.TakeObject(component._snappingSettings);

			if (SnappingOptions.instance.snappingHandLogger != null)
			{
				SnappingOptions.instance.snappingHandLogger.AddNewEntry(side, target.transform.GetComponent<SnappingSettings>().guid.GetHashCode(), target.transform.name);
			}

			return component;
		}

		private void RaycastUpdate()
		{
			// CheckRelease runs first; when it completes a release, PlaceItem has already cleared
			// the target, so nothing else runs this frame.
			if (_selectedTarget != null && !CheckRelease())
			{
				Ray ray = _activeUser.GetRay(side);
				RaycastHit hit;

				// The single nearest hit within click.distance is used for ordering shapes and
				// doors.
				bool hitted = Physics.Raycast(ray, out hit, click.distance);

				bool processOver = false;

				if (hitted)
				{
					if (!processOver && RaycastOrdering(hit))
					{
						processOver = true;
					}

					if (!processOver && RaycastDoor(hit))
					{
						processOver = true;
					}
				}
				else
				{
					// With nothing under the ray, the container and door hovers are cleared, and
					// an object hidden while hovering a door is shown again.
					container = null;
					_doorInteractionChecker.target = null;

					if (!selectedTarget.gameObject.activeInHierarchy)
					{
						selectedTarget.gameObject.SetActive(true);
						SnappingOptions.GetVisualTarget(side).SetActive(true);
					}
				}
				
				if (!processOver)
				{
					// RaycastAll results are in no particular order, so they are sorted by
					// distance; every later loop treats the first matching hit as the nearest.
					RaycastHit[] hits = Physics.RaycastAll(ray, click.distance).OrderBy(h => h.distance).ToArray();

					// Containers take priority over special targets; only when neither consumes
					// the frame does the object move and try to snap.
					if (RaycastContainer(hits))
					{
						processOver = true;
					}
					else if(!RaycastSpecialTarget(hits))
					{
						specialTarget = null;

						UpdateSelectedObjectPositon(hits);
					}
				}
				else
				{
					specialTarget = null;
				}
			}
		}

		private bool RaycastOrdering(RaycastHit hit)
		{
			bool processOver = false;

			// Hovering a shape does nothing by itself; the frame is consumed only when B is
			// pressed and the shape accepts the object, which places it at once.
			if (_targetOrdering != null)
			{
				I3DShape shape = hit.collider.transform.GetComponent<I3DShape>();

				if (shape != null)
				{
					if(input.buttonDown.Contains(ButtonID.B) && shape.CanPlaceThisTarget(_targetOrdering, out _))
					{
						_targetOrdering.shape = shape;
						shape.AddElement(_targetOrdering, true);

						PlaceItem(new SnappingPlaceData());

						processOver = true;
					}
				}
			}

			return processOver;
		}

		/// <summary>
		/// Hits are walked nearest first. A snapping surface or user wall found before any special
		/// target blocks special targets. The first active special target ends the walk whether or
		/// not it allows the object, and only an allowed one returns true.
		/// </summary>
		private bool RaycastSpecialTarget(RaycastHit[] hits)
		{
			bool processOver = false;

			ISpecialSnappingTarget targ = null;

			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider.GetComponent<SnappingSurface>() || hits[i].collider.GetComponent<IUserWall>() != null)
				{
					specialTarget = null;
					break;
				}

				targ = hits[i].collider.GetComponent<ISpecialSnappingTarget>();

				if (targ != null && targ.active)
				{
					if (targ.isAllowed(_selectedTarget))
					{
						// An allowed target turns the marker green. Pressing B runs its action and
						// places the object; otherwise it receives the hit, and activeHit is
						// updated for recording.
						SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.green);
						specialTarget = targ;

						if (input.buttonDown.Contains(ButtonID.B))
						{
							specialTarget.DoAction(_selectedTarget, hits[i], side);

							SnappingPlaceData data = new SnappingPlaceData();

							PlaceItem(data);
							specialTarget = null;
						}
						else
						{
							specialTarget.UpdateHit(selectedTarget, hits[i], side);
							activeHit = hits[i];
						}

						_doorInteractionChecker.target = null;
						processOver = true;
					}

					break;
				}
			}

			return processOver;
		}

		private bool RaycastContainer(RaycastHit[] hits)
		{
			bool processOver = false;

			// Runs only for container items that are not yet stored, or that may move to another
			// container.
			if (_containerItem != null)
			{
				if (_containerItem.container == null || _containerItem.canChangeContainer)
				{
					SnappingContainer test;

					SnappingSurface surface = null;
					BaseProxy proxy = null;
					SnappingContainer proxyContainer = null;

					for (int i = 0; i < hits.Length; i++)
					{
						surface = hits[i].collider.GetComponent<SnappingSurface>();

						proxy = hits[i].collider.GetComponent<BaseProxy>();

						// A proxy whose interactive target still exists stands for that target's
						// SnappingContainer, so clicking the proxy acts on the real container.
						if(proxy != null && !IGameObjectHelper.IsDestroyed(proxy.interactiveTarget))
						{
							proxyContainer = proxy.interactiveTarget.transform.GetComponent<SnappingContainer>();
						}
						else
						{
							proxyContainer = null;
						}

						// A bare surface that is not a proxied container, a user wall or a special
						// target, found before any container, clears the container and stops the
						// walk.
						if ((surface != null && proxyContainer == null) || ((hits[i].collider.GetComponent<IUserWall>() != null || hits[i].collider.GetComponent<ISpecialSnappingTarget>() != null)))
						{
							container = null;

							break;
						}

						if(proxyContainer == null)
						{
							test = hits[i].collider.transform.GetComponent<SnappingContainer>();
						}
						else
						{
							test = proxyContainer;
						}


						// The first container that accepts other items decides the hover: allowed
						// items select it, refused ones clear it. When no hit decides, the
						// container keeps its previous value.
						if (test != null && test.acceptOtherItem)
						{
							if (!test.isItemAllowed(_containerItem, side))
							{
								container = null;
							}
							else
							{
								container = test;
							}

							break;
						}
					}

					if(container != null)
					{
						if (input.buttonDown.Contains(ButtonID.B))
						{
							// Once stored, the object is placed with onRelease true and
							// releaseTargetOnMountPoint false. OnSnap therefore is not fired, the
							// snap sound still plays, the old mount point is not relinked, and the
							// log records a release.
							if (container.Add(_containerItem))
							{
								_containerItem.container = container;

								_containerItem.state = SnappingContainerItem.State.Stored;

								SnappingPlaceData data = new SnappingPlaceData();

								data.onRelease = true;
								data.releaseTargetOnMountPoint = false;

								PlaceItem(data);

								processOver = true;
							}
						}
					}
				}
			}

			return processOver;
		}

		/// <summary>
		/// While a door or button is under the ray and B is not pressed, the held object and its
		/// marker are hidden. Pressing B shows them again. The method returns the checker's own
		/// result.
		/// </summary>
		private bool RaycastDoor(RaycastHit hit)
		{
			bool b = _doorInteractionChecker.SingleRaycastUpdate(hit);

			if (_doorInteractionChecker.target != null)
			{
				if (input.buttonDown.Contains(ButtonID.B))
				{
					selectedTarget.gameObject.SetActive(true);
					SnappingOptions.GetVisualTarget(side).SetActive(true);
				}
				else
				{
					if (selectedTarget.gameObject.activeInHierarchy)
					{
						selectedTarget.gameObject.SetActive(false);
					}

					if(SnappingOptions.GetVisualTarget(side).isActive())
					{
						SnappingOptions.GetVisualTarget(side).SetActive(false);
					}
				}
			}
			else
			{
				if (!selectedTarget.gameObject.activeInHierarchy)
				{
					selectedTarget.gameObject.SetActive(true);
					SnappingOptions.GetVisualTarget(side).SetActive(true);
				}
			}

			return b;
		}

		private void ShowClickDelayOnRelease()
		{
			// The remove style is used when destroyAfterRelease is set, or when the object
			// destroys its transform on release and release-destroy is allowed; every other case
			// uses the release style.
			if (selectedTarget.movingObjectData.destroyTransformOnRelease)
			{
				if (MovingObjectData.IsReleaseDestroyAllowed(selectedTarget) || destroyAfterRelease)
				{
					ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(true, ClickDelay.DisplayType.remove);
				}
				else
				{
					ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(true, ClickDelay.DisplayType.release);
				}
			}
			else
			{
				if (destroyAfterRelease)
				{
					ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(true, ClickDelay.DisplayType.remove);
				}
				else
				{
					ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(true, ClickDelay.DisplayType.release);
				}
			}
		}

		private bool CheckRelease()
		{
			bool processOver = false;

			if (_selectedTarget != null)
			{
				// The timer arms only for objects with useRelease set; the check below runs in the
				// same frame, so progress starts at zero.
				if (input.buttonDown.Contains(ButtonID.A) && _selectedTarget.movingObjectData.useRelease)
				{
					_releaseTimerStartTime = Time.time;

					_waitingForReleaseTimer = true;

					ShowClickDelayOnRelease();
				}

				if (_waitingForReleaseTimer)
				{
					if (input.buttonPressed.Contains(ButtonID.A))
					{
						if (!ClickDelayInstances.instance.GetClickDelay(activeUser, side).gameObject.activeInHierarchy)
						{
							ShowClickDelayOnRelease();
						}

						// Progress is elapsed time over releaseTime: holding for 0.75 s with a
						// releaseTime of 1.5 shows 0.5.
						float time = (Time.time - _releaseTimerStartTime);

						// Later assignments win, so the indicator sits on a container first, then
						// a door, then the object when a special target exists, and otherwise on
						// the anchor.
						Vector3 targetPosition = _anchor.position;

						if (!IGameObjectHelper.IsDestroyed(specialTarget))
						{
							targetPosition = selectedTarget.transform.position;
						}

						if (!IGameObjectHelper.IsDestroyed(_doorInteractionChecker.target))
						{
							targetPosition = _doorInteractionChecker.target.transform.position;
						}

						if (container != null)
						{
							targetPosition = container.transform.position;
						}

						ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetProgress(time / _selectedTarget.movingObjectData.releaseTime, targetPosition);

						if (time > _selectedTarget.movingObjectData.releaseTime)
						{
							// Shows the object again in case a door hover hid it, before listeners
							// and PlaceItem act on it.
							selectedTarget.gameObject.SetActive(true);

							NotifyManager.SendMessage(this, "snapping_release_object");

							if (OnRelease != null)
							{
								OnRelease.Invoke(selectedTarget.transform, _lastSnappingSurface);
							}

							selectedTarget.OnPointer(PointerEvent.POINTER_DOWN, this);
							selectedTarget.OnInteract(this);

							SnappingSoundData soundData = _selectedTarget.movingObjectData.soundData;

							SoundEntityManager.PlaySound(soundData.releaseClips, _selectedTarget.transform.position);

							SnappingPlaceData data = new SnappingPlaceData();

							data.onRelease = true;
							data.needDestroy = destroyAfterRelease;

							PlaceItem(data);

							processOver = true;
						}
					}
					else
					{
						// Letting go of A before the time runs out cancels the release and hides
						// the indicator.
						_waitingForReleaseTimer = false;

						ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(false,ClickDelay.DisplayType.release);
					}
				}
			}

			return processOver;
		}

		private bool RaycastDistanceCheck(RaycastHit hit, Ray ray)
		{
			bool dist = true;

			// Beyond maxSnappingDistance the object floats at its hand distance along the ray,
			// bounds are cleared and the marker is hidden; false makes ApplyMovement stop.
			if (hit.distance > _snappingSettings.maxSnappingDistance)
			{
				SetVisualRayLength(ray, hit);

				_lastBounds = null;

				SnappingOptions.GetVisualTarget(side).SetActive(false);
				dist = false;
			}

			return dist;
		}

		private void UpdateSelectedObjectPositon(RaycastHit[] hits)
		{
			// ApplyMovement snaps or floats the object first; the steps below only adjust colour,
			// the container override and rotation before placement is tried.
			ApplyMovement(hits);

			if (_container != null)
			{
				// An orange marker shows a hovered container, and the object is pinned to the
				// container's anchor, which is given in the container's local space.
				SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(new Color(1, 0.647f, 0));

				if (container as SnappingContainer)
				{
					selectedTarget.transform.position = container.transform.TransformPoint((container as SnappingContainer).anchor);

					SnappingOptions.GetVisualTarget(side).transform.position = selectedTarget.transform.position;
				}
			}

			if (_selectedTarget.movingObjectData.useGhost)
			{
				if (!SnappingOptions.GetVisualTarget(side).isActive())
				{
					SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.red);
				}

				// Only the first ghost child is compared, as a cheap change check; when it
				// differs, every ghost child takes the marker colour while keeping its own alpha.
				if (_childs[0].transform.GetComponent<MeshRenderer>().material.GetColor(SnappingOptions.colorCacheID) != SnappingOptions.GetVisualTarget(side).GetColor())
				{
					Color visualColor = SnappingOptions.GetVisualTarget(side).GetColor();

					for (int i = 0; i < _childs.Count; i++)
					{
						_childs[i].transform.GetComponent<MeshRenderer>().material.SetColor(SnappingOptions.colorCacheID, new Color(visualColor.r, visualColor.g, visualColor.b, _childs[i].currentAlpha));
					}
				}
			}

			RotateTarget();
			
			TryToPlaceObject();
		}

		private bool TryToPlaceObject()
		{
			bool processOver = false;

			// On success ITargetDefault is left out of targetTypes while the object gets its
			// pointer-down and interact calls. The mount point or surface state is then updated,
			// and PlaceItem finishes with default data.
			if (input.buttonDown.Contains(ButtonID.B))
			{
				if (PlaceObject(true))
				{
					targetTypes.Remove(typeof(ITargetDefault));
					selectedTarget.OnPointer(PointerEvent.POINTER_DOWN, this);
					selectedTarget.OnInteract(this);
					targetTypes.Add(typeof(ITargetDefault));

					CheckMountPointState(selectedTarget);

					PlaceItem(new SnappingPlaceData());

					processOver = true;
				}
			}

			return processOver;
		}

		private void ReleaseTargetOnMountPoint()
		{
			// Called only when _persistentMountPoint is not null; PlaceItem checks this first.
			_persistentMountPoint.AddLinkedTarget(_selectedTarget);
		}

		private void RotateTarget()
		{
			bool autoRotateOverride = true;

			// With auto up or auto forward on the last surface, the object is turned to the
			// surface's vectors. The result is kept only when the chosen bounds face the hit
			// normal within a dot of 0.95 (about 18 degrees); otherwise the old rotation is
			// restored and manual rotation stays available.
			if (_lastSnappingSurface != null)
			{
				if (_lastSnappingSurface.autoUp || _lastSnappingSurface.autoForward)
				{
					Vector3 fwdToUse = selectedTarget.transform.forward;

					if (_lastSnappingSurface.autoForward)
					{
						fwdToUse = _lastSnappingSurface.transform.TransformDirection(_lastSnappingSurface.autoForwardVector.normalized);
					}

					Vector3 upToUse = selectedTarget.transform.up;

					if (_lastSnappingSurface.autoUp)
					{
						upToUse = _lastSnappingSurface.transform.TransformDirection(_lastSnappingSurface.autoUpVector.normalized);
					}

					Quaternion baseRotation = selectedTarget.transform.rotation;
					selectedTarget.transform.rotation = Quaternion.LookRotation(fwdToUse, upToUse);

					float dot = Vector3.Dot(_lastBounds.worldDirection, activeHit.normal);

					if (dot >= 0.95f)
					{
						autoRotateOverride = false;
					}
					else
					{
                        selectedTarget.transform.rotation = baseRotation;
					}
				}
			}

			if (autoRotateOverride)
			{
				if (_activeUser is ViveUser)
				{
					// A quick horizontal swipe turns the object by ±5 degrees (10 × 0.5) with a
					// haptic pulse. A quick vertical swipe changes _distanceFromPlayer by 0.1,
					// growing when direction is 0. Other swipe results do nothing.
					var rotateAround = input.axisSwapResult;
					switch (rotateAround.result)
					{
						case Swapping.Result.MISS:
							break;
						case Swapping.Result.QUICK:
							if(input.axisSwapResult.selectedAxis == Axis.X)
							{
								input.HapticFeedback(500);
								RotateAroundLastSnap(10f * (input.axisSwapResult.direction != 1 ? -0.5f : 0.5f));
							}

							if (input.axisSwapResult.selectedAxis == Axis.Y)
							{
								_distanceFromPlayer = input.axisSwapResult.direction == 0 ? _distanceFromPlayer + 0.1f : _distanceFromPlayer - 0.1f;

								if(_distanceFromPlayer < 0)
								{
									_distanceFromPlayer = 0;
								}
							}

							break;
						case Swapping.Result.CRANK:
							break;
					}
				}

				if (_activeUser is RiftUser)
				{
					// Rift and Cave rotation scale with frame time; Cave doubles the speed and
					// ignores a pad at rest, and ClassicUser uses the vertical pad at 50 times the
					// speed.
					RotateAroundLastSnap(input.axisHorizontal * SnappingOptions.rotationSpeed * Time.deltaTime);
				}

				if (_activeUser is CaveUser)
				{
					if (!Mathf.Approximately(input.padHorizontal, 0))
					{
						RotateAroundLastSnap(input.padHorizontal * SnappingOptions.rotationSpeed * Time.deltaTime * 2);
					}
				}

				if (_activeUser is ClassicUser)
				{
					float toUp = input.padVertical;

					RotateAroundLastSnap((SnappingOptions.rotationSpeed * 50 * Time.deltaTime) * toUp);
				}
			}

		}

		private void PlaceItem(SnappingPlaceData data)
		{
			// The hold timer and its indicator are cleared first, so a placement made by any path
			// cannot leave a release half done.
			_waitingForReleaseTimer = false;
			ClickDelayInstances.instance.GetClickDelay(activeUser, side).SetActive(false,ClickDelay.DisplayType.release);
			_doorInteractionChecker.target = null;

			if (OnSnap != null && !data.onRelease)
			{
				OnSnap.Invoke(selectedTarget.transform, _lastSnappingSurface);
			}

			// The snap sound is skipped only for a release that relinks the old mount point; that
			// case plays the release sound instead.
			if (!data.onRelease || !data.releaseTargetOnMountPoint)
			{
				SnappingSoundData soundData = _selectedTarget.movingObjectData.soundData;

				SoundEntityManager.PlaySound(soundData.snapClips, _selectedTarget.transform.position);
			}

			isMoving = false;

			if (data.onRelease && _persistentMountPoint != null && data.releaseTargetOnMountPoint)
			{
				ReleaseTargetOnMountPoint();

				SoundEntityManager.PlaySound(_selectedTarget.movingObjectData.soundData.releaseClips, _selectedTarget.transform.position);
			}

			if(_selectedTarget != null)
			{
				// The collider is turned on before the selectedTarget setter at the end turns all
				// colliders back on.
				_selectedTarget.transform.GetComponent<Collider>().enabled = true;
			}

			if (_selectedTarget != null && _selectedTarget.movingObjectData.useGhost)
			{
				Destroy(_objectCopy);
			}

			// Clearing the container sends a pointer-exit and drops its highlight before the user
			// lets go of the device.
			container = null;
			_activeUser.Release(gameObject);

			NotifyManager.SendMessage(this, "tablet_unlock");
			ReplayManager.instance.Unregister(this);

			// DestroyAnchor moves the object out of the offset only when PlaceObject has not
			// already parented it elsewhere.
			DestroyAnchor();

			// Unity destroys the object at the end of the frame, so the material restore, logging
			// and cleanup below still run.
			Destroy(gameObject);

			if (_selectedTarget != null && _selectedTarget.movingObjectData.useGhost)
			{
				for (int i = 0; i < _childs.Count; i++)
				{
					// Each ghost child gets back its original colour and material.
					_childs[i].material.SetColor(SnappingOptions.colorCacheID, _childs[i].originalColor);
					_childs[i].transform.GetComponent<MeshRenderer>().material = _childs[i].material;
				}
			}

			// Exactly one log entry is written: destroying release, plain release, or placement.
			if (data.needDestroy && data.onRelease)
			{
				//notify
				SnappingOptions.instance.logs.ReleaseDestroyObject(_snappingSettings);

				if (OnDestroy != null)
				{
					OnDestroy.Invoke(_selectedTarget.transform, _lastSnappingSurface);
				}
				else
				{
					SnappingOptions.Destroy(_selectedTarget);
				}
			}
			else if (data.onRelease)
			{
				//notify
				SnappingOptions.instance.logs.ReleaseObject(_snappingSettings);
			}
			else
			{
				//notify
				SnappingOptions.instance.logs.PlaceObject(_snappingSettings);
			}

			if(SnappingOptions.instance.complexityManager != null)
			{
				SnappingOptions.instance.complexityManager.ValidateComplexityObject(selectedTarget.transform, 3, ComplexityType.manipulation, "Pose de l'objet "+ selectedTarget.transform.name);
			}

			// The setter's null branch removes the object from activeTargets, switches off its
			// pass-through and re-enables its colliders.
			selectedTarget = null;
			_doorInteractionChecker.target = null;
			specialTarget = null;
			container = null;

			if (data.resetTarget)
			{
				_selectedTarget = null;
			}
		}

		private void SetVisualRayLength(Ray ray, RaycastHit hit, float? forceDistance = null)
		{
			// The anchor goes to the object's handDistance along the ray, and the offset and
			// object are zeroed onto it. activeHit then holds the given hit with its distance
			// replaced by anchor-to-origin distance: a handDistance of 0.5 gives 0.5.
			if (forceDistance != null || _selectedTarget == null)
			{
				_anchor.position = ray.GetPoint((float)forceDistance);
			}
			else
			{
				_anchor.position = ray.GetPoint(_selectedTarget.movingObjectData.handDistance);
			}

			_snappingOffset.transform.localPosition = Vector3.zero;
			_selectedTarget.transform.localPosition = Vector3.zero;

			hit.distance = Vector3.Distance(_anchor.position, ray.origin);

			activeHit = hit;
		}

		public Vector3 anchorPosition
		{
			// Falls back to the object's position, then to the origin, when no anchor exists.
			get
			{
				if (_anchor != null)
				{
					return _anchor.position;
				}
				else if (_selectedTarget != null)
				{
					return _selectedTarget.transform.position;
				}

				return Vector3.zero;
			}

			set
			{
				// Without an anchor, one is created at the value, which only happens while an
				// object is held.
				if (_anchor == null)
				{
					CreateAnchor(value, _activeUser.GetRay(side).origin);
				}
				else
				{
					_anchor.position = value;
				}
			}
		}

		private void CreateAnchor(Vector3 position, Vector3 rayOrigin)
		{
			// The anchor and offset are created together once and reused. The anchor takes the
			// object's parent with identity rotation, the offset sits at its origin, and the
			// object becomes the offset's child.
			if (_selectedTarget != null)
			{
				if (_anchor == null)
				{
					_anchor = new GameObject("_anchor").transform;
					_snappingOffset = new GameObject("_snappingOffset").transform;
				}

				_anchor.position = position;

				_anchor.SetParent(_selectedTarget.transform.parent);
				_anchor.rotation = Quaternion.identity;

				_snappingOffset.SetParent(_anchor);
				_snappingOffset.localPosition = Vector3.zero;
				_snappingOffset.rotation = Quaternion.identity;

				_selectedTarget.transform.SetParent(_snappingOffset);
			}
		}

		/// <summary>
		/// The object goes to the last snapped surface or, failing that, to the anchor's parent;
		/// then the anchor rotation is reset and the marker hidden.
		/// </summary>
		private void ReleaseAnchor()
		{
			if (_selectedTarget != null)
			{
				if (_lastSnappingSurface == null)
				{
					_selectedTarget.transform.SetParent(_anchor.parent);
				}
				else
				{
					_selectedTarget.transform.SetParent(_lastSnappingSurface.transform);
				}

			}

			if (_anchor != null)
			{
				_anchor.rotation = Quaternion.identity;
			}

			SnappingOptions.GetVisualTarget(side).SetActive(false);
		}

		private void DestroyAnchor()
		{
			if (_anchor != null)
			{
				// Destroying the anchor also destroys the offset beneath it, so an object still
				// under the offset is moved out first, or it would be destroyed too.
				if (_selectedTarget != null)
				{
					if (_selectedTarget.transform.parent == _snappingOffset)
					{
						_selectedTarget.transform.SetParent(_anchor.parent);
					}
				}

				GameObject.Destroy(_anchor.gameObject);

				_anchor = null;
			}
		}

		private void ApplyMovement(RaycastHit[] hits = null)
		{
			// Hits are handled nearest first, and the first one that decides ends the pass. A hit
			// beyond range floats the object; another target, or a wall, blocks it. Surfaces that
			// fail permission, activity or direction checks are skipped, and the first valid
			// surface snaps it. If no surface is valid, the object rests on the first ordinary
			// hit.
			if (_snappingSettings != null && _selectedTarget != null)
			{
				Ray ray = _activeUser.GetRay(side);

				RaycastHit hit = new RaycastHit();

				bool isCenter = false;

				SnappingSurface surface;

				SnappingBounds bounds = null;

				List<SnappingBounds> subBounds = new List<SnappingBounds>();

				_lastSnappingSurface = null;

				if (hits == null)
				{
					// Without given hits, an unlimited RaycastAll is sorted by distance; Grab uses
					// this path.
					hits = Physics.RaycastAll(ray).OrderBy(h => h.distance).ToArray();
				}

				// With no hits, the object floats at hand distance and the loop below is skipped.
				if (hits.Length == 0)
				{
					_lastBounds = null;
					_currentMountPoint = null;
					SetVisualRayLength(ray, hit);

					SnappingOptions.GetVisualTarget(side).SetActive(false);
				}

				for (int i = 0; i < hits.Length; i++)
				{
					if(!RaycastDistanceCheck(hits[i], ray))
					{
						SetVisualRayLength(ray, hits[i]);
						return;
					}

					surface = hits[i].collider.transform.GetComponent<SnappingSurface>();

					// With dontSnapThroughAnotherTarget, another movable object that is not a
					// proxy blocks snapping. The exception is a surface on it with valid bounds
					// that either ignores mount points or has one within its radius; then the
					// object sits at the hit point with a red marker.
					if(_selectedTarget.movingObjectData.dontSnapThroughAnotherTarget && hits[i].transform.GetComponent<ITargetMoveObject>() != null && hits[i].transform.GetComponent<BaseProxy>() == null)
					{
						bool p = true;

						if (surface != null)
						{
							bounds = _snappingSettings.SelectBounds(hits[i], surface, ray, isCenter, subBounds, _anchor, out _lastBounds);

							if (bounds != null)
							{
								if (surface.useMountPoint && bounds.useMountPoint)
								{
									if (surface.GetClosestMountPoint(hits[i].point, out _currentMountPoint, bounds) && Vector3.Distance(_currentMountPoint.tempWorldPos, hits[i].point) <= _currentMountPoint.radius)
									{
										p = false;
									}
								}
								else
								{
									p = false;
								}
							}
						}

						if (p)
						{
							selectedTarget.transform.rotation = _targetBaseRotation;

							SetVisualRayLength(ray, hits[i]);
							selectedTarget.transform.position = hits[i].point;

							if (!SnappingOptions.GetVisualTarget(side).isActive())
							{
								SnappingOptions.GetVisualTarget(side).SetActive(true);
							}

							SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.red);
							SnappingOptions.GetVisualTarget(side).SetTransformData(hits[i].point, hits[i].normal, Vector3.one);

							return;
						}
					}

					// A user wall with no surface also stops the object at the hit point with a
					// red marker.
					if (surface == null && hits[i].transform.GetComponent<IUserWall>() != null)
					{
						selectedTarget.transform.rotation = _targetBaseRotation;

						SetVisualRayLength(ray, hits[i]);
						selectedTarget.transform.position = hits[i].point;

						if (!SnappingOptions.GetVisualTarget(side).isActive())
						{
							SnappingOptions.GetVisualTarget(side).SetActive(true);
						}

						SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.red);
						SnappingOptions.GetVisualTarget(side).SetTransformData(hits[i].point, hits[i].normal, Vector3.one);

						return;
					}

					if (surface == null)
						continue;

					if (surface != null)
					{
						// Surface bounds are computed on first use.
						if (_snappingSettings.surfacesBounds == null)
						{
							_snappingSettings.ProcessSurfacesBounds(null);
						}

						if (!_snappingSettings.ContainsSurface(surface.permissions))
						{
							continue;
						}
					}

					if (surface != null && !surface.active)
					{
						continue;
					}

					// A surface with a unique direction accepts only hits whose normal matches it
					// (dot about 1), so only that face can be snapped on.
					if (surface != null && surface.useUniqueDirection && !Math3d.Approximately(Vector3.Dot(surface.uniqueWorldDirection, hits[i].normal), 1))
					{
						continue;
					}

					_lastSnappingSurface = surface;

					if (surface != _lastSnappingSurface)
					{
						_lastSnappingSurface = surface;
                        input.HapticFeedback(500);
						_lastBounds = null;
					}

                    // SelectBounds returns the bounds to use and also sets _lastBounds and fills
                    // subBounds for SnapToSurface.
                    bounds = _snappingSettings.SelectBounds(hits[i], surface, ray, isCenter, subBounds, _anchor, out _lastBounds);

                    SnapToSurface(hits[i].point, hits[i].normal, bounds, subBounds, surface);

					activeHit = hits[i];
					return;
				}

				_lastBounds = null;
				_currentMountPoint = null;

				// The fallback rest point is the first hit that is neither an InteractiveCanvas
				// nor a user device.
				int id = -1;
				for (int i = 0; i < hits.Length; i++)
				{
					if (hits[i].transform.GetComponent<InteractiveCanvas>() == null && hits[i].transform.GetComponent<IUserDevice>() == null)
					{
						id = i;

						break;
					}
				}

				if (hits.Length > 0 && id != -1)
				{
					SetVisualRayLength(ray, hits[id]);

					_selectedTarget.transform.rotation = _targetBaseRotation;

					_anchor.position = hits[id].point;

					_snappingOffset.localPosition = Vector3.zero;

					_selectedTarget.transform.localPosition = Vector3.zero;

					if (!SnappingOptions.GetVisualTarget(side).isActive())
					{
						SnappingOptions.GetVisualTarget(side).SetActive(true);
					}

					SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.red);
					SnappingOptions.GetVisualTarget(side).SetTransformData(hits[id].point, hits[id].normal, Vector3.one);
				}
				else
				{
					SnappingOptions.GetVisualTarget(side).SetActive(false);
				}

				// When no hit could be used, the object floats at its hand distance.
				if (hits == null || hits.Length == 0 || id == -1)
				{
					SetVisualRayLength(ray, hit);
				}
			}
		}

		private bool ManualAlign(RaycastHit hit, SnappingSurface surface, out SnappingBounds selectedBounds)
		{
			bool manualAlignPressed = false;

			selectedBounds = null;

			// Each bumper press moves to the bounds after _lastBounds in the permission list,
			// wrapping to the first one: with [b0, b1, b2], b1 leads to b2 and b2 leads to b0. The
			// rotation is applied in local space, and only the wrap gives haptic feedback. The
			// method returns true for any press on a permitted surface, with null bounds when
			// _lastBounds is not in the list.
			if (input.buttonDown.Contains(ButtonID.BUMPER) && _lastBounds != null)
			{
				if (_snappingSettings.ContainsSurface(surface.permissions))
				{
					manualAlignPressed = true;

					bool isNext = false;

					foreach (SnappingBounds b in _snappingSettings.GetBoundsFromPermissions(surface.permissions))
					{
						if (isNext)
						{
							Quaternion manualRot = Quaternion.FromToRotation(hit.normal, b.transform.TransformDirection(b.direction));

							_selectedTarget.transform.rotation *= manualRot;

							selectedBounds = b;
							isNext = false;

							break;
						}

						if (b == _lastBounds)
						{
							isNext = true;
						}
					}

					if (isNext == true)
					{
						SnappingBounds first = _snappingSettings.GetBoundsFromPermissions(surface.permissions)[0];

						Quaternion manualRot = Quaternion.FromToRotation(hit.normal, first.transform.TransformDirection(first.direction));
						_selectedTarget.transform.rotation *= manualRot;

						selectedBounds = first;
						input.HapticFeedback(500);
						isNext = false;
					}
				}
			}

			return manualAlignPressed;
		}

		private void SnapToSurface(Vector3 hitPoint, Vector3 hitNormal, SnappingBounds bounds, List<SnappingBounds> subBounds, SnappingSurface surface)
		{
			// Nothing happens without bounds. A mount point within range wins; otherwise the
			// object is turned in world space so the bounds direction meets the hit normal, and
			// the offset is moved by the hit point minus the bounds centre.
			if (bounds != null)
			{
				_lastWasMountPoint = false;

				if (!TrySnapOnMountPoint(hitPoint, hitNormal, bounds, subBounds, surface))
				{
					if (!surface.snapOnlyOnMountPoint)
					{
						selectedTarget.transform.rotation = Quaternion.FromToRotation(bounds.worldDirection, hitNormal) * selectedTarget.transform.rotation;

						SnappingOptions.GetVisualTarget(side).SetupVisualMark(surface, hitPoint, hitNormal, false, _currentMountPoint);

						_anchor.position = hitPoint;
						_snappingOffset.position = _anchor.position;

						Vector3 resultPos = hitPoint - bounds.center;

						// A NaN offset is replaced by zero, so the object never gets an invalid
						// position.
						if (float.IsNaN(resultPos.x) || float.IsNaN(resultPos.y) || float.IsNaN(resultPos.z))
						{
							_snappingOffset.localPosition = Vector3.zero;
						}
						else
						{
							_snappingOffset.localPosition = resultPos;
						}
					}
					else
					{
						// On surfaces that allow mount points only, the object still follows the
						// hit, but the marker turns red and the surface is cleared, so PlaceObject
						// will not parent it there.
						selectedTarget.transform.rotation = Quaternion.FromToRotation(bounds.worldDirection, hitNormal) * selectedTarget.transform.rotation;

						_anchor.position = hitPoint;
						_snappingOffset.position = _anchor.position;

						Vector3 resultPos = hitPoint - bounds.center;

						if (float.IsNaN(resultPos.x) || float.IsNaN(resultPos.y) || float.IsNaN(resultPos.z))
						{
							_snappingOffset.localPosition = Vector3.zero;
						}
						else
						{
							_snappingOffset.localPosition = resultPos;
						}

						if (!SnappingOptions.GetVisualTarget(side).isActive())
						{
							SnappingOptions.GetVisualTarget(side).SetActive(true);
						}

						SnappingOptions.GetVisualTarget(side).ChangeVisualMarkColor(Color.red);
						SnappingOptions.GetVisualTarget(side).SetTransformData(hitPoint, hitNormal, Vector3.one);

						_lastSnappingSurface = null;
					}
				}

				//Process subBounds
				if (subBounds.Count > 0)
				{
					RaycastHit hit;
					Ray subRay;

					bool isOver = false;

					// Each sub-bounds casts against its direction, up to maxSubDistance. Advanced
					// ones try each local point before the centre. If nothing snaps, a cast along
					// the direction is processed in reverse.
					for (int i = 0; i < subBounds.Count; i++)
					{
						isOver = false;

						if(subBounds[i].advancedSubSnapping)
						{
							for (int j = 0; j < subBounds[i].localPoints.Length; j++)
							{
								subRay = new Ray(subBounds[i].transform.TransformPoint(subBounds[i].localPoints[j]), subBounds[i].transform.TransformDirection(-subBounds[i].direction.normalized));

								if (Physics.Raycast(subRay, out hit, subBounds[i].maxSubDistance) && hit.collider)
								{
									isOver = ProcessSubSnapping(subBounds[i], hit);

									if(isOver)
									{
										break;
									}
								}
							}

							if(!isOver)
							{
								subRay = new Ray(subBounds[i].center, subBounds[i].transform.TransformDirection(-subBounds[i].direction.normalized));

								if (Physics.Raycast(subRay, out hit, subBounds[i].maxSubDistance) && hit.collider)
								{
									isOver = ProcessSubSnapping(subBounds[i], hit);
								}
							}
						}
						else
						{
							subRay = new Ray(subBounds[i].center, subBounds[i].transform.TransformDirection(-subBounds[i].direction.normalized));

							if (Physics.Raycast(subRay, out hit, subBounds[i].maxSubDistance) && hit.collider)
							{
								isOver = ProcessSubSnapping(subBounds[i], hit);
							}
						}

						if (!isOver)
						{
							subRay = new Ray(subBounds[i].center, subBounds[i].transform.TransformDirection(subBounds[i].direction.normalized));

							if (Physics.Raycast(subRay, out hit, subBounds[i].maxSubDistance) && hit.collider)
							{
								ProcessSubSnapping(subBounds[i], hit, true);
							}
						}
					}
				}
			}
		}

		private bool TrySnapOnMountPoint(Vector3 hitPoint, Vector3 hitNormal, SnappingBounds bounds, List<SnappingBounds> subBounds, SnappingSurface surface)
		{
			bool snapped = false;

			// Both the surface and the bounds must use mount points. A hit within the nearest
			// mount point's radius snaps: with a radius of 0.05, a hit 0.03 away snaps, while one
			// 0.08 away only shows the marker and returns false.
			if (surface.useMountPoint && bounds.useMountPoint)
			{
				if (surface.GetClosestMountPoint(hitPoint, out _currentMountPoint, bounds))
				{
					if (Vector3.Distance(_currentMountPoint.tempWorldPos, hitPoint) <= _currentMountPoint.radius)
					{
						SnappingOptions.GetVisualTarget(side).SetupVisualMark(surface, _currentMountPoint.tempWorldPos, hitNormal, true, _currentMountPoint);

						if (_currentMountPoint.forceRotation)
						{
							selectedTarget.transform.rotation = _currentMountPoint.GetRotation(surface.transform);
						}
						else
						{
							selectedTarget.transform.rotation = Quaternion.FromToRotation(bounds.worldDirection, hitNormal) * selectedTarget.transform.rotation;
						}

						_anchor.position = _currentMountPoint.tempWorldPos;

						_snappingOffset.position = _anchor.position;

						// The offset is shifted so the bounds' own mount point lands exactly on
						// the surface's mount point.
						_snappingOffset.position += _currentMountPoint.tempWorldPos - bounds.mountPointWorldPosition;

						snapped = true;

						_lastWasMountPoint = true;
					}
					else
					{
						SnappingOptions.GetVisualTarget(side).SetupVisualMark(surface, hitPoint, hitNormal, false, _currentMountPoint);
					}
				}
			}
			else
			{
				_currentMountPoint = null;
			}

			return snapped;
		}

		private bool ProcessSubSnapping(SnappingBounds selectedBounds, RaycastHit hit, bool isReverse = false)
		{
			bool isSnapping = false;

			SnappingSurface subSurface = hit.collider.GetComponent<SnappingSurface>();

			// Snaps only when the hit surface carries permissions the sub-bounds accepts and, if
			// it has a unique direction, the normal matches it; a reverse pass flips that
			// direction.
			if (subSurface != null && selectedBounds.Contains(subSurface.permissions))
			{
				Vector3 dir = subSurface.uniqueWorldDirection;

				if (isReverse)
				{
					dir = -dir;
				}

				if ((subSurface.useUniqueDirection && Math3d.Approximately(Vector3.Dot(dir, hit.normal), 1)) || (!subSurface.useUniqueDirection))
				{
					if (selectedBounds.allowSubAlign)
					{
						selectedTarget.transform.rotation = Quaternion.FromToRotation(selectedBounds.worldDirection, (!isReverse) ? hit.normal : -hit.normal) * selectedTarget.transform.rotation;
					}

					// The shift runs along the bounds direction, toward the surface in a normal
					// pass and the other way in a reverse pass, by the hit distance. It adds to
					// the offset, so several sub-bounds add up.
					Vector3 localH = selectedBounds.transform.TransformDirection(((!isReverse) ? -selectedBounds.direction.normalized : selectedBounds.direction.normalized)) * hit.distance;

					if (float.IsNaN(localH.x) || float.IsNaN(localH.y) || float.IsNaN(localH.z))
					{
						_snappingOffset.localPosition = Vector3.zero;
					}
					else
					{
						_snappingOffset.localPosition += localH;
					}

					isSnapping = true;
				}
			}

			return isSnapping;
		}

		private void SetChildSurfaceState(bool value, Transform transform)
		{
			SnappingSurface surface = null;

			// Only direct children are checked; deeper surfaces keep their state.
			for (int i = 0; i < transform.childCount; i++)
			{
				surface = transform.GetChild(i).GetComponent<SnappingSurface>();

				if (surface != null)
				{
					surface.active = value;
				}
			}
		}

		private void RotateAroundLastSnap(float value)
		{
			// Rotation is about the last bounds' world direction in world space. It is blocked
			// while the current mount point forces rotation, and when no bounds has been chosen.
			if (_currentMountPoint == null || (_currentMountPoint != null && !_currentMountPoint.forceRotation))
			{
				if (_lastBounds != null)
				{
					_selectedTarget.transform.Rotate(_lastBounds.worldDirection, value, Space.World);
				}
			}
		}

		private void CheckMountPointState(ITargetMoveObject target)
		{
			// Only a placement on a surface with chosen bounds changes state. The object links to
			// the current mount point, or else a disableWhenUsed surface is switched off, so
			// ApplyMovement skips it from then on.
			if (_lastBounds != null && _lastSnappingSurface != null)
			{
				if (_currentMountPoint != null)
				{
					_currentMountPoint.AddLinkedTarget(target);
				}
				else if (_lastSnappingSurface.disableWhenUsed)
				{
					_lastSnappingSurface.active = false;
				}
			}
		}

		private bool PlaceObject(bool destoryAnchors = false)
		{
			bool processOver = false;

			if (_lastSnappingSurface != null)
			{
				if (destoryAnchors)
				{
					// With destroyAnchors, the object's grandparent is the anchor (object, offset,
					// anchor); destroying it also removes the offset after the object moves to the
					// surface.
					Transform anchorParent = _selectedTarget.transform.parent.parent;

					_selectedTarget.transform.SetParent(_lastSnappingSurface.transform);
					GameObject.Destroy(anchorParent.gameObject);
				}
				else
				{
					_selectedTarget.transform.SetParent(_lastSnappingSurface.transform);
				}

				input.HapticFeedback(500);
				processOver = true;
			}
			else if (!_snappingSettings.placeOnlyOnCollider)
			{
				_selectedTarget.transform.SetParent(null);
				input.HapticFeedback(500);
				processOver = true;
			}

			NotifyManager.SendMessage(this, "snapping_place_object");

			return processOver;
		}

		private void ForcePlaceObjectForSaveSystem(Vector3 pos, Vector3 scale, Vector3 rot)
		{
			// Follows the success path of TryToPlaceObject without needing a button press or a
			// surface.
			targetTypes.Remove(typeof(ITargetDefault));
			selectedTarget.OnPointer(PointerEvent.POINTER_DOWN, this);
			selectedTarget.OnInteract(this);
			targetTypes.Add(typeof(ITargetDefault));

			CheckMountPointState(selectedTarget);

			// The transform is captured first, because PlaceItem clears selectedTarget; afterwards
			// the saved world position, local scale and euler angles are applied.
			Transform t = selectedTarget.transform;
			PlaceItem(new SnappingPlaceData());

			t.position = pos;
			t.localScale = scale;
			t.eulerAngles = rot;
		}

		public class SnappingPlaceData
		{
			/// <summary>
			/// The defaults describe a plain placement: OnSnap fires, the snap sound plays and the
			/// log records PlaceObject.
			/// </summary>
			public bool onRelease = false;
			public bool needDestroy = false;
			public bool resetTarget = true;
			public bool releaseTargetOnMountPoint = true;
		}

		#region REPLAY
		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		public void ReplayPreUpdate() { }
		public void ReplayUpdate() { }
		public void ReplayPostUpdate() { }
		public void ReplayAwake() { }

		public void ReplayUpdateRecording()
		{
			// Runs only for an unlocked active user and an active device, and never in the grab
			// frame; the hand logger is fed before the raycasts.
			if (activeUser != null && !activeUser.locked)
			{
				if (active && Time.frameCount != _grabFrame)
				{
					if (SnappingOptions.instance.snappingHandLogger != null)
					{
						SnappingOptions.instance.snappingHandLogger.EvaluateHand(side);
					}

					RaycastUpdate();
				}
			}
		}

		public void ReplayUpdateReplaying()
		{
			if (data.lastFrameLoaded)
			{
				// The setter highlights the restored target. The hit point is interpolated: ratio
				// 0.25 between (0,0,0) and (4,0,0) gives (1,0,0).
				specialTarget = ReplayManager.instance.GetReplayObjectComponent<ISpecialSnappingTarget>(data.fd1.specialTarget);
				RaycastHit r = new RaycastHit();
				r.point = Vector3.Lerp(data.fd1.activeHit, data.fd2.activeHit, data.ratio);

				activeHit = r;
			}
		}

		public void SaveData(long tick, long subtick)
		{
			// A frame stores only the special target's replay id and the hit point.
			FrameData f = new FrameData();

			f.specialTarget = ReplayManager.instance.GetReplayUniqueId(specialTarget);
			f.activeHit = activeHit.point;

			data.SaveFrame(tick, subtick, f);
		}

		public void LoadData(long tick, long subtick, float ratio)
		{
			data.LoadFrame(tick, subtick, ratio);
		}

		public IReplayData replayData
		{
			get { return data; }
			set
			{
				// Data of any other type ends up as null because of the as cast.
				data = value as ReplayData<FrameData>;
			}
		}

		public string replayId
		{
			get { return _replayId; }
			set { _replayId = value; }
		}

		private class FrameData
		{
			public string specialTarget;
			public Vector3 activeHit;

			/// <summary>
			/// Two frames are equal when their special target id and hit point match.
			/// </summary>
			public override bool Equals(object obj)
			{
				FrameData f = obj as FrameData;
				if (f != null)
				{
					if (specialTarget != f.specialTarget)
						return false;
					if (activeHit != f.activeHit)
						return false;
				}

				return true;
			}

			public override int GetHashCode()
			{
				int hash = 13;
				hash = (hash * 7) + specialTarget.GetHashCode();
				hash = (hash * 7) + activeHit.GetHashCode();

				return hash;
			}

			public override string ToString()
			{
				return string.Format("{0} specialTarget: {1}", ReplayManager.prefix, specialTarget);
			}
		}
		#endregion
	}
}
