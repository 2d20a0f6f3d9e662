/*
 * Drives a desktop, mouse-controlled XR user whose two virtual hands and pointing wands follow the
 * mouse through a single camera. Each replay tick, ReplayUpdate moves the hands toward
 * mouse-driven targets, then aims and sizes each wand's ray and ball from GetRay and the device's
 * current hit. The feedback mode decides how rays are built: Mode2D casts from the camera through
 * the cursor, and Mode3D casts from the hand toward a point on the mouse ray. The mouse position
 * getter is shared by the hands, the rays and the drawn cursor, and it also shows or hides the
 * system cursor. Settings persist input activity and collaborative view as versioned JSON.
 */
using System;
using ZALRAZO.Unity;
using ZALRAZO.Utils.JSON;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public sealed class ClassicUser : UserBase, ISequence
	{
		public enum Feedback
		{
			Mode2D = 0,
			Mode3D = 1,
		}

		/// <summary>
		/// Groups one side's wand, controller cube, ray and end ball, and keeps their active state
		/// in step with two visibility flags.
		/// </summary>
		[Serializable]
		public class VisualRay : IVisualRay
		{
			Side _side;
			public GameObject wand;
			public GameObject cube;
			public GameObject ray;
			public GameObject ball;
			bool _rayVisible = true;
			bool _controllerVisible = true;

			#region Construcor

			public VisualRay(Side side)
			{
				_side = side;
			}

			#endregion



			#region Properties

			public Side side
			{
				get { return _side; }
			}

			/// <summary>
			/// Shows or hides the ray and its end ball together, skipping any object that is
			/// unassigned.
			/// </summary>
			public bool rayVisible
			{
				get { return _rayVisible; }
				set
				{
					_rayVisible = value;
					if (ray) ray.SetActive(_rayVisible);
					if (ball)
						ball.SetActive(_rayVisible);
				}
			}

			/// <summary>
			/// Affects only the cube; UpdateWand activates or deactivates the wand itself every
			/// tick.
			/// </summary>
			public bool controllerVisible
			{
				get { return _controllerVisible; }
				set
				{
					_controllerVisible = value;
					if (cube)
						cube.SetActive(_controllerVisible);
				}
			}

			#endregion
		}

		#region Statics members

		[NonSerialized]
		static ClassicUser _instance;
		public static ClassicUser instance
		{
			get { { return _instance; } }
		}

		#endregion

		#region General Fields

		public Camera camera;
		public Sprite cursor;

		[SerializeField]
		Feedback _feedback;

		Sequence currentSequence;

		Vector3 _mousePosition;

		public VisualRay right;
		public VisualRay left;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates both VisualRay fields with their side set, so Awake has non-null objects to hand
		/// to the base.
		/// </summary>
		public ClassicUser()
		{
			right = new VisualRay(Side.Right);
			left = new VisualRay(Side.Left);
		}

		#endregion

		#region Properties

		/// <summary>
		/// This is re-read on every access, so holding LeftShift swaps Mode2D and Mode3D at once
		/// for GetRay, UpdateWand and OnGUI without changing the stored _feedback.
		/// </summary>
		public Feedback feedback
		{
			get
			{
				// Check for quick feedback switch (shift)
				if (Input.GetKey(KeyCode.LeftShift))
				{
					switch (_feedback)
					{
						case Feedback.Mode2D: return Feedback.Mode3D;
						case Feedback.Mode3D: return Feedback.Mode2D;
					}
				}
				return _feedback;
			}
		}

		#endregion

		#region ISequence

		/// <summary>
		/// Kill and Complete forward to currentSequence and do nothing while it is null.
		/// </summary>
		public void Kill(bool complete = false)
		{
			if (currentSequence != null)
			{
				currentSequence.Kill(complete);
			}
		}

		public void Complete(bool withCallbacks = true)
		{
			if (currentSequence != null)
			{
				currentSequence.Complete(withCallbacks);
			}
		}

		#endregion

		#region MonoBehaviour Messages
		/// <summary>
		/// Each Awake overwrites the static instance, so with several ClassicUser objects the one
		/// that woke last is returned.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// --------------------------

			// Define static instance
			_instance = this;

			// Avoid compilation bug with serializable inhertance classes that resides in the actual assembly
			base.right = right;
			base.left = left;
		}

		/// <summary>
		/// Input defaults to right-hand only.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			// On Classic User the left hand pusher is deactivated. It's up to user's preferences
			input.left.active = false;
			input.right.active = true;
		}
		#endregion

		public override bool CheckLicense()
		{
			return true;
		}

		#region UserBase Implementation
		protected override void Update()
		{
			base.Update();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Moves the hand only while button A is double-pressed, easing it a fraction
		/// Time.deltaTime of the way toward a target taken from the mouse viewport position and the
		/// camera angle.
		/// </summary>
		void UpdateHand(Side side)
		{
			// Get device id
			var device = GetDevice(side);

			// Update only if the device is detected and active
			if (IsDeviceInputActive(device))
			{
				// Get corrent hand
				var currentHand = GetHand(side);

				// If DOUBLE A is pressed... then take 'A'
				if (device.input.buttonDouble.Contains(ButtonID.A))
				{
					// Get actual viewport coordinates of the mouse position
					var localMousePos = mainCamera.ScreenToViewportPoint(mousePosition);

					// Get local hand position
					var newLocalHandPos = currentHand.transform.localPosition;

					// Modify local x coordinate for left/right hands
					switch (side)
					{
						// Mathf.Lerp clamps t to 0..1, so the right hand stays at 0.02 for the
						// left half of the screen. For example, x=0.75 gives rx=0.5 and a hand x
						// of 0.26.
						case Side.Right:
							var rx = Mathf.Lerp(-1, 1, localMousePos.x);
							newLocalHandPos.x = Mathf.Lerp(0.02f, 0.5f, rx);
							break;

						// Mirror of the right case: x=0.25 gives lx=0.5 and a hand x of -0.26,
						// while any x of 0.5 or more pins it at -0.02.
						case Side.Left:
							var lx = Mathf.Lerp(0, 2, localMousePos.x);
							newLocalHandPos.x = Mathf.Lerp(-0.5f, -0.02f, lx);
							break;
					}
					// Weight from (-0.8f) to (0.15f), useful to work with planes
					newLocalHandPos.y = Mathf.Lerp(-0.8f, 0.15f, localMousePos.y);

					// Modify local z coordiante depending on camera angle
					var angle = Vector3.Angle(mainCamera.transform.forward, transform.forward);
					// The depth shrinks as the camera turns away from the user's forward: 0° gives
					// 0.5, 45° gives 0.275, and 90° or more gives 0.05.
					newLocalHandPos.z = Mathf.Lerp(0.5f, 0.05f, angle / 90);

					// Lerp
					currentHand.transform.localPosition = Vector3.Lerp(currentHand.transform.localPosition, newLocalHandPos, Time.deltaTime);
				}
			}
		}

		/// <summary>
		/// Runs after UpdateHand in ReplayUpdate, so the hand position that GetRay reads in Mode3D
		/// is already updated.
		/// </summary>
		void UpdateWand(VisualRay visual)
		{
			// Get device id
			var device = GetDevice(visual.side);

			// Should Update only if the device is detected and active
			var show = IsDeviceInputActive(device);
			visual.wand.gameObject.SetActive(show);
			if (show)
			{
				var currentHand = GetHand(visual.side);

				// Ray
				float offset;
				var ray = GetRay(out offset, visual.side, RaycastPass.Unrestricted);

				// Adjust direction
				var lerp = 1f;
				// Mode2D smooths the turn at 8×deltaTime per frame and aims at the actual hit
				// point, while Mode3D keeps lerp at 1 and snaps to the ray direction.
				switch (feedback)
				{
					case Feedback.Mode2D:
						lerp = Time.deltaTime * 8;
						if (device.activeHit.collider)
						{
							ray.direction = (device.activeHit.point - visual.ray.transform.position).normalized;
						}
						break;
				}

				visual.ray.transform.forward = Vector3.Lerp(visual.ray.transform.forward, ray.direction, lerp);
				visual.cube.transform.forward = Vector3.Lerp(visual.cube.transform.forward, ray.direction, lerp);
				currentHand.transform.forward = Vector3.Lerp(currentHand.transform.forward, ray.direction, lerp);

				// Adjust length
				if (device.activeHit.collider)
				{
					var length = Vector3.Distance(visual.ray.transform.position, device.activeHit.point);
					// The z scale is half the distance, and the ball is then translated by twice
					// that scale along forward, which puts it at the full ray length.
					visual.ray.transform.localScale = new Vector3(1, 1, length / 2);
					visual.ball.transform.position = visual.ray.transform.position;
					visual.ball.transform.Translate(visual.ray.transform.forward * visual.ray.transform.localScale.z * 2, Space.World);
				}
				else
				{
					var maxDistance = device.distance;
					// An infinite device distance is swapped for float.MaxValue before it reaches
					// the intersection test.
					if (maxDistance == Mathf.Infinity)
					{
						maxDistance = float.MaxValue;
					}

					Vector3[] hits;
					// If the intersection test around the camera position with radius maxDistance
					// returns points, the length is cut to the distance to the first of them.
					if (Math3d.LineCircleIntersection(mainCamera.transform.position, maxDistance, visual.ray.transform.position, visual.ray.transform.position + visual.ray.transform.forward * maxDistance, out hits))
					{
						maxDistance = Vector3.Distance(visual.ray.transform.position, hits[0]);
					}

					// Subtracting the GetRay offset makes up for the Mode3D origin having been
					// pulled back behind the hand.
					var newLength = (maxDistance - offset) / 2;
					visual.ray.transform.localScale = new Vector3(1, 1, newLength);
					visual.ball.transform.position = visual.ray.transform.position;
					visual.ball.transform.Translate(visual.ray.transform.forward * visual.ray.transform.localScale.z * 2, Space.World);
				}
			}
		}
		#endregion

		#region MonoBehaviour Messages

		protected override void OnDrawGizmos()
		{
			base.OnDrawGizmos();
		}

		void OnGUI()
		{
			// The cursor sprite is drawn only in Mode2D while the main camera renders.
			if (cursor && mainCamera.enabled && feedback == Feedback.Mode2D)
			{
				var x = mousePosition.x - cursor.pivot.x * cursor.pixelsPerUnit;
				// GUI coordinates start at the top-left, so the y value is flipped against
				// Screen.height and moved by the pivot, scaled by pixelsPerUnit.
				var y = Screen.height - mousePosition.y - (cursor.texture.height - cursor.pivot.y) * cursor.pixelsPerUnit;
				GUI.DrawTexture(new Rect(x, y, cursor.texture.width * cursor.pixelsPerUnit, cursor.texture.height * cursor.pixelsPerUnit), cursor.texture);
			}
		}

		#endregion

		#region Mouse

		/// <summary>
		/// Off-screen positions bring back the system cursor and return the last on-screen
		/// position, which starts as the zero vector. Inside the screen, the system cursor is
		/// hidden in favour of the sprite drawn in OnGUI.
		/// </summary>
		Vector3 mousePosition
		{
			get
			{
				// Keep the last position inside the screen and show the system cursor when outside
				var pos = Input.mousePosition;
				if (pos.x < 0 || pos.y < 0 || pos.x > Screen.width || pos.y > Screen.height)
				{
					Cursor.visible = true;
				}
				else
				{
					Cursor.visible = false;
					_mousePosition = pos;
				}
				return _mousePosition;
			}
		}

		#endregion

		#region IUser Implmentation
		public override void Rotate(Vector3 axis, float angle)
		{
			transform.RotateAround(transform.position, axis, angle);
		}

		public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.Unrestricted)
		{
			float offset;
			return GetRay(out offset, side, pass);
		}

		public Ray GetRay(out float offset, Side side = Side.Right, RaycastPass pass = RaycastPass.Unrestricted)
		{
			offset = 0;
			// Falls back to the user's own transform when the side's ray object is unassigned.
			var trn = transform;
			switch (side)
			{
				case Side.Left:
					if (left.ray)
					{
						trn = left.ray.transform;
					}
					break;

				case Side.Right:
					if (right.ray)
					{
						trn = right.ray.transform;
					}
					break;
			}

			var device = GetDevice(side);
			var ray = new Ray();
			switch (feedback)
			{
				// In Mode2D, any pass other than Unrestricted, Limited or Collidable returns the
				// default-constructed Ray.
				case Feedback.Mode2D:
					if (pass == RaycastPass.Unrestricted || pass == RaycastPass.Limited)
					{
						ray = mainCamera.ScreenPointToRay(mousePosition);
					}
					else if (pass == RaycastPass.Collidable)
					{
						ray.origin = trn.transform.position;
						ray.direction = trn.forward;
					}
					break;

				case Feedback.Mode3D:
					var debuggerRay = mainCamera.ScreenPointToRay(mousePosition);
					// With an unlimited distance the target point lies at infinity, so the hand
					// ray runs parallel to the mouse ray and needs no offset.
					if (float.IsInfinity(device.distance))
					{
						ray.origin = GetHand(side).transform.position;
						ray.direction = debuggerRay.direction;
						break;
					}
					// destination is the point device.distance along the mouse ray, and the hand
					// ray is aimed at it.
					var destination = debuggerRay.origin + debuggerRay.direction * device.distance;

					ray.origin = GetHand(side).transform.position;
					ray.direction = (destination - ray.origin).normalized;
					var destination2 = ray.origin + ray.direction * device.distance;

					// Shifting the origin back by (destination2 - destination) makes origin +
					// direction × distance land exactly on destination, and offset records the
					// length of that shift.
					ray.origin = ray.origin - (destination2 - destination);
					offset = Vector3.Distance(destination2, destination);
					break;
			}
			return ray;
		}

		public override void Fade(float duration, Color color)
		{
			var fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
			fade.fadeColor = color;

			fade.Execute(duration);
		}

		#endregion

		#region IMPLEMENT ISerializableInterface

		protected override string defaultFilename
		{
			get { return "user_classic_settings"; }
		}

		const int JSON_VERSION = 2;

		/// <summary>
		/// Throws before writing if either node was stamped by a newer version; the exception is
		/// caught and logged. A failure on appNode leaves settingsNode already re-stamped but no
		/// fields written.
		/// </summary>
		public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				// JSON_VERSION
				if (settingsNode["version"].AsInt > JSON_VERSION) throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
				settingsNode["version"].AsInt = JSON_VERSION;

				if (appNode["version"].AsInt > JSON_VERSION) throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
				appNode["version"].AsInt = JSON_VERSION;

				// Fields
				appNode["input"]["right"]["active"].AsBool = input.right.active;
				appNode["input"]["left"]["active"].AsBool = input.left.active;
				appNode["collaborativeView"].AsBool = collaborativeView;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}

		public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				// A missing version reads as 0, which no case matches, so nothing is loaded.
				// Version 1 settings need no work.
				var version = settingsNode["version"].GetInt(0);
				switch (version)
				{
					case 1:
						break;
				}

				var appVersion = appNode["version"].GetInt(0);
				switch (appVersion)
				{
					case 1:
					case 2:
						collaborativeView = appNode["collaborativeView"].AsBool;
						break;
				}

				// Input activity is stored only from version 2 on, so older files keep the Start
				// defaults.
				switch (appVersion)
				{
					case 2:
						input.right.active = appNode["input"]["right"]["active"].AsBool;
						input.left.active = appNode["input"]["left"]["active"].AsBool;
						break;
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
		#endregion

		#region IUser Implementation

		public override Vector3 footPosition
		{
			get
			{
				var newPos = transform.position;
				newPos.y -= height;
				return newPos;
			}
		}

		public override Quaternion orientation
		{
			get { return mainCamera.transform.rotation; }
		}

		public override Camera mainCamera
		{
			get { return camera; }
		}

		public override float viewMaxDistance
		{
			get
			{
				return mainCamera.farClipPlane;
			}
			set
			{
				mainCamera.farClipPlane = value;
			}
		}

		/// <summary>
		/// Collaborative view is read from the camera being disabled. Turning it on also disables
		/// navigation and locks both the user and its input.
		/// </summary>
		public override bool collaborativeView
		{
			get
			{
				return !mainCamera.enabled;
			}
			set
			{
				mainCamera.enabled = !value;
				activeNavigation.enabled = !value;
				locked = value;
				input.locked = value;
			}
		}
		#endregion

		#region IReplayable Implementation
		public override void ReplayUpdate()
		{
			base.ReplayUpdate();

			// Locked input, as set by collaborative view, freezes the hands and wands.
			if (!input.locked)
			{
				UpdateHand(Side.Right);
				UpdateHand(Side.Left);
				UpdateWand(right);
				UpdateWand(left);
			}
		}

		public override void SaveData(long tick, long subtick)
		{
		}

		public override void LoadData(long tick, long subtick, float ratio)
		{
		}

		public override IReplayData replayData
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
		#endregion
	}
}
