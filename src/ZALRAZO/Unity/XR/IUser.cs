/*
 * Declares a user in the XR scene: license check, settings load and save with events, session
 * paths, left and right device slots, navigation and floor, fading, movement, teleporting,
 * grabbing and releasing, and ray and controller visibility. Side is the shared key: devices,
 * hands, rays, grabs and visibility are all looked up by side.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;

	using Utils.JSON;

	public interface IUser : IHuman, IGameObject
	{
		bool CheckLicense ();
		void Load ();
		void Save ();

		event OnSettingsDelegate OnSaveSettings;
		event OnSettingsDelegate OnLoadSettings;

		bool collaborativeView { get; set; }

		/// <summary>
		/// Any implementation must assign all four out values whatever bool it returns.
		/// </summary>
		bool GetCollaborativeScreenSettings (
			out int row,
			out int column,
			out int rowPosition,
			out int columnPosition
		);

		string userPath { get; set; }
		string userName { get; }
		string GetSessionPath (bool create);
		string GetSessionLogPath (bool create);

		IUserInput input { get; }

		IUserDevice leftDevice { get; set; }
		IUserDevice rightDevice { get; set; }
		IUserDevice GetDevice (Side side);
		IUserDevice SetDevice (Side side, IUserDevice device);
		/// <summary>
		/// The nullable result lets an implementation return null for a device on neither side.
		/// </summary>
		Side? GetSide (IUserDevice device);

		bool IsDeviceInputActive (IUserDevice device);

		IUserNavigation activeNavigation { get; }
		IUserFloor activeFloor { get; }

		void FadeIn (float duration);
		void FadeOut (float duration);
		void Fade (float duration, Color color);

		void Translate (Vector3 direction, float magnitude);
		void Rotate (Vector3 axis, float angle);

		Teleport.Target teleportTargetType { get; set; }

		/// <summary>
		/// Default argument values are compiled into each caller, so changing one here takes effect
		/// only after callers are rebuilt.
		/// </summary>
		bool TeleportTo (
			Vector3 position,
			float duration = -1.0f,
			Teleport.OnTeleportDelegate OnTeleport = null,
			Teleport.Type type = Teleport.Type.Program,
			Vector3? rotation = null,
			bool allowed = false
		);

		/// <summary>
		/// Gets a ray from a hand.
		/// </summary>
		/// <returns>The ray.</returns>
		/// <param name="side">Hand side.</param>
		/// <param name="pass">Ray raycast filter.</param>
		Ray GetRay (Side side = Side.Any, RaycastPass pass = RaycastPass.IgnoreNone);

		/// <summary>
		/// Grab is overloaded on its second argument: a GameObject returns a device and a device
		/// returns a bool, so Grab(side, null) is ambiguous and will not compile.
		/// </summary>
		IUserDevice Grab (
			Side side,
			GameObject gameObject,
			bool applyLayer = true,
			bool animated = true
		);

		bool Grab (
			Side side,
			IUserDevice device,
			bool applyLayer = true,
			bool animated = true
		);

		IUserDevice Release (GameObject gameObject, bool animated = true);

		bool Release (
			Side side,
			IUserDevice device = null,
			bool animated = true
		);

		bool GetControllerVisible (Side side);
		void SetControllerVisible (Side side, bool visible);
		bool GetRayVisible (Side side);

		void SetRayVisible (Side side, bool visible);

		IUserInventory inventory { get; }

		Vector3 groundHitPoint { get; }
		Quaternion orientation { get; }

		bool locked { get; set; }

		bool flying { get; set; }

		GameObject GetHand (Side side);

		Camera mainCamera { get; }
		float viewMaxDistance { get; set; }
		bool isGrounded { get; }
		Vector3 direction { get; }
		float velocity { get; }

		void WriteSettings (JSONNode settingsNode, JSONNode currentAppNode);
		void ReadSettings (JSONNode settingsNode, JSONNode currentAppNode);
	}
}
