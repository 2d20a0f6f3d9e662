using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DG.Tweening;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Base of every user rig (ClassicUser, HeadsetUser, CaveUser, CollaborativeUser): the real
	/// IUser. It sits on the rig root, next to the rig's UserInput and navigation, with the head,
	/// body and hands as children (by default the children named Head, Body, RightHand and
	/// LeftHand; the hands' devices are the first IUserDevice under each hand). It announces itself with "user_change" (NotifyManager then
	/// makes it the active or the collaborative user and calls Load), gives its hands their
	/// devices, moves, teleports, grabs and releases, and loads and saves its settings in
	/// userPath/defaultFilename.json.
	/// </summary>
	public abstract class UserBase : MonoBehaviour, IUser, IReplayable, IGameObject
	{
		#region Inspector fields

		[Header("Body")]
		[SerializeField]
		protected GameObject _head;
		[SerializeField]
		protected GameObject _body;
		[SerializeField]
		protected GameObject _rightHand;
		[SerializeField]
		protected GameObject _leftHand;

		public User.Anchors anchors = new User.Anchors();
		public User.PlayerSettings playerSettings = new User.PlayerSettings();
		public User.TrackingSettings trackingSettings = new User.TrackingSettings();

		[Header("Devices (found under the hands when empty)")]
		[SerializeField]
		protected MonoBehaviour _defaultRightDevice;
		[SerializeField]
		protected MonoBehaviour _defaultLeftDevice;

		[Header("State")]
		[SerializeField]
		private bool _locked = false;
		[SerializeField]
		private bool _flying = false;
		[SerializeField]
		private bool _ghost = false;
		[SerializeField]
		private Teleport.Target _teleportTargetType = Teleport.Target.Floor;

		/// <summary>
		/// Duration of a teleport when TeleportTo is given a negative one.
		/// </summary>
		public float defaultTeleportDuration = 0.5f;

		[SerializeField]
		private string _userPath = null;

		[SerializeField]
		private string _replayId = null;

		#endregion

		#region Fields

		/// <summary>
		/// Ray and controller visuals of each hand; the subclasses put theirs here in Awake.
		/// </summary>
		[NonSerialized]
		protected IVisualRay right;
		[NonSerialized]
		protected IVisualRay left;

		protected IUserInput _input;
		private IUserNavigation _activeNavigation;

		private IUserDevice _rightDevice;
		private IUserDevice _leftDevice;

		private IUserFloor _activeFloor;
		private Vector3 _groundHitPoint;
		private bool _isGrounded;

		private Vector3 _lastPosition;
		private Vector3 _direction;
		private float _velocity;

		private bool _teleporting;

		private ZALRAZO.License.LicenseState _applicationLicenseState;

		/// <summary>
		/// What a hand holds since Grab.
		/// </summary>
		private class GrabRecord
		{
			public GameObject gameObject;
			public IUserDevice device;
			public IUserDevice previousDevice;
			public Transform parent;
			public bool layerApplied;
			public int[] layers;
			public bool targetLocked;
		}

		private readonly Dictionary<Side, GrabRecord> _grabbed = new Dictionary<Side, GrabRecord>();

		/// <summary>
		/// Room left between the user and a wall that stops a move.
		/// </summary>
		private const float WALL_SKIN = 0.01f;

		#endregion

		#region Events

		public event OnSettingsDelegate OnSaveSettings;
		public event OnSettingsDelegate OnLoadSettings;

		#endregion

		#region MonoBehaviour messages

		protected virtual void Awake()
		{
			// Body parts left empty are the rig's children of the usual names.
			if (_head == null)
			{
				_head = FindChild("Head");
			}
			if (_body == null)
			{
				_body = FindChild("Body");
			}
			if (_rightHand == null)
			{
				_rightHand = FindChild("RightHand");
			}
			if (_leftHand == null)
			{
				_leftHand = FindChild("LeftHand");
			}

			_input = GetComponent<IUserInput>();
			_lastPosition = transform.position;
		}

		private GameObject FindChild(string name)
		{
			foreach (Transform child in GetComponentsInChildren<Transform>(true))
			{
				if (child != transform && child.name == name)
				{
					return child.gameObject;
				}
			}
			return null;
		}

		protected virtual void OnEnable()
		{
			// NotifyManager is made here if the rig wakes before the player.
			NotifyManager notifyManager = NotifyManager.GetOrCreateInstance(true);
			if (notifyManager != null)
			{
				notifyManager.OnMessage += OnMessage;
			}
			NotifyManager.SendMessage(this, Message.USER_CHANGE, true);
		}

		protected virtual void OnDisable()
		{
			// A teleport stopped with the rig is over.
			_teleporting = false;
			NotifyManager.SendMessage(this, Message.USER_CHANGE, false);
			if (NotifyManager.isInstantiated)
			{
				NotifyManager.instance.OnMessage -= OnMessage;
			}
		}

		protected virtual void Start()
		{
			if (input != null)
			{
				input.mapping = inputMapping;
			}

			if (rightDevice == null)
			{
				SetDevice(Side.Right, FindDefaultDevice(_defaultRightDevice, rightHand));
			}
			if (leftDevice == null)
			{
				SetDevice(Side.Left, FindDefaultDevice(_defaultLeftDevice, leftHand));
			}

			_lastPosition = transform.position;
			UpdateGround();

			ReplayManager.GetOrCreateInstance().Register(this);
		}

		protected virtual void Update()
		{
			UpdateLicenseState();

			if (!flying && !_teleporting)
			{
				UpdateGround();
			}

			float deltaTime = Time.deltaTime;
			Vector3 delta = transform.position - _lastPosition;
			_direction = delta.sqrMagnitude > 0 ? delta.normalized : Vector3.zero;
			_velocity = deltaTime > 0 ? delta.magnitude / deltaTime : 0;
			_lastPosition = transform.position;
		}

		protected virtual void OnDestroy()
		{
			if (ReplayManager.isInstantiated)
			{
				ReplayManager.instance.Unregister(this);
			}
		}

		protected virtual void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(footPosition, radius);
		}

		/// <summary>
		/// Messages of NotifyManager, received while the user is enabled.
		/// </summary>
		protected virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
		}

		#endregion

		#region Licence

		/// <summary>
		/// Licence state of the application as the user shows it: restricted while the
		/// application licence is refused (invalid or missing data), none otherwise.
		/// </summary>
		protected virtual ZALRAZO.License.LicenseState applicationLicenseState
		{
			get { return _applicationLicenseState; }
			set { _applicationLicenseState = value; }
		}

		private void UpdateLicenseState()
		{
			ZALRAZO.Unity.License.ApplicationLicense license = ZALRAZO.Unity.License.License<ZALRAZO.Unity.License.ApplicationLicense>.instance;
			if (license != null)
			{
				ZALRAZO.License.LicenseState state = license.licenseState;
				bool refused = state == ZALRAZO.License.LicenseState.Invalid || state == ZALRAZO.License.LicenseState.MissingData;
				applicationLicenseState = refused ? ZALRAZO.License.LicenseState.restricted : ZALRAZO.License.LicenseState.none;
			}
		}

		/// <summary>
		/// Rig check asked by XRPlayer when the rig is chosen.
		/// </summary>
		public virtual bool CheckLicense()
		{
			return true;
		}

		#endregion

		#region Body

		public GameObject head
		{
			get { return _head; }
		}

		public GameObject body
		{
			get { return _body != null ? _body : gameObject; }
		}

		public GameObject rightHand
		{
			get { return _rightHand; }
		}

		public GameObject leftHand
		{
			get { return _leftHand; }
		}

		public GameObject GetHand(Side side)
		{
			switch (side)
			{
				case Side.Right:
					return rightHand;
				case Side.Left:
					return leftHand;
				default:
					return rightHand != null ? rightHand : leftHand;
			}
		}

		public float height
		{
			get { return playerSettings.height; }
		}

		public float radius
		{
			get { return playerSettings.radius; }
		}

		public float stepHeight
		{
			get { return playerSettings.maxStepHeight; }
		}

		public abstract Vector3 footPosition { get; }

		public abstract Quaternion orientation { get; }

		public abstract Camera mainCamera { get; }

		public abstract float viewMaxDistance { get; set; }

		public abstract bool collaborativeView { get; set; }

		/// <summary>
		/// Layout of the collaborative screen; none by default.
		/// </summary>
		public virtual bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition)
		{
			row = 0;
			column = 0;
			rowPosition = 0;
			columnPosition = 0;
			return false;
		}

		#endregion

		#region State

		public bool locked
		{
			get { return _locked; }
			set { _locked = value; }
		}

		/// <summary>
		/// A flying user does not follow the ground; the Flying navigation also flies.
		/// </summary>
		public bool flying
		{
			get { return _flying || (activeNavigation != null && activeNavigation.navigationType == Navigation.Type.Flying); }
			set { _flying = value; }
		}

		/// <summary>
		/// A ghost goes through walls.
		/// </summary>
		public bool ghost
		{
			get { return _ghost; }
			set { _ghost = value; }
		}

		public Teleport.Target teleportTargetType
		{
			get { return _teleportTargetType; }
			set { _teleportTargetType = value; }
		}

		public IUserFloor activeFloor
		{
			get { return _activeFloor; }
		}

		public Vector3 groundHitPoint
		{
			get { return _groundHitPoint; }
		}

		public bool isGrounded
		{
			get { return _isGrounded; }
		}

		/// <summary>
		/// Direction of the last frame's move (zero when still).
		/// </summary>
		public Vector3 direction
		{
			get { return _direction; }
		}

		/// <summary>
		/// Speed of the last frame's move, in m/s.
		/// </summary>
		public float velocity
		{
			get { return _velocity; }
		}

		public IUserInventory inventory
		{
			get { return GetComponent<IUserInventory>(); }
		}

		#endregion

		#region Input and navigation

		public IUserInput input
		{
			get
			{
				if (_input == null || _input.Equals(null))
				{
					_input = GetComponent<IUserInput>();
				}
				return _input;
			}
		}

		public IUserNavigation activeNavigation
		{
			get
			{
				if (_activeNavigation == null || _activeNavigation.Equals(null))
				{
					_activeNavigation = GetComponent<IUserNavigation>();
				}
				return _activeNavigation;
			}
			protected set
			{
				_activeNavigation = value;
			}
		}

		/// <summary>
		/// Input layout of the rig, given to its UserInput at Start.
		/// </summary>
		protected virtual Mapping inputMapping
		{
			get
			{
				if (this is ViveUser)
				{
					return Mapping.VIVE;
				}
				if (this is RiftUser)
				{
					return Mapping.RIFT_TOUCH;
				}
				return Mapping.KEYBOARD;
			}
		}

		#endregion

		#region Devices

		public IUserDevice rightDevice
		{
			get { return IsDestroyed(_rightDevice) ? null : _rightDevice; }
			set { SetDevice(Side.Right, value); }
		}

		public IUserDevice leftDevice
		{
			get { return IsDestroyed(_leftDevice) ? null : _leftDevice; }
			set { SetDevice(Side.Left, value); }
		}

		public IUserDevice GetDevice(Side side)
		{
			switch (side)
			{
				case Side.Right:
					return rightDevice;
				case Side.Left:
					return leftDevice;
				default:
					return rightDevice ?? leftDevice;
			}
		}

		/// <summary>
		/// Puts device in the hand of side: the device gets this user and the side and becomes
		/// active; the device it replaces becomes inactive and userless. Returns the replaced
		/// device.
		/// </summary>
		public IUserDevice SetDevice(Side side, IUserDevice device)
		{
			if (side != Side.Right && side != Side.Left)
			{
				return null;
			}
			if (IsDestroyed(device))
			{
				device = null;
			}

			IUserDevice previous = GetDevice(side);
			if (previous != device && previous != null && previous != GetDevice(Other(side)))
			{
				previous.active = false;
				previous.activeUser = null;
			}

			if (side == Side.Right)
			{
				_rightDevice = device;
			}
			else
			{
				_leftDevice = device;
			}

			if (device != null)
			{
				device.side = side;
				if (device.activeUser != (IUser)this)
				{
					device.activeUser = this;
				}
				device.active = true;
			}

			return previous;
		}

		public Side? GetSide(IUserDevice device)
		{
			if (device == null)
			{
				return null;
			}
			if (device == rightDevice)
			{
				return Side.Right;
			}
			if (device == leftDevice)
			{
				return Side.Left;
			}
			return null;
		}

		/// <summary>
		/// True when device is in a hand and reads an active input (a device reads none in the tick
		/// its user was set).
		/// </summary>
		public bool IsDeviceInputActive(IUserDevice device)
		{
			if (IsDestroyed(device) || GetSide(device) == null)
			{
				return false;
			}
			IControllerInput controllerInput = device.input;
			return controllerInput != null && controllerInput.active;
		}

		private static IUserDevice FindDefaultDevice(MonoBehaviour configured, GameObject hand)
		{
			IUserDevice device = configured as IUserDevice;
			if (device == null && hand != null)
			{
				device = hand.GetComponentInChildren<IUserDevice>();
			}
			return device;
		}

		private static Side Other(Side side)
		{
			return side == Side.Right ? Side.Left : Side.Right;
		}

		private static bool IsDestroyed(object obj)
		{
			return obj == null || obj.Equals(null);
		}

		#endregion

		#region Visuals

		private IVisualRay GetVisualRay(Side side)
		{
			switch (side)
			{
				case Side.Right:
					return right;
				case Side.Left:
					return left;
				default:
					return null;
			}
		}

		public bool GetControllerVisible(Side side)
		{
			IVisualRay visual = GetVisualRay(side);
			return visual != null && visual.controllerVisible;
		}

		public virtual void SetControllerVisible(Side side, bool visible)
		{
			IVisualRay visual = GetVisualRay(side);
			if (visual != null)
			{
				visual.controllerVisible = visible;
			}
		}

		public bool GetRayVisible(Side side)
		{
			IVisualRay visual = GetVisualRay(side);
			return visual != null && visual.rayVisible;
		}

		public virtual void SetRayVisible(Side side, bool visible)
		{
			IVisualRay visual = GetVisualRay(side);
			if (visual != null)
			{
				visual.rayVisible = visible;
			}
		}

		public abstract Ray GetRay(Side side = Side.Any, RaycastPass pass = RaycastPass.IgnoreNone);

		#endregion

		#region Fade

		public abstract void Fade(float duration, Color color);

		/// <summary>
		/// Fades the view to black.
		/// </summary>
		public void FadeOut(float duration)
		{
			Fade(duration, Color.black);
		}

		/// <summary>
		/// Fades the view back from black.
		/// </summary>
		public void FadeIn(float duration)
		{
			Fade(duration, Color.clear);
		}

		#endregion

		#region Moves

		public abstract void Rotate(Vector3 axis, float angle);

		/// <summary>
		/// Moves the user magnitude metres along direction. A wall (IUserWall) in the way is told
		/// of the collision and stops the move when it says so, unless the user is a ghost; then
		/// the user follows the ground unless flying.
		/// </summary>
		public virtual void Translate(Vector3 direction, float magnitude)
		{
			if (magnitude == 0 || direction.sqrMagnitude == 0)
			{
				return;
			}

			Vector3 dir = direction.normalized;
			if (magnitude < 0)
			{
				dir = -dir;
				magnitude = -magnitude;
			}

			float distance = magnitude;
			if (!ghost)
			{
				Vector3 origin = footPosition + Vector3.up * Mathf.Max(stepHeight + radius, height * 0.5f);
				RaycastHit[] hits = Physics.SphereCastAll(origin, radius, dir, magnitude);
				Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
				foreach (RaycastHit hit in hits)
				{
					if (hit.collider == null || IsOwn(hit.collider.transform))
					{
						continue;
					}
					IUserWall wall = hit.collider.GetComponentInParent<IUserWall>();
					if (wall != null && wall.OnCollision(this, hit))
					{
						distance = Mathf.Max(0, hit.distance - WALL_SKIN);
						break;
					}
				}
			}

			transform.position += dir * distance;

			if (!flying)
			{
				UpdateGround();
			}
		}

		/// <summary>
		/// Looks for a walkable floor (IUserFloor) under the feet, within the step height; when
		/// one is found the feet are put on it.
		/// </summary>
		protected void UpdateGround()
		{
			Vector3 foot = footPosition;
			float step = Mathf.Max(stepHeight, 0.01f);
			RaycastHit[] hits = Physics.RaycastAll(foot + Vector3.up * step, Vector3.down, step * 2);
			Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

			_isGrounded = false;
			foreach (RaycastHit hit in hits)
			{
				if (hit.collider == null || IsOwn(hit.collider.transform))
				{
					continue;
				}
				IUserFloor floor = hit.collider.GetComponentInParent<IUserFloor>();
				if (floor != null && floor.isWalkable)
				{
					_activeFloor = floor;
					_groundHitPoint = hit.point;
					_isGrounded = true;
					if (!flying && hit.point.y != foot.y)
					{
						transform.position += Vector3.up * (hit.point.y - foot.y);
					}
				}
				break;
			}
		}

		private bool IsOwn(Transform other)
		{
			return other == transform || other.IsChildOf(transform);
		}

		/// <summary>
		/// Moves the feet to position: Begin, fade out, move (and turn by rotation, in degrees),
		/// Stop, fade in, End. OnTeleport gets each step, and the message "user_teleport" is sent
		/// with it ("user_teleport_init" at Begin, "user_teleport_pre" before the move,
		/// "user_teleport_peri" after it, "user_teleport_post" at End). A Program teleport with no
		/// duration given moves at once. Returns false while another teleport runs.
		/// </summary>
		public virtual bool TeleportTo(Vector3 position, float duration = -1.0f, Teleport.OnTeleportDelegate OnTeleport = null, Teleport.Type type = Teleport.Type.Program, Vector3? rotation = null, bool allowed = false)
		{
			if (_teleporting)
			{
				return false;
			}

			if (duration < 0)
			{
				duration = type == Teleport.Type.Program ? 0 : defaultTeleportDuration;
			}

			_teleporting = true;
			if (duration > 0 && isActiveAndEnabled)
			{
				StartCoroutine(Teleporting(position, duration, OnTeleport, rotation));
			}
			else
			{
				IEnumerator steps = Teleporting(position, 0, OnTeleport, rotation);
				while (steps.MoveNext())
				{
				}
			}
			return true;
		}

		private IEnumerator Teleporting(Vector3 position, float duration, Teleport.OnTeleportDelegate OnTeleport, Vector3? rotation)
		{
			float half = duration / 2;

			TeleportStep(Teleport.State.Begin, OnTeleport, Message.USER_TELEPORT_INIT, position);

			TeleportStep(Teleport.State.BeforeFadeOut, OnTeleport, null, position);
			if (half > 0)
			{
				FadeOut(half);
				yield return new WaitForSeconds(half);
			}
			TeleportStep(Teleport.State.AfterFadeOut, OnTeleport, Message.USER_TELEPORT_PRE, position);

			transform.position += position - footPosition;
			if (rotation.HasValue)
			{
				Vector3 euler = rotation.Value;
				if (euler.y != 0)
				{
					Rotate(Vector3.up, euler.y);
				}
				if (euler.x != 0)
				{
					Rotate(Vector3.right, euler.x);
				}
				if (euler.z != 0)
				{
					Rotate(Vector3.forward, euler.z);
				}
			}
			_lastPosition = transform.position;
			UpdateGround();

			TeleportStep(Teleport.State.Stop, OnTeleport, Message.USER_TELEPORT_PERI, position);

			TeleportStep(Teleport.State.BeforeFadeIn, OnTeleport, null, position);
			if (half > 0)
			{
				FadeIn(half);
				yield return new WaitForSeconds(half);
			}
			TeleportStep(Teleport.State.AfterFadeIn, OnTeleport, null, position);

			_teleporting = false;
			TeleportStep(Teleport.State.End, OnTeleport, Message.USER_TELEPORT_POST, position);
		}

		private void TeleportStep(Teleport.State state, Teleport.OnTeleportDelegate OnTeleport, string message, Vector3 position)
		{
			try
			{
				if (OnTeleport != null)
				{
					OnTeleport(state);
				}
				if (message != null)
				{
					NotifyManager.SendMessage(this, message, position);
				}
				NotifyManager.SendMessage(this, Message.USER_TELEPORT, state, position);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#endregion

		#region Grab and release

		/// <summary>
		/// Puts gameObject in the hand of side (what that hand held is released first). When it
		/// carries a device, that device takes the hand; else the hand's device, when it points at
		/// the object, keeps it as its target until it is released. The object is parented to the
		/// hand and brought to it (tweened when animated); applyLayer puts it on the hand's layer.
		/// Sends "grab" (device, side, object). Returns the device holding it, null when refused.
		/// </summary>
		public virtual IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true)
		{
			if (gameObject == null || (side != Side.Right && side != Side.Left))
			{
				return null;
			}
			GameObject hand = GetHand(side);
			if (hand == null)
			{
				return null;
			}

			// An object held by either hand is released first, so it changes hands.
			foreach (Side s in new Side[] { Side.Right, Side.Left })
			{
				GrabRecord held;
				if (_grabbed.TryGetValue(s, out held) && (s == side || held.gameObject == gameObject))
				{
					Release(s, null, false);
				}
			}

			GrabRecord record = new GrabRecord();
			record.gameObject = gameObject;
			record.parent = gameObject.transform.parent;
			record.previousDevice = GetDevice(side);

			IUserDevice device = gameObject.GetComponent<IUserDevice>();
			if (device != null)
			{
				SetDevice(side, device);
				record.device = device;
			}
			else
			{
				record.device = record.previousDevice;
			}

			// The device that took the object by pointing at it keeps it as its target while the
			// hand holds it (a held object's collider may be off, and the rays skip what the user
			// holds), so the object's own way of being let go still gets that device's input.
			if (record.device != null && !record.device.targetLocked && record.device.activeTargets.Exists(t => !IsDestroyed(t) && t.gameObject == gameObject))
			{
				record.device.targetLocked = true;
				record.targetLocked = true;
			}

			Transform anchor = GetAnchor(side);
			gameObject.transform.SetParent(anchor, true);
			if (animated)
			{
				gameObject.transform.DOKill();
				gameObject.transform.DOLocalMove(Vector3.zero, 0.2f);
				gameObject.transform.DOLocalRotate(Vector3.zero, 0.2f);
			}
			else
			{
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localRotation = Quaternion.identity;
			}

			if (applyLayer)
			{
				Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
				record.layers = new int[transforms.Length];
				for (int i = 0; i < transforms.Length; i++)
				{
					record.layers[i] = transforms[i].gameObject.layer;
					transforms[i].gameObject.layer = hand.layer;
				}
				record.layerApplied = true;
			}

			// The grabbed object's items belong to this user while it is held.
			foreach (IUserItem item in gameObject.GetComponents<IUserItem>())
			{
				if (item != device)
				{
					item.activeUser = this;
				}
			}

			_grabbed[side] = record;
			NotifyManager.SendMessage(this, Message.GRAB, record.device, side, gameObject);
			return record.device;
		}

		public virtual bool Grab(Side side, IUserDevice device, bool applyLayer = true, bool animated = true)
		{
			if (IsDestroyed(device))
			{
				return false;
			}
			return Grab(side, device.gameObject, applyLayer, animated) != null;
		}

		/// <summary>
		/// Releases gameObject from the hand holding it; returns the device that held it, null when
		/// no hand holds it.
		/// </summary>
		public virtual IUserDevice Release(GameObject gameObject, bool animated = true)
		{
			foreach (KeyValuePair<Side, GrabRecord> pair in new List<KeyValuePair<Side, GrabRecord>>(_grabbed))
			{
				if (pair.Value.gameObject == gameObject)
				{
					IUserDevice device = pair.Value.device;
					Release(pair.Key, null, animated);
					return device;
				}
			}
			return null;
		}

		/// <summary>
		/// Releases what the hand of side holds (only when held by device, if given): the object
		/// goes back under its former parent, keeping its place, and the hand gets its former
		/// device back. Sends "release" (device, side, object).
		/// </summary>
		public virtual bool Release(Side side, IUserDevice device = null, bool animated = true)
		{
			GrabRecord record;
			if (!_grabbed.TryGetValue(side, out record))
			{
				return false;
			}
			if (device != null && record.device != device)
			{
				return false;
			}
			_grabbed.Remove(side);
			if (record.targetLocked && !IsDestroyed(record.device))
			{
				record.device.targetLocked = false;
			}

			GameObject go = record.gameObject;
			if (go != null)
			{
				foreach (IUserItem item in go.GetComponents<IUserItem>())
				{
					if (item != record.device && item.activeUser == (IUser)this)
					{
						item.activeUser = null;
					}
				}
				go.transform.DOKill();
				go.transform.SetParent(record.parent, true);
				if (record.layerApplied)
				{
					Transform[] transforms = go.GetComponentsInChildren<Transform>(true);
					for (int i = 0; i < transforms.Length && i < record.layers.Length; i++)
					{
						transforms[i].gameObject.layer = record.layers[i];
					}
				}
			}

			if (record.device != record.previousDevice && GetDevice(side) == record.device)
			{
				SetDevice(side, record.previousDevice);
			}

			NotifyManager.SendMessage(this, Message.RELEASE, record.device, side, go);
			return true;
		}

		private Transform GetAnchor(Side side)
		{
			GameObject anchor = side == Side.Right ? anchors.rightHand : anchors.leftHand;
			if (anchor == null)
			{
				anchor = GetHand(side);
			}
			return anchor.transform;
		}

		#endregion

		#region Settings

		/// <summary>
		/// Name (without extension) of the settings file in userPath.
		/// </summary>
		protected abstract string defaultFilename { get; }

		/// <summary>
		/// Folder of the user (settings, sessions). By default the folder "Default" in the users
		/// folder of XREnvironment.
		/// </summary>
		public string userPath
		{
			get
			{
				if (string.IsNullOrEmpty(_userPath))
				{
					_userPath = Path.Combine(XREnvironment.userRootPath, "Default");
				}
				return _userPath;
			}
			set { _userPath = value; }
		}

		/// <summary>
		/// Name of the user: the name of the user folder.
		/// </summary>
		public string userName
		{
			get { return Path.GetFileName(userPath.TrimEnd('/', '\\')); }
		}

		/// <summary>
		/// Folder of the running session in the user folder.
		/// </summary>
		public string GetSessionPath(bool create)
		{
			string path = Path.Combine(userPath, XREnvironment.sessionPath);
			if (create && !Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}

		public string GetSessionLogPath(bool create)
		{
			string path = Path.Combine(userPath, XREnvironment.sessionLogPath);
			if (create && !Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			return path;
		}

		private string settingsFile
		{
			get { return Path.Combine(userPath, defaultFilename + ".json"); }
		}

		private static string applicationName
		{
			get { return XREnvironment.productName; }
		}

		/// <summary>
		/// Reads the settings file: its "settings" node and the node of this application
		/// ("applications"/product name) go to ReadSettings, to the navigation, then to the
		/// OnLoadSettings listeners. A missing file gives empty nodes.
		/// </summary>
		public void Load()
		{
			JSONNode root = ReadSettingsFile();

			JSONNode settingsNode = root["settings"];
			JSONNode appNode = root["applications"][applicationName];

			ReadSettings(settingsNode, appNode);
			if (activeNavigation != null)
			{
				activeNavigation.ReadSettings(settingsNode, appNode);
			}
			if (OnLoadSettings != null)
			{
				OnLoadSettings(this, settingsNode, appNode);
			}
		}

		/// <summary>
		/// The settings file's root node; an empty one when the file is missing or unreadable.
		/// </summary>
		private JSONNode ReadSettingsFile()
		{
			JSONNode root = null;
			try
			{
				if (File.Exists(settingsFile))
				{
					root = JSONNode.Parse(File.ReadAllText(settingsFile));
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return root ?? new JSONClass();
		}

		/// <summary>
		/// Writes the settings file, keeping the nodes of the other applications.
		/// </summary>
		public void Save()
		{
			JSONNode root = ReadSettingsFile();

			JSONNode settingsNode = root["settings"].AsObject;
			JSONNode appNode = root["applications"].AsObject[applicationName].AsObject;

			WriteSettings(settingsNode, appNode);
			if (activeNavigation != null)
			{
				activeNavigation.WriteSettings(settingsNode, appNode);
			}
			if (OnSaveSettings != null)
			{
				OnSaveSettings(this, settingsNode, appNode);
			}

			try
			{
				Directory.CreateDirectory(userPath);
				File.WriteAllText(settingsFile, root.ToString(JSONFormat.PrettyPrint));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public abstract void WriteSettings(JSONNode settingsNode, JSONNode currentAppNode);

		public abstract void ReadSettings(JSONNode settingsNode, JSONNode currentAppNode);

		#endregion

		#region IReplayable

		public virtual void ReplayAwake()
		{
		}

		public virtual void ReplayPreUpdate()
		{
		}

		public virtual void ReplayUpdateRecording()
		{
		}

		public virtual void ReplayUpdateReplaying()
		{
		}

		public virtual void ReplayUpdate()
		{
		}

		public virtual void ReplayPostUpdate()
		{
		}

		public abstract void SaveData(long tick, long subtick);

		public abstract void LoadData(long tick, long subtick, float ratio);

		public abstract IReplayData replayData { get; set; }

		public string replayId
		{
			get { return _replayId; }
			set { _replayId = value; }
		}

		#endregion

		#region IGameObject

		Transform IGameObject.transform
		{
			get { return transform; }
		}

		GameObject IGameObject.gameObject
		{
			get { return gameObject; }
		}

		bool IGameObject.enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		#endregion
	}
}
