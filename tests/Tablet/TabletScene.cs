using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// The classic user's scene (the host's, through World) plus what a scene of part 003 holds:
	/// SnappingOptions and the "ClickDelay" and "VisualTarget" prefabs in a pool; and a
	/// tablet as its prefab is made: the body (TabletBehaviour, DeviceTablet, a 30 x 20 cm
	/// collider, the lock screen), and in front of it the world-space canvas (InteractiveCanvas,
	/// WorldRaycaster; 1000 x 600 units of 0.3 mm) holding the UITablet with its background, home
	/// buttons, applications, title bar and popups.
	/// </summary>
	internal sealed class TabletScene
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public GameObject root, canvasObject, lockScreen;
		public TabletBehaviour behaviour;
		public DeviceTablet device;
		public InteractiveCanvas canvas;
		public WorldRaycaster raycaster;
		public UITablet ui;
		public UITopUIs topUIs;
		public UITopTitleBar titleBar;
		public RectTransform applications, homeMenu;

		public static ClassicUser user
		{
			get { return (ClassicUser)World.activeUser; }
		}

		/// <summary>
		/// Starts the classic user's application (the player loop is reset first) and adds the
		/// objects every 003 scene holds.
		/// </summary>
		public static void Start()
		{
			World.Start(XRUser.Classic);
			new GameObject("SnappingOptions", typeof(SnappingOptions));
			GameObject prefabs = new GameObject("TabletPrefabs");
			prefabs.SetActive(false);
			PrefabPool pool = new GameObject("TabletPools").AddComponent<PrefabPool>();
			GameObject clickDelay = Child("ClickDelay", prefabs.transform);
			Image image = UI("Image", clickDelay.transform, typeof(Image)).GetComponent<Image>();
			Image icon = UI("Icon", clickDelay.transform, typeof(Image)).GetComponent<Image>();
			ClickDelay delay = clickDelay.AddComponent<ClickDelay>();
			Set(delay, "_image", image);
			Set(delay, "_icon", icon);
			pool.items.Add(clickDelay);
			GameObject visualTarget = Child("VisualTarget", prefabs.transform);
			Child("Mark", visualTarget.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Material();
			visualTarget.AddComponent<VisualTarget>();
			pool.items.Add(visualTarget);
		}

		/// <summary>
		/// A tablet at position; add its applications and popups before the next frame (their
		/// Init runs in UITablet.Start).
		/// </summary>
		public TabletScene(Vector3 position)
		{
			root = new GameObject("Tablet", typeof(BoxCollider), typeof(DeviceTablet), typeof(TabletBehaviour));
			root.transform.position = position;
			root.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 0.02f);
			behaviour = root.GetComponent<TabletBehaviour>();
			device = root.GetComponent<DeviceTablet>();
			lockScreen = UI("LockScreen", root.transform, typeof(Image));

			canvasObject = UI("Canvas", root.transform, typeof(Canvas), typeof(BoxCollider), typeof(WorldRaycaster), typeof(InteractiveCanvas));
			canvasObject.transform.localPosition = new Vector3(0, 0, 0.012f);
			canvasObject.transform.localScale = Vector3.one * 0.0003f;
			((RectTransform)canvasObject.transform).sizeDelta = new Vector2(1000, 600);
			canvasObject.GetComponent<BoxCollider>().size = new Vector3(1000, 600, 10);
			canvas = canvasObject.GetComponent<InteractiveCanvas>();
			raycaster = canvasObject.GetComponent<WorldRaycaster>();

			GameObject uiObject = UI("UITablet", canvasObject.transform, typeof(AudioSource), typeof(UITablet));
			ui = uiObject.GetComponent<UITablet>();
			Set(ui, "_audioSource", uiObject.GetComponent<AudioSource>());
			GameObject background = UI("Background", uiObject.transform, typeof(Image));
			((RectTransform)background.transform).sizeDelta = new Vector2(1000, 600);
			homeMenu = (RectTransform)UI("HomeMenu", uiObject.transform).transform;
			applications = (RectTransform)UI("Applications", uiObject.transform).transform;
			titleBar = UI("TitleBar", uiObject.transform, typeof(UITopTitleBar)).GetComponent<UITopTitleBar>();
			titleBar.transform.localPosition = new Vector3(0, 260, 0);
			Button home = Button("Home", titleBar.transform, new Vector2(-420, 0));
			home.onClick.AddListener(titleBar.OnClickHomeButton);
			Set(titleBar, "_homeButton", home.gameObject);
			Button back = Button("Back", titleBar.transform, new Vector2(-320, 0));
			back.onClick.AddListener(titleBar.OnClickBackButton);
			titleBar.backButton = back.gameObject;
			titleBar.titleText = Text("Title", titleBar.transform);
			titleBar.dateText = Text("Date", titleBar.transform);
			// The popups, drawn over the rest.
			topUIs = UI("TopUIs", uiObject.transform, typeof(UITopUIs)).GetComponent<UITopUIs>();
			Set(topUIs, "_tabletBehaviour", behaviour);
			ui.topUIs = topUIs;
			ui.uiTopTitleBar = titleBar;
			ui.applicationParent = applications;
			ui.homeMenuParent = homeMenu;
			behaviour.ui = ui;
			behaviour.lockScreen = lockScreen;
		}

		/// <summary>
		/// An application of the tablet and its home button.
		/// </summary>
		public T AddApplication<T>(string name) where T : UIApplication
		{
			T application = UI(name, applications, typeof(T)).GetComponent<T>();
			Set(application.data, "name", name);
			AddHomeButton(application);
			return application;
		}

		/// <summary>
		/// A home button (an icon and a label; 200 x 100 units at the centre of the home screen).
		/// </summary>
		public UIHomeMenuButton AddHomeButton(UIApplication application)
		{
			GameObject go = UI("Button", homeMenu, typeof(Image), typeof(Button), typeof(UIAdvancedButton), typeof(UIHomeMenuButton));
			((RectTransform)go.transform).sizeDelta = new Vector2(200, 100);
			go.GetComponent<UIAdvancedButton>().button = go.GetComponent<Button>();
			UI("Icon", go.transform, typeof(Image));
			UI("Label", go.transform, typeof(Text));
			UIHomeMenuButton button = go.GetComponent<UIHomeMenuButton>();
			button.targetApplication = application;
			go.GetComponent<Button>().onClick.AddListener(button.OnClick);
			return button;
		}

		/// <summary>
		/// A popup of the tablet (under the top UIs), named.
		/// </summary>
		public T AddPopup<T>(string name) where T : UIPopup
		{
			T popup = UI(name, topUIs.transform, typeof(T)).GetComponent<T>();
			Set(popup.data, "name", name);
			return popup;
		}

		/// <summary>
		/// The tablet goes into the user's hand of side, as a grab of the hand does, and the hand
		/// holds it in sight, half a metre before the eyes.
		/// </summary>
		public void Hold(Side side)
		{
			user.GetHand(side).transform.localPosition = new Vector3(side == Side.Left ? -0.1f : 0.1f, -0.15f, 0.5f);
			behaviour.Grab(side, user);
			// The grab brings it to the hand in 0.2 s.
			PlayerLoop.Step(15);
		}

		// --- The user's input -----------------------------------------------------------------

		/// <summary>
		/// Points the mouse (the classic user's ray, for both hands) at a point of the world.
		/// </summary>
		public static void Aim(Vector3 point, int frames = 2)
		{
			Camera camera = user.camera;
			Vector3 ndc = camera.projectionMatrix.MultiplyPoint(camera.worldToCameraMatrix.MultiplyPoint(point));
			Rect pixels = camera.pixelRect;
			InputState.mousePosition = new Vector3(pixels.x + (ndc.x + 1) / 2 * pixels.width, pixels.y + (ndc.y + 1) / 2 * pixels.height, 0);
			PlayerLoop.Step(frames);
		}

		/// <summary>
		/// A press of a mouse button for one frame: 0 is the action button (trigger, Main, GAME),
		/// 2 the grip (grab, Secondary). The input of a frame reaches the devices in the next one,
		/// so a frame more is run after the release.
		/// </summary>
		public static void Press(int mouseButton)
		{
			InputState.SetMouseButton(mouseButton, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(mouseButton, false);
			PlayerLoop.Step(2);
		}

		/// <summary>
		/// Holds a mouse button for some frames (see Press).
		/// </summary>
		public static void Hold(int mouseButton, int frames)
		{
			InputState.SetMouseButton(mouseButton, true);
			PlayerLoop.Step(frames);
			InputState.SetMouseButton(mouseButton, false);
			PlayerLoop.Step(2);
		}

		/// <summary>
		/// Pulls the right hand's analog trigger (key O) for some frames, then lets it go; the
		/// axis eases back under the press threshold in about ten frames.
		/// </summary>
		public static void Trigger(int frames = 8)
		{
			InputState.SetKey(KeyCode.O, true);
			PlayerLoop.Step(frames);
			InputState.SetKey(KeyCode.O, false);
			PlayerLoop.Step(10);
		}

		/// <summary>
		/// A click of the right hand on a UI element of the held tablet: the mouse aims at it and
		/// the action button goes down and up.
		/// </summary>
		public static void Click(Component element)
		{
			Click(element.transform.position);
		}

		public static void Click(Vector3 point)
		{
			Aim(point);
			Press(0);
		}

		// --- Building ---------------------------------------------------------------------------

		public static GameObject UI(string name, Transform parent, params Type[] types)
		{
			GameObject go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
			go.transform.SetParent(parent, false);
			return go;
		}

		public static GameObject Child(string name, Transform parent, params Type[] types)
		{
			GameObject go = new GameObject(name, types);
			go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>
		/// A button of 80 x 60 units at a place of its parent.
		/// </summary>
		public static Button Button(string name, Transform parent, Vector2 place = default(Vector2))
		{
			GameObject go = UI(name, parent, typeof(Image), typeof(Button));
			go.transform.localPosition = place;
			((RectTransform)go.transform).sizeDelta = new Vector2(80, 60);
			return go.GetComponent<Button>();
		}

		public static Text Text(string name, Transform parent)
		{
			return UI(name, parent, typeof(Text)).GetComponent<Text>();
		}

		public static Sprite Sprite(string name, int width = 4, int height = 4)
		{
			Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		public static Material Material(string name = "Material")
		{
			return new Material(Shader.Find("Standard")) { name = name };
		}

		/// <summary>
		/// Sets a serialized field (or property) as the scene file would.
		/// </summary>
		public static void Set(object target, string name, object value) => Members.Set(target, name, value);

		public static T Get<T>(object target, string name) => Members.Get<T>(target, name);
	}
}
