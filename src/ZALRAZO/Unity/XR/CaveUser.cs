using System;
using UnityEngine;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// User of the CAVE: the rig root stands on the floor at the centre of the tracking system,
	/// the head (glasses) and the hands (PSMove wands) are tracked children, and the walls are
	/// rendered by the MultiFacer. It walks with WandNavigation.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Cave User")]
	public sealed class CaveUser : UserBase
	{
		/// <summary>
		/// The multi-wall stereo rendering of the CAVE.
		/// </summary>
		public MultiFacer multiFacer;

		/// <summary>
		/// Ray and controller visuals of the wands.
		/// </summary>
		[Serializable]
		public class VisualRay : IVisualRay
		{
			Side _side;
			bool _rayVisible = true;
			bool _controllerVisible = true;

			public GameObject controller;
			public GameObject ray;

			public VisualRay(Side side)
			{
				_side = side;
			}

			public Side side
			{
				get { return _side; }
			}

			public bool rayVisible
			{
				get { return _rayVisible; }
				set
				{
					_rayVisible = value;
					if (ray)
					{
						ray.SetActive(value);
					}
				}
			}

			public bool controllerVisible
			{
				get { return _controllerVisible; }
				set
				{
					_controllerVisible = value;
					if (controller)
					{
						controller.SetActive(value);
					}
				}
			}
		}

		public VisualRay rightRay = new VisualRay(Side.Right);
		public VisualRay leftRay = new VisualRay(Side.Left);

		#region MonoBehaviour

		protected override void Awake()
		{
			base.Awake();

			if (multiFacer == null)
			{
				multiFacer = GetComponentInChildren<MultiFacer>(true);
			}

			base.right = rightRay;
			base.left = leftRay;
		}

		#endregion

		public override bool CheckLicense()
		{
			return true;
		}

		/// <summary>
		/// Takes the height of the tracked head above the floor as the player's height; the user
		/// stands straight in the CAVE while calibrating.
		/// </summary>
		public void CalibratingHeight()
		{
			if (head != null)
			{
				float measured = head.transform.position.y - transform.position.y;
				if (measured > 0)
				{
					playerSettings.height = measured;
				}
			}
		}

		protected override Mapping inputMapping
		{
			get { return Mapping.PLAYSTATION_MOVE; }
		}

		#region IUser

		/// <summary>
		/// Under the head. SystemCenter: on the floor of the tracking system (the rig root);
		/// TrackedTarget: the player's height below the tracked head.
		/// </summary>
		public override Vector3 footPosition
		{
			get
			{
				Vector3 position = head != null ? head.transform.position : transform.position;
				switch (trackingSettings.groundOrigin)
				{
					case GroundOrigin.TrackedTarget:
						position.y -= height;
						break;
					default:
						position.y = transform.position.y;
						break;
				}
				return position;
			}
		}

		public override Quaternion orientation
		{
			get { return head != null ? head.transform.rotation : transform.rotation; }
		}

		public override Camera mainCamera
		{
			get { return multiFacer != null ? multiFacer.mainCamera : null; }
		}

		public override float viewMaxDistance
		{
			get
			{
				Camera camera = mainCamera;
				return camera != null ? camera.farClipPlane : 0;
			}
			set
			{
				if (multiFacer != null)
				{
					foreach (StereoRendering view in multiFacer.views)
					{
						if (view != null && view.camera != null)
						{
							view.camera.farClipPlane = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// The collaborative view is the collaborative column of the CAVE output; it is set by
		/// the MultiFacer preset.
		/// </summary>
		public override bool collaborativeView
		{
			get
			{
				int row, column, rowPosition, columnPosition;
				return GetCollaborativeScreenSettings(out row, out column, out rowPosition, out columnPosition);
			}
			set
			{
			}
		}

		public override bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition)
		{
			bool active = false;
			row = 0;
			column = 0;
			rowPosition = 0;
			columnPosition = 0;
			if (multiFacer != null && multiFacer.activeSettings != null)
			{
				multiFacer.ExtractCollaborativeScreenSettings(out active, out row, out column, out rowPosition, out columnPosition);
			}
			return active;
		}

		public override void Rotate(Vector3 axis, float angle)
		{
			// Turns around the player, not around the centre of the CAVE.
			Vector3 pivot = head != null ? head.transform.position : transform.position;
			transform.RotateAround(pivot, axis, angle);
		}

		/// <summary>
		/// Ray of the wand of side.
		/// </summary>
		public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.Standard)
		{
			GameObject hand = GetHand(side);
			Transform wand = hand != null ? hand.transform : transform;
			return new Ray(wand.position, wand.forward);
		}

		public override void Fade(float duration, Color color)
		{
			Camera camera = mainCamera;
			if (camera != null)
			{
				Fade fade = camera.gameObject.GetComponentOrAdd<Fade>();
				fade.fadeColor = color;
				fade.Execute(duration);
			}
		}

		#endregion

		#region Settings

		const int JSON_VERSION = 1;

		protected override string defaultFilename
		{
			get { return "user_cave_settings"; }
		}

		public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				if (settingsNode["version"].AsInt > JSON_VERSION)
				{
					throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
				}
				settingsNode["version"].AsInt = JSON_VERSION;
				settingsNode["height"].AsFloat = playerSettings.height;

				if (appNode["version"].AsInt > JSON_VERSION)
				{
					throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
				}
				appNode["version"].AsInt = JSON_VERSION;
				appNode["groundOrigin"] = trackingSettings.groundOrigin.ToString();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			try
			{
				int version = settingsNode["version"].GetInt(0);
				if (version > 0 && version <= JSON_VERSION)
				{
					playerSettings.height = settingsNode["height"].AsFloat;
				}

				int appVersion = appNode["version"].GetInt(0);
				if (appVersion > 0 && appVersion <= JSON_VERSION)
				{
					trackingSettings.groundOrigin = (GroundOrigin)Enum.Parse(typeof(GroundOrigin), (string)appNode["groundOrigin"]);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#endregion

		#region IReplayable

		public override void SaveData(long tick, long subtick)
		{
		}

		public override void LoadData(long tick, long subtick, float ratio)
		{
		}

		public override IReplayData replayData
		{
			get { return null; }
			set { }
		}

		#endregion
	}
}
