using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// The classic user's scene (the host's, through World) plus what a scene of part 002 holds: the
	/// "VisualTarget" and "ClickDelay" prefabs in a pool, a SoundEntityManager, SnappingOptions with a
	/// permissions manager knowing the defaults and one custom permission P.
	/// </summary>
	internal static class Rig
	{
		public const int P = 777;
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static GameObject _prefabs;

		public static IUser user
		{
			get { return NotifyManager.instance.activeUser; }
		}

		/// <summary>
		/// The right hand's device of the moment (the pointing device, or the DeviceSnapping while
		/// it carries an object).
		/// </summary>
		public static IUserDevice device
		{
			get { return user.rightDevice; }
		}

		public static SnappingOptions options
		{
			get { return SnappingOptions.instance; }
		}

		/// <summary>
		/// Starts the application (the player loop is reset first) and builds the part's scene
		/// objects; the objects that scene() makes are SnappingOptions' cache of pre-placed objects.
		/// </summary>
		public static void Start(System.Func<GameObject[]> scene = null)
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(3);
			_prefabs = new GameObject("SnappingPrefabs");
			_prefabs.SetActive(false);
			PrefabPool pool = new GameObject("SnappingPools").AddComponent<PrefabPool>();
			pool.items.Add(VisualTarget());
			pool.items.Add(ClickDelay());
			new GameObject("Sounds", typeof(SoundEntityManager));
			Options(scene != null ? scene() : new GameObject[0]);
		}

		static GameObject Prefab(string name, params System.Type[] types)
		{
			GameObject go = new GameObject(name, types);
			go.transform.SetParent(_prefabs.transform, false);
			return go;
		}

		/// <summary>
		/// Keeps an object as a prefab: under an inactive parent, out of the scene's play.
		/// </summary>
		public static GameObject AsPrefab(GameObject go)
		{
			go.transform.SetParent(_prefabs.transform, false);
			return go;
		}

		static GameObject VisualTarget()
		{
			GameObject go = Prefab("VisualTarget");
			GameObject mark = new GameObject("Mark", typeof(MeshFilter), typeof(MeshRenderer));
			mark.transform.SetParent(go.transform, false);
			mark.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			go.AddComponent<VisualTarget>();
			return go;
		}

		static GameObject ClickDelay()
		{
			GameObject go = Prefab("ClickDelay");
			var image = new GameObject("Image", typeof(RectTransform), typeof(UnityEngine.UI.Image));
			var icon = new GameObject("Icon", typeof(RectTransform), typeof(UnityEngine.UI.Image));
			image.transform.SetParent(go.transform, false);
			icon.transform.SetParent(go.transform, false);
			ClickDelay delay = go.AddComponent<ClickDelay>();
			typeof(ClickDelay).GetField("_image", Private).SetValue(delay, image.GetComponent<UnityEngine.UI.Image>());
			typeof(ClickDelay).GetField("_icon", Private).SetValue(delay, icon.GetComponent<UnityEngine.UI.Image>());
			return go;
		}

		/// <summary>
		/// SnappingOptions as the scene saves it: its cache and permissions manager set before it wakes.
		/// </summary>
		static void Options(GameObject[] sceneObjects)
		{
			GameObject go = new GameObject("SnappingOptions");
			go.SetActive(false);
			SnappingPermissionsManager permissions = go.AddComponent<SnappingPermissionsManager>();
			SnappingPermissionSettings settings = ScriptableObject.CreateInstance<SnappingPermissionSettings>();
			settings.defaultPermissions = new[]
			{
				new SnappingPermissionSettings.PermissionData("none", 0),
				new SnappingPermissionSettings.PermissionData("unknown", 1),
				new SnappingPermissionSettings.PermissionData("useID", 2),
			};
			settings.customPermissions = new[] { new SnappingPermissionSettings.PermissionData("P", P) };
			permissions.settings = settings;
			SnappingOptions options = go.AddComponent<SnappingOptions>();
			options.permissionsManager = permissions;
			typeof(SnappingOptions).GetField("_sceneObjectsCache", Private).SetValue(options, sceneObjects);
			go.SetActive(true);
		}

		/// <summary>
		/// A cube mesh of side 1 with its normals.
		/// </summary>
		public static Mesh CubeMesh()
		{
			var vertices = new List<Vector3>();
			for (int x = -1; x <= 1; x += 2)
				for (int y = -1; y <= 1; y += 2)
					for (int z = -1; z <= 1; z += 2)
						vertices.Add(new Vector3(x, y, z) * 0.5f);
			Mesh mesh = new Mesh();
			mesh.vertices = vertices.ToArray();
			mesh.normals = vertices.Select(v => v.normalized).ToArray();
			return mesh;
		}

		/// <summary>
		/// A movable cube of side 0.2 at position: its bottom face snaps on surfaces of permission P.
		/// </summary>
		public static GameObject Movable(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			go.transform.localScale = Vector3.one * 0.2f;
			go.AddComponent<MeshFilter>().sharedMesh = CubeMesh();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			go.AddComponent<BoxCollider>();
			SnappingSettings settings = go.AddComponent<SnappingSettings>();
			settings.ResetGUID();
			settings.AutoGenerateBottom();
			settings.bounds[0].permissionHashes = new[] { P };
			go.AddComponent<MovingObject>();
			return go;
		}

		/// <summary>
		/// A table of 2 x 1 x 2 m centred at (0, 0.5, 2) (its top at y = 1) accepting permission P.
		/// </summary>
		public static SnappingSurface Table(params int[] permissions)
		{
			GameObject go = World.Box("Table", new Vector3(0, 0.5f, 2), new Vector3(2, 1, 2));
			SnappingSurface surface = go.AddComponent<SnappingSurface>();
			surface.permissions = permissions.Length > 0 ? permissions : new[] { P };
			return surface;
		}

		/// <summary>
		/// Sends the device's Enter to the target and interacts with a button down for that call,
		/// as the pointing device does on a click.
		/// </summary>
		public static bool Interact(ITargetInteractive target, ButtonID button, IUserDevice hand = null)
		{
			hand = hand ?? device;
			bool entered = target.OnPointer(PointerEvent.Enter, hand);
			IControllerInput input = hand.input;
			input.buttonDown.Add(button);
			target.OnInteract(hand);
			input.buttonDown.Remove(button);
			return entered;
		}

		/// <summary>
		/// The user points the mouse at the object and clicks (Handle): the hand takes it; returns
		/// its DeviceSnapping.
		/// </summary>
		public static DeviceSnapping Grab(GameObject movable)
		{
			Aim(movable.transform.position);
			PlayerLoop.Step(2);
			Click();
			return Object.FindObjectOfType<DeviceSnapping>();
		}

		/// <summary>
		/// Points the mouse (the classic user's ray) at a point of the world.
		/// </summary>
		public static void Aim(Vector3 target)
		{
			Camera camera = ((ClassicUser)user).camera;
			Vector3 ndc = camera.projectionMatrix.MultiplyPoint(camera.worldToCameraMatrix.MultiplyPoint(target));
			Rect pixels = camera.pixelRect;
			InputState.mousePosition = new Vector3(pixels.x + (ndc.x + 1) / 2 * pixels.width, pixels.y + (ndc.y + 1) / 2 * pixels.height, 0);
		}

		/// <summary>
		/// A click of the action button (mouse 0): B, trigger, Button1 of the classic user.
		/// </summary>
		public static void Click()
		{
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step();
		}

		/// <summary>
		/// The messages the program sends on the bus from now on.
		/// </summary>
		public static List<string> Messages()
		{
			var messages = new List<string>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) => messages.Add(message);
			return messages;
		}

		public static bool Exists<T>() where T : Object
		{
			return Object.FindObjectOfType<T>() != null;
		}
	}
}
