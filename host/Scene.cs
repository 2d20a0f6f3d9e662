using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.License.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Host
{
	/// <summary>
	/// What the application's scene holds, made as the Unity editor would have saved it: the
	/// pools and prefabs the code asks for, a floor, the licence, the event system, and the
	/// "XRPlayer" object with its "Root", one rig per user type, the assistant rig and the UI root.
	/// Every rig is made inactive; XRPlayer (woken last) activates the one its XRSettings name.
	/// </summary>
	public class Scene
	{
		public XRPlayer player;
		public XRSettings settings;
		public GameObject root, classic, cave, rift, vive, assistant, ui, floor;

		/// <summary>
		/// The rig of the chosen user.
		/// </summary>
		public GameObject rig
		{
			get { return player.GetUser(settings.user); }
		}

		public static Scene Build(XRUser user, bool assist)
		{
			Scene scene = new Scene();
			Pools();
			scene.floor = Floor();
			new GameObject("ApplicationLicense", typeof(ApplicationLicense));
			new GameObject("EventSystem", typeof(EventSystem), typeof(WorldInputModule));

			GameObject go = new GameObject("XRPlayer");
			go.SetActive(false);
			scene.player = go.AddComponent<XRPlayer>();
			scene.settings = ScriptableObject.CreateInstance<XRSettings>();
			scene.settings.user = user;
			scene.settings.assist = assist;
			scene.player.settings = scene.settings;
			scene.root = Child(go, "Root");
			scene.player.root = scene.root;
			scene.player.classic = scene.classic = Classic(scene.root);
			scene.player.cave = scene.cave = Cave(scene.root);
			scene.player.rift = scene.rift = Rift(scene.root);
			scene.player.vive = scene.vive = Vive(scene.root);
			scene.player.ui = scene.ui = UI(go);
			scene.player.assistant = scene.assistant = Assistant(scene.root, scene.ui.GetComponent<UIRoot>());
			// Every user rig holds the inventory of what its user wears (IUser.inventory).
			foreach (UserBase rig in scene.root.GetComponentsInChildren<UserBase>(true))
			{
				rig.gameObject.AddComponent<Inventory>();
			}
			go.SetActive(true);
			return scene;
		}

		static GameObject Child(GameObject parent, string name, params Type[] types)
		{
			GameObject go = new GameObject(name, types);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Child(GameObject parent, string name, Vector3 localPosition, params Type[] types)
		{
			GameObject go = Child(parent, name, types);
			go.transform.localPosition = localPosition;
			return go;
		}

		/// <summary>
		/// The prefabs the code takes from the pool: the teleport arc and its markers, the
		/// licence panel and the tooltip bubble; the blur shader of the headsets; the outline
		/// materials.
		/// </summary>
		static void Pools()
		{
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject pools = new GameObject("Pools");
			PrefabPool pool = pools.AddComponent<PrefabPool>();
			pool.items.Add(Child(prefabs, "Teleporter", typeof(Teleporter)));
			foreach (string name in new[] { "TargetNone", "TargetOK", "TargetWrong", "ProgressRectangle" })
			{
				pool.items.Add(Child(prefabs, name, typeof(MeshFilter), typeof(MeshRenderer)));
			}
			pool.items.Add(LicensePanel(prefabs));
			pool.items.Add(Tooltip(prefabs));
			pools.AddComponent<ShaderPool>().items.Add(Shader.Find("Hidden/ZALRAZO/FastBlur"));
			// The materials of the outline highlight (Outline).
			MaterialPool materials = pools.AddComponent<MaterialPool>();
			materials.items.Add(new Material(Shader.Find("Outline/Mask")) { name = "OutlineMask" });
			materials.items.Add(new Material(Shader.Find("Outline/Fill")) { name = "OutlineFill" });
		}

		static GameObject LicensePanel(GameObject prefabs)
		{
			GameObject panel = Child(prefabs, "UILicense", typeof(RectTransform));
			UILicense license = panel.AddComponent<UILicense>();
			license.appID = Child(panel, "AppID", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.dongleID = Child(panel, "DongleID", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.input = Child(panel, "Input", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
			license.checksum = Child(panel, "Checksum", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.image = Child(panel, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			license.title = Child(panel, "Title", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.intro = Child(panel, "Intro", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.message = Child(panel, "Message", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			license.legal = Child(panel, "Legal", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			return panel;
		}

		static GameObject Tooltip(GameObject prefabs)
		{
			GameObject bubble = Child(prefabs, "Tooltip", typeof(RectTransform), typeof(Canvas), typeof(Tooltip));
			bubble.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			bubble.GetComponent<Tooltip>().label = Child(bubble, "Label", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
			return bubble;
		}

		/// <summary>
		/// A walkable floor, 100 m square, its top at y = 0.
		/// </summary>
		static GameObject Floor()
		{
			GameObject floor = new GameObject("Floor", typeof(BoxCollider), typeof(Floor));
			floor.GetComponent<BoxCollider>().size = new Vector3(100, 0.1f, 100);
			floor.transform.position = new Vector3(0, -0.05f, 0);
			return floor;
		}

		/// <summary>
		/// A pointing device on a hand, pointing at a distance.
		/// </summary>
		static void Device(GameObject hand)
		{
			Child(hand, "Device").AddComponent<DeviceDefault>().click.active = true;
		}

		static GameObject Classic(GameObject root)
		{
			GameObject rig = Child(root, "Classic", new Vector3(0, 1.8f, 0));
			rig.SetActive(false);
			GameObject head = Child(rig, "Head", typeof(Camera));
			Child(rig, "Body");
			// The hands are in sight, half a metre before the eyes, so that the wands and what
			// the hands hold (the tablet) are on the screen, where the mouse points.
			GameObject right = Child(rig, "RightHand", new Vector3(0.15f, -0.15f, 0.5f));
			GameObject left = Child(rig, "LeftHand", new Vector3(-0.15f, -0.15f, 0.5f));
			Device(right);
			Device(left);
			rig.AddComponent<UserInput>();
			ClassicUser user = rig.AddComponent<ClassicUser>();
			user.camera = head.GetComponent<Camera>();
			Wand(user.right, right);
			Wand(user.left, left);
			rig.AddComponent<ClassicNavigation>().navigationType = Navigation.Type.Classic;
			return rig;
		}

		static void Wand(ClassicUser.VisualRay visual, GameObject hand)
		{
			visual.wand = Child(hand, "Wand");
			visual.cube = Child(visual.wand, "Cube");
			visual.ray = Child(visual.wand, "Ray");
			visual.ball = Child(visual.wand, "Ball");
		}

		/// <summary>
		/// The head and hands of a headset rig, tracked under its camera rig.
		/// </summary>
		static void Headset(HeadsetUser user, params Type[] tracked)
		{
			GameObject rig = user.gameObject;
			GameObject cameraRig = Child(rig, "CameraRig");
			GameObject head = Child(cameraRig, "Head", new Vector3(0, 1.7f, 0), Concat(tracked, typeof(Camera)));
			Child(rig, "Body");
			GameObject right = Child(cameraRig, "RightHand", new Vector3(0.2f, 1.2f, 0.3f), tracked);
			GameObject left = Child(cameraRig, "LeftHand", new Vector3(-0.2f, 1.2f, 0.3f), tracked);
			Device(right);
			Device(left);
			user.camera = head.GetComponent<Camera>();
			user.cameraRig = cameraRig;
			Controller(user.right, right);
			Controller(user.left, left);
		}

		static Type[] Concat(Type[] types, Type type)
		{
			Type[] all = new Type[types.Length + 1];
			types.CopyTo(all, 0);
			all[types.Length] = type;
			return all;
		}

		static void Controller(HeadsetUser.VisualRay visual, GameObject hand)
		{
			visual.trackedController = hand;
			visual.meshController = Child(hand, "Controller");
			visual.ray = Child(hand, "Ray");
		}

		static GameObject Vive(GameObject root)
		{
			GameObject rig = Child(root, "Vive");
			rig.SetActive(false);
			rig.AddComponent<SteamVR_Wrapper>();
			rig.AddComponent<UserInput>();
			Headset(rig.AddComponent<ViveUser>(), typeof(Valve.VR.SteamVR_TrackedObject));
			rig.AddComponent<ViveNavigation>().navigationType = Navigation.Type.Teleportation;
			return rig;
		}

		static GameObject Rift(GameObject root)
		{
			// The rig root stands at the eye height and its camera rig (the tracking space) that
			// much lower, on the floor, as ViveUser does for itself at Start.
			GameObject rig = Child(root, "Rift", new Vector3(0, 1.8f, 0));
			rig.SetActive(false);
			rig.AddComponent<OVR_Wrapper>();
			rig.AddComponent<UserInput>();
			RiftUser user = rig.AddComponent<RiftUser>();
			Headset(user);
			user.cameraRig.transform.localPosition = new Vector3(0, -1.8f, 0);
			rig.AddComponent<RiftNavigation>().navigationType = Navigation.Type.Teleportation;
			return rig;
		}

		static GameObject Cave(GameObject root)
		{
			GameObject rig = Child(root, "Cave");
			rig.SetActive(false);
			GameObject head = Child(rig, "Head", new Vector3(0, 1.7f, 0));
			Child(rig, "Body");
			GameObject right = Child(rig, "RightHand", new Vector3(0.2f, 1.2f, 0.3f));
			GameObject left = Child(rig, "LeftHand", new Vector3(-0.2f, 1.2f, 0.3f));
			Device(right);
			Device(left);
			MultiFacer(rig);
			rig.AddComponent<UserInput>();
			rig.AddComponent<CaveUser>();
			WandNavigation navigation = rig.AddComponent<WandNavigation>();
			navigation.navigationType = Navigation.Type.Classic;
			navigation.head = head;
			navigation.hand = right;
			return rig;
		}

		static void MultiFacer(GameObject rig)
		{
			GameObject go = Child(rig, "MultiFacer");
			Child(go, "CameraRig");
			Child(go, "ProjectionScreenRig");
			GameObject prefabs = Child(go, "Prefabs");
			Child(prefabs, "Camera", typeof(Camera));
			MultiFacer multiFacer = go.AddComponent<MultiFacer>();
			multiFacer.prefabs = prefabs;
			multiFacer.material = new Material(Shader.Find("Standard"));
		}

		static GameObject UI(GameObject player)
		{
			GameObject ui = Child(player, "UI", typeof(UIRoot));
			UIRoot uiRoot = ui.GetComponent<UIRoot>();
			uiRoot.screen = Child(ui, "Screen", typeof(ZALRAZO.Unity.UI.UIScreen)).GetComponent<ZALRAZO.Unity.UI.UIScreen>();
			uiRoot.renderCamera = Child(ui, "Camera", typeof(Camera)).GetComponent<Camera>();
			uiRoot.canvas.canvas = Child(ui, "Canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
			uiRoot.canvas.graphicRaycaster = uiRoot.canvas.canvas;
			return ui;
		}

		static GameObject Assistant(GameObject root, UIRoot uiRoot)
		{
			GameObject rig = Child(root, "Assistant");
			rig.SetActive(false);
			GameObject cameraRig = Child(rig, "CameraRig");
			Child(cameraRig, "Camera", typeof(Camera));
			rig.AddComponent<UserInput>();
			rig.AddComponent<CollaborativeNavigation>();
			CollaborativeUser user = rig.AddComponent<CollaborativeUser>();
			user.UI = uiRoot;
			user.cameraRig = cameraRig;
			// The texture its screenshots are rendered into.
			user.renderTexture = new RenderTexture(1920, 1080, 24);
			return rig;
		}
	}
}
