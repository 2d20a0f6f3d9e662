/*
 * Drives a user's movement from controller sticks. In classic mode the right stick's vertical axis
 * moves along a flattened forward direction and its horizontal axis turns the user about the
 * vertical axis. In teleport mode each hand's stick and trigger control an arc teleporter, a
 * one-unit backward step and 90° snap turns. Holding left shift doubles a positive translate
 * speed. WriteSettings and ReadSettings keep the forward direction and navigation type in the app
 * node and the two controller addresses in the settings node, each under a versioned
 * "wandNavigation" object, logging errors instead of throwing.
 */
using System;
using System.Linq;
using UnityEngine;

using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Navigation/Wand")]
	public class WandNavigation : NavigationBase 
	{
		#region Public Members

		public override float translateSpeed
		{
			get
			{
				// A speed of 2 becomes 4 while left shift is held; zero or negative speeds are
				// returned unchanged.
				float ts = _translateSpeed;
				if( Input.GetKey(KeyCode.LeftShift) && ts > 0)
					ts *= 2.0f;
				return ts;
			}
		}

		public override float rotateSpeed
		{
			get
			{
				return _rotateSpeed;
			}
		}

		public GameObject head;
		public GameObject hand;

		public Navigation.ForwardDirection forwardDirection;

		#endregion

		#region UI

		[HeaderAttribute("Classic Navigation Settings")]
		public float _translateSpeed = 2.0f;
		public float _rotateSpeed = 40.0f;

		#endregion

		#region UnityEngine.MonoBehaviour Implementation

		public override void Start()
		{
			base.Start();
		}

		#endregion
		#region XR.NavigationBase Impementation

		protected override void Update()
		{
			base.Update();

			// The classic-mode axes always come from the right controller, whatever
			// forwardDirection says.
			_horizontal = user.input.right.axisHorizontal;
			_vertical = user.input.right.axisVertical;

			float translateSpeedValue = translateSpeed;
			float rotateSpeedValue = rotateSpeed;

			bool strafing = false;
			
			if( !locked )
			{
				if( navigationType == Navigation.Type.Classic )
				{
					GameObject forwardObjectReference = null;
					switch( forwardDirection )
					{
					case Navigation.ForwardDirection.Controller:
						forwardObjectReference = hand;
						break;
					case Navigation.ForwardDirection.Head:
						forwardObjectReference = head;
						break;
					}

					// Falls back to this object when the chosen reference is unassigned or the
					// direction matches neither case.
					if(forwardObjectReference == null)
					{
						forwardObjectReference = gameObject;
					}

					Vector3 forward = forwardObjectReference.transform.forward;
					// Zeroing y keeps movement on the horizontal plane whatever the reference's
					// pitch.
					forward.y = 0;
					// Per-frame amount is stick × deltaTime × speed: a full stick of 1 at 2
					// units/s over 0.016 s gives 0.032.
					user.Translate(forward, vertical * Time.deltaTime * translateSpeedValue);

					if(strafing)
					{
						Vector3 right = forwardObjectReference.transform.right;
						right.y = 0;
						user.Translate(right, horizontal * Time.deltaTime * translateSpeedValue);
					}
					else
					{
						// Angle is deltaTime × stick × rotate speed: 0.02 × 1 × 40 gives 0.8 per
						// frame.
						user.Rotate(Vector3.up, Time.deltaTime * horizontal * rotateSpeedValue);
					}
				}

				if( navigationType == Navigation.Type.Teleport )
				{
					UpdateTeleportation(Side.Right, rightTeleporter, ref rightTeleporterLocked);
					UpdateTeleportation(Side.Left, leftTeleporter, ref leftTeleporterLocked);
				}

			}
		}

		private void UpdateTeleportation(Side side, Teleporter teleporter, ref bool teleporterLocked)
		{
			IControllerInput input = user.input.Get(side);
			IUserDevice userDevice = user.GetDevice(side);

			float h = input.axisHorizontal;
			float v = input.axisVertical;

			// teleporterLocked latches after each action and clears only when both axes return
			// within 0.1 of center, so one stick push yields one action.
			if( teleporterLocked && Mathf.Abs(v) < 0.1f && Mathf.Abs(h) < 0.1f )
				teleporterLocked = false;

			if( !teleporter.active )
			{
				// Pulling the stick back (v below -0.8 with |h| under 0.25) arcs the user one unit
				// backward, opposite the head's horizontal facing.
				if( v < -0.8f && Mathf.Abs(h) < 0.25f )
				{
					Vector3 horizontalDelta = new Vector3(user.head.transform.forward.x, 0, user.head.transform.forward.z);
					if( !locked && !teleporterLocked )
					{
						NotifyManager.SendMessage(this, "user_teleport_call", user.footPosition - horizontalDelta.normalized, side);
						user.TeleportTo(user.footPosition - horizontalDelta.normalized, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.ARC);
						teleporterLocked = true;
					}
				}

				// A strong sideways push (|h| above 0.6 with |v| under 0.25) teleports in place
				// with a ±90° yaw, right for positive h and left for negative.
				if( Mathf.Abs(h) > 0.6f && Mathf.Abs(v) < 0.25f && !locked && !teleporterLocked )
				{
					Vector3? rotateTo;
					if( h > 0.0f )
						rotateTo = new Vector3(0.0f, 90.0f, 0.0f);
					else
						rotateTo = new Vector3(0.0f, -90.0f, 0.0f);

					NotifyManager.SendMessage(this, "user_teleport_call", user.footPosition, side);
					user.TeleportTo(user.footPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.ARC, rotateTo);
					teleporterLocked = true;
				}
			}

			if( !teleporterLocked )
			{
				// The trigger adds 1 only while the teleporter is inactive and the device's active
				// targets allow it, so v = 0 with the trigger pressed gives 1 and activates.
				float tv = v;
				if( !teleporter.active && input.buttonPressed.Contains(ButtonID.TRIGGER) && DoesTeleporterCanBeActive(userDevice.activeTargets) )
					tv += 1.0f;

				// Activation needs more than 0.8 with |h| under 0.25; an active teleporter ends
				// once the value drops below 0.05, teleporting only on an allowed hit and
				// otherwise deactivating.
				if( tv > 0.8f && Mathf.Abs(h) < 0.25f )
					teleporter.active = true;
				else
					if( teleporter.active && tv < 0.05f )
				{
					if( teleporter.hit && teleporter.allowed )
					{
						NotifyManager.SendMessage(this, "user_teleport_call", teleporter.targetPosition, side);
						user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter), Teleport.Type.ARC, null, true);
					}
					else
					{
						teleporter.active = false;
					}
				}
			}
		}
		
		#endregion

		#region IJSONSerialisable Implementation

		/// <summary>
		/// Unity does not serialize these; they persist through the JSON settings and start as
		/// UNASSIGNED_ADDRESS.
		/// </summary>
		[NonSerialized]
		public string controllerRightAddress = UNASSIGNED_ADDRESS;
		
		[NonSerialized]
		public string controllerLeftAddress = UNASSIGNED_ADDRESS;
		
		static string jsonNodeName { get { return "wandNavigation"; } }

		public const string UNASSIGNED_ADDRESS = "00:00:00:00:00:00";


		/// <summary>
		/// A stored version newer than these makes WriteSettings throw before writing, and the
		/// catch logs it, so the remaining fields are left unwritten.
		/// </summary>
		const int JSON_APP_VERSION = 1;
		const int JSON_SETTING_VERSION = 1;

		public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				JSONNode appInputNode = appNode[jsonNodeName].AsObject;

				int appVersion = appInputNode["version"].AsInt;
				if( appVersion > JSON_APP_VERSION )
				{
					throw( new JSON.VersionException(JSON_APP_VERSION, appVersion) );
				}
				// Stamps the version this code writes, replacing any older stored value.
				appInputNode["version"].AsInt = JSON_APP_VERSION;

				appInputNode["forwardDirection"] = forwardDirection.ToString();
				appInputNode["navigationType"] = navigationType.ToString();

				// Save controll addresses
				JSONNode settingsInputNode = settingsNode[jsonNodeName].AsObject;
				
				int settingsVersion = settingsInputNode["version"].AsInt;
				if( settingsVersion > JSON_SETTING_VERSION )
				{
					throw( new JSON.VersionException(JSON_SETTING_VERSION, settingsVersion) );
				}
				settingsInputNode["version"].AsInt = JSON_SETTING_VERSION;

				settingsInputNode["controller"]["right"]["address"] = controllerRightAddress;
				settingsInputNode["controller"]["left"]["address"] = controllerLeftAddress;
			}
			catch( Exception e )
			{
				Debug.LogException(e);
			}
		}
		
		
		public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				JSONNode appInputNode = appNode[jsonNodeName].AsObject;
				
				// A missing version reads as 0, so absent or newer sections are skipped; the app
				// and settings sections are checked independently.
				int version = appInputNode["version"].GetInt(0);
				if( 0 < version && version <= JSON_APP_VERSION )
				{
					// Enum.Parse throws on an unknown name; the catch logs it, and the controller
					// addresses after it are then not read.
					forwardDirection = (Navigation.ForwardDirection)Enum.Parse(typeof(Navigation.ForwardDirection), appInputNode["forwardDirection"]);
					navigationType = (Navigation.Type)Enum.Parse(typeof(Navigation.Type), appInputNode["navigationType"]);
				}

				// Load controller addresses
				JSONNode settingsInputNode = settingsNode[jsonNodeName].AsObject;
				
				int settingsVersion = settingsInputNode["version"].GetInt(0);
				if( 0 < settingsVersion && settingsVersion <= JSON_SETTING_VERSION )
				{
					controllerRightAddress = settingsInputNode["controller"]["right"]["address"];
					controllerLeftAddress = settingsInputNode["controller"]["left"]["address"];
				}
			}
			catch( Exception e )
			{
				Debug.LogException(e);
			}
		}

		#endregion

        #region Fields

		private IUserTeleportation teleporterTarget;

        #endregion
	}
}
