using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using ZALRAZO.Host;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.Tracker;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.Activity.Users;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;
using UIMessageBox = ZALRAZO.Unity.UI.MessageBox;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// Every activity test starts the classic user's application (World.Start) with the company's
	/// data folder (and so the activities folder, XREnvironment.activitiesPath, and the users file)
	/// in a temporary folder, through Application.companyName; the static state a new process
	/// would not have (scores, the signed-in account) is forgotten. Dispose puts back the company
	/// name, the data path and the registry's python.
	/// </summary>
	public abstract class ActivityTest : IDisposable
	{
		const string ToolsKey = @"Software\ZALRAZO\Tools";
		readonly string _company = Application.companyName, _dataPath = Application.dataPath;
		bool _pythonSet;
		object _python;

		/// <summary>
		/// The messages sent on the bus since the start, in order (the per-frame poll left out).
		/// </summary>
		protected readonly List<string> messages = new List<string>();

		/// <summary>
		/// The company data folder (a temporary folder).
		/// </summary>
		protected readonly string company;

		protected ActivityTest()
		{
			World.Start(XRUser.Classic);
			company = World.TempFolder();
			Application.companyName = company;
			Static(typeof(ActivityData), "_instance", null);
			Static(typeof(ActivityUsersManager), "_currentUser", null);
			Static(typeof(ActivityUsersManager), "_instance", null);
			Static(typeof(ActivityManager), "currentUserLevel", 1);
			// The file browser starts in the test's folder (the folder it remembers).
			PlayerPrefs.SetString(UIAdvancedFileBrowser.__PREFS_PATH_KEY, company);
			PlayerLoop.Step(2);
			NotifyManager.instance.OnMessage += (sender, message, parameters) =>
			{
				if (message != "INTERNAL_UPDATE")
					messages.Add(message);
			};
		}

		public virtual void Dispose()
		{
			Application.companyName = _company;
			Application.dataPath = _dataPath;
			if (_pythonSet)
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ToolsKey))
				{
					if (_python == null)
						key.DeleteValue("python", false);
					else
						key.SetValue("python", _python);
				}
			}
		}

		protected static IUser user
		{
			get { return World.activeUser; }
		}

		protected static string activities
		{
			get { return XREnvironment.activitiesPath; }
		}

		/// <summary>
		/// The session folder of the user (where the reports go) and its Logs folder.
		/// </summary>
		protected static string session
		{
			get { return NotifyManager.sessionPath; }
		}

		protected static string logs
		{
			get { return user.GetSessionLogPath(false); }
		}

		/// <summary>
		/// The registry's python is this machine's python3, and the report script stand-in (with a
		/// "template.html" beside it) is installed under Application.dataPath.
		/// </summary>
		protected void InstallReportScript()
		{
			Application.dataPath = Path.Combine(company, "App", "Assets");
			string scripts = Path.Combine(Application.dataPath, "Plugins", "ZALRAZO", "Assets", "Python", "Report");
			Directory.CreateDirectory(Path.Combine(scripts, "templates"));
			File.Copy(Repository("stubs/Report/report.py"), Path.Combine(scripts, "report.py"));
			File.WriteAllText(Path.Combine(scripts, "templates", "template.html"),
				"<html><body><h1>{{ activity.name }}</h1><p>{{ activity.message }}</p>" +
				"<p>{{ activity.tasks.0.name }}: {{ activity.tasks.0.elements.0.result }} {{ activity.tasks.0.elements.0.score }}</p>" +
				"<p>{{ activity.tasks.0.images.0.path }} {{ activity.tasks.0.images.1.path }}</p></body></html>");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ToolsKey))
			{
				if (!_pythonSet)
				{
					_python = key.GetValue("python");
					_pythonSet = true;
				}
				key.SetValue("python", System.Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "python3")).First(File.Exists));
			}
			Static(typeof(XREnvironment), "_pythonExePath", null);
		}

		static string Repository(string path, [System.Runtime.CompilerServices.CallerFilePath] string source = "")
		{
			foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(source) })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (File.Exists(Path.Combine(dir.FullName, path)))
						return Path.Combine(dir.FullName, path);
				}
			}
			throw new FileNotFoundException(path);
		}

		// --- The user's input -----------------------------------------------------------------

		/// <summary>
		/// Walks forward (the classic user's axis) for frames, then stops.
		/// </summary>
		protected static void Walk(int frames, float axis = 1)
		{
			InputState.SetAxis("[XR]Vertical", axis);
			PlayerLoop.Step(frames);
			InputState.SetAxis("[XR]Vertical", 0);
			PlayerLoop.Step();
		}

		/// <summary>
		/// A teleport of the classic user: T held with the mouse at that screen point, then let go.
		/// </summary>
		protected static void Teleport(Vector3 mouse, int frames = 40)
		{
			InputState.mousePosition = mouse;
			PlayerLoop.Step(2);
			InputState.SetKey(KeyCode.T, true);
			PlayerLoop.Step(frames);
			InputState.SetKey(KeyCode.T, false);
			PlayerLoop.Step(40);
		}

		/// <summary>
		/// Points the mouse (the classic user's ray) at a point of the world.
		/// </summary>
		protected static void Aim(Vector3 point, int frames = 2)
		{
			Camera camera = ((ClassicUser)user).camera;
			Vector3 ndc = camera.projectionMatrix.MultiplyPoint(camera.worldToCameraMatrix.MultiplyPoint(point));
			Rect pixels = camera.pixelRect;
			InputState.mousePosition = new Vector3(pixels.x + (ndc.x + 1) / 2 * pixels.width, pixels.y + (ndc.y + 1) / 2 * pixels.height, 0);
			PlayerLoop.Step(frames);
		}

		/// <summary>
		/// A press of a mouse button for one frame (0: the action button, the trigger).
		/// </summary>
		protected static void Click(int mouseButton = 0)
		{
			InputState.SetMouseButton(mouseButton, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(mouseButton, false);
			PlayerLoop.Step();
		}

		// --- Building -----------------------------------------------------------------------

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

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
		/// An inactive object (as a prefab or a hidden panel is in the scene) with the components.
		/// </summary>
		public static GameObject Off(string name, Transform parent, params Type[] types)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			foreach (Type type in types)
				go.AddComponent(type);
			return go;
		}

		public static Text Text(string name, Transform parent)
		{
			return UI(name, parent, typeof(Text)).GetComponent<Text>();
		}

		/// <summary>
		/// A button with its image (its target graphic, as the editor sets it).
		/// </summary>
		public static Button Button(string name, Transform parent)
		{
			Button button = UI(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
			button.image = button.GetComponent<Image>();
			return button;
		}

		public static Material Material()
		{
			return new Material(Shader.Find("Standard"));
		}

		/// <summary>
		/// Sets a serialized field (or a property) as the scene file would.
		/// </summary>
		public static void Set(object target, string name, object value) => Members.Set(target, name, value);

		public static T Get<T>(object target, string name) => Members.Get<T>(target, name);

		/// <summary>
		/// Calls a method of the program that the scene wires to a button or a message (a private
		/// handler).
		/// </summary>
		public static object Call(object target, string name, params object[] args)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				MethodInfo method = type.GetMethods(Fields | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
				if (method != null)
				{
					try
					{
						return method.Invoke(target, args);
					}
					catch (TargetInvocationException e)
					{
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
				}
			}
			throw new MissingMethodException(target.GetType().Name, name);
		}

		public static void Static(Type type, string name, object value)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null)
			{
				field.SetValue(null, value);
				return;
			}
			type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
		}

		// --- What an activity scene holds -----------------------------------------------------

		/// <summary>
		/// A tablet as its prefab is made (body, canvas, UITablet with its title bar and top UIs),
		/// with the message box popup (8 buttons, title, typed text, picto, notification button)
		/// that the activities show their messages in. Started on the next frame.
		/// </summary>
		protected static TabletBehaviour Tablet(Vector3 position, out TabletMessageBoxPopup messageBox)
		{
			Pool();
			GameObject root = new GameObject("Tablet", typeof(BoxCollider), typeof(DeviceTablet), typeof(TabletBehaviour));
			root.transform.position = position;
			root.GetComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 0.02f);
			TabletBehaviour behaviour = root.GetComponent<TabletBehaviour>();
			GameObject lockScreen = UI("LockScreen", root.transform, typeof(Image));

			GameObject canvasObject = UI("Canvas", root.transform, typeof(Canvas), typeof(BoxCollider), typeof(WorldRaycaster), typeof(InteractiveCanvas));
			canvasObject.transform.localPosition = new Vector3(0, 0, 0.012f);
			canvasObject.transform.localScale = Vector3.one * 0.0003f;
			((RectTransform)canvasObject.transform).sizeDelta = new Vector2(1000, 600);
			canvasObject.GetComponent<BoxCollider>().size = new Vector3(1000, 600, 10);

			GameObject uiObject = UI("UITablet", canvasObject.transform, typeof(AudioSource), typeof(UITablet));
			UITablet ui = uiObject.GetComponent<UITablet>();
			Set(ui, "_audioSource", uiObject.GetComponent<AudioSource>());
			UITopUIs topUIs = UI("TopUIs", uiObject.transform, typeof(UITopUIs)).GetComponent<UITopUIs>();
			Set(topUIs, "_tabletBehaviour", behaviour);
			UITopTitleBar titleBar = UI("TitleBar", uiObject.transform, typeof(UITopTitleBar)).GetComponent<UITopTitleBar>();
			titleBar.backButton = Button("Back", titleBar.transform).gameObject;
			Set(titleBar, "_homeButton", Button("Home", titleBar.transform).gameObject);
			titleBar.titleText = Text("Title", titleBar.transform);
			titleBar.dateText = Text("Date", titleBar.transform);
			ui.topUIs = topUIs;
			ui.uiTopTitleBar = titleBar;
			ui.applicationParent = (RectTransform)UI("Applications", uiObject.transform).transform;
			ui.homeMenuParent = (RectTransform)UI("HomeMenu", uiObject.transform).transform;
			behaviour.ui = ui;
			behaviour.lockScreen = lockScreen;

			GameObject box = UI("MessageBox", topUIs.transform, typeof(TabletMessageBoxPopup));
			messageBox = box.GetComponent<TabletMessageBoxPopup>();
			Set(messageBox.data, "name", "MessageBox");
			foreach (string button in new[] { "_abort", "_cancel", "_ignore", "_no", "_ok", "_retry", "_yes", "_close" })
				Set(messageBox, button, Button(button, box.transform));
			Set(messageBox, "_title", UI("Title", box.transform, typeof(TextMeshProUGUI_Wrapper)).transform);
			UIGhostedText ghosted = UI("Text", box.transform, typeof(TextMeshProUGUI_Wrapper), typeof(UIGhostedText)).GetComponent<UIGhostedText>();
			ghosted.textMesh = ghosted.GetComponent<TextMeshProUGUI_Wrapper>();
			messageBox.ghostedText = ghosted;
			Set(messageBox, "_picto", UI("Picto", box.transform, typeof(Image)).GetComponent<Image>());
			Set(messageBox, "_notificationButton", UI("Notification", box.transform));
			return behaviour;
		}

		/// <summary>
		/// What a scene's pool holds for the tablet and the snapping options: the click delay
		/// gauge and the visual target; and the SnappingOptions, with the snapping objects placed
		/// in the scene given.
		/// </summary>
		protected static void Pool(params GameObject[] sceneObjects)
		{
			if (SnappingOptions.instance != null)
				return;
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			PrefabPool pool = new GameObject("Pools").AddComponent<PrefabPool>();
			GameObject clickDelay = Child("ClickDelay", prefabs.transform);
			ClickDelay delay = clickDelay.AddComponent<ClickDelay>();
			Set(delay, "_image", UI("Image", clickDelay.transform, typeof(Image)).GetComponent<Image>());
			Set(delay, "_icon", UI("Icon", clickDelay.transform, typeof(Image)).GetComponent<Image>());
			pool.items.Add(clickDelay);
			GameObject visualTarget = Child("VisualTarget", prefabs.transform);
			Child("Mark", visualTarget.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Material();
			visualTarget.AddComponent<VisualTarget>();
			pool.items.Add(visualTarget);
			new GameObject("Sounds", typeof(SoundEntityManager));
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
			settings.customPermissions = new SnappingPermissionSettings.PermissionData[0];
			permissions.settings = settings;
			SnappingOptions options = go.AddComponent<SnappingOptions>();
			options.permissionsManager = permissions;
			Set(options, "_sceneObjectsCache", sceneObjects);
			go.SetActive(true);
		}

		/// <summary>
		/// A movable box (MovingObject) of 20 cm at position, that the user can take and let go.
		/// </summary>
		protected static GameObject Movable(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			go.transform.position = position;
			go.transform.localScale = Vector3.one * 0.2f;
			var vertices = new List<Vector3>();
			for (int x = -1; x <= 1; x += 2)
				for (int y = -1; y <= 1; y += 2)
					for (int z = -1; z <= 1; z += 2)
						vertices.Add(new Vector3(x, y, z) * 0.5f);
			Mesh mesh = new Mesh();
			mesh.vertices = vertices.ToArray();
			mesh.normals = vertices.Select(v => v.normalized).ToArray();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = Material();
			go.AddComponent<BoxCollider>();
			SnappingSettings settings = go.AddComponent<SnappingSettings>();
			settings.ResetGUID();
			settings.AutoGenerateBottom();
			settings.bounds[0].permissionHashes = new[] { 2 };
			go.AddComponent<MovingObject>();
			return go;
		}

		/// <summary>
		/// The pointing hand takes a movable object (its Handle button, as the snapping tests do).
		/// </summary>
		protected static void Take(GameObject movable)
		{
			ITargetMoveObject target = movable.GetComponent<ITargetMoveObject>();
			IUserDevice hand = user.rightDevice;
			IControllerInput input = hand.input;
			target.OnPointer(PointerEvent.Enter, hand);
			input.buttonDown.Add(ButtonID.Handle);
			target.OnInteract(hand);
			input.buttonDown.Remove(ButtonID.Handle);
		}

		/// <summary>
		/// A table of 2 x 1 x 2 m centred at (0, 0.5, 2), its top at y = 1, taking movable boxes.
		/// </summary>
		protected static SnappingSurface Table()
		{
			GameObject go = new GameObject("Table", typeof(BoxCollider));
			go.transform.position = new Vector3(0, 0.5f, 2);
			go.GetComponent<BoxCollider>().size = new Vector3(2, 1, 2);
			SnappingSurface surface = go.AddComponent<SnappingSurface>();
			surface.permissions = new[] { 2 };
			return surface;
		}

		/// <summary>
		/// The user goes to a point of the floor (the program's teleport, a short fade).
		/// </summary>
		protected static void MoveTo(Vector3 foot)
		{
			user.TeleportTo(foot, 0.1f);
			PlayerLoop.Step(15);
		}

		/// <summary>
		/// The message box of a tablet in front of the user (1 m ahead, at chest height).
		/// </summary>
		protected static TabletMessageBoxPopup MessageBox()
		{
			TabletMessageBoxPopup messageBox;
			Tablet(new Vector3(0.5f, 1.2f, 1f), out messageBox);
			return messageBox;
		}

		/// <summary>
		/// The message box's shown text and title, and whether it is open.
		/// </summary>
		protected static string Shown(TabletMessageBoxPopup box)
		{
			return box.gameObject.activeInHierarchy ? Get<ITextMeshProUGUI_Wrapper>(box, "_titleWrapper").text + ": " + box.ghostedText.text : null;
		}

		/// <summary>
		/// The navigation mark that leads the user to a step (a mark with a material, a direction
		/// arrow model with one child, the progress dot prefab), built asleep then woken as in a
		/// scene.
		/// </summary>
		protected static NavigationMark Mark()
		{
			GameObject go = new GameObject("NavigationMark");
			go.SetActive(false);
			NavigationMark mark = go.AddComponent<NavigationMark>();
			mark.markObject = Child("Mark", go.transform, typeof(MeshFilter), typeof(MeshRenderer));
			mark.markObject.GetComponent<MeshRenderer>().material = Material();
			GameObject arrow = new GameObject("Arrow");
			Child("Model", arrow.transform, typeof(MeshRenderer));
			Set(mark, "sphereDirectionModel", arrow);
			mark.progressPrefab = new GameObject("Progress", typeof(MeshRenderer));
			mark.progressPrefab.GetComponent<MeshRenderer>().material = Material();
			Child("Halo", mark.progressPrefab.transform, typeof(MeshRenderer));
			go.SetActive(true);
			return mark;
		}

		/// <summary>
		/// The settings screen of the activities (asleep until the manager starts): the canvas with
		/// its ActivityUsersManager (user name, login and logout buttons, the account creation
		/// panel), the two section headers, the screen root, the details screen (one row per
		/// activity from its item prefab), the file browser, the login and the message box. The
		/// settings panels given are added to it.
		/// </summary>
		protected static UISettingsCanvas SettingsCanvas(params UISettingsBase[] uis)
		{
			GameObject go = new GameObject("SettingsCanvas", typeof(RectTransform));
			go.SetActive(false);
			go.AddComponent<Canvas>();
			UISettingsCanvas canvas = go.AddComponent<UISettingsCanvas>();
			ActivityUsersManager users = go.AddComponent<ActivityUsersManager>();
			GameObject creation = Off("AccountCreation", null, typeof(UIWindow), typeof(UIActivityUserAccountCreation));
			foreach (string field in new[] { "_login", "_psswd", "_psswdConfirm", "_firstName", "_lastName", "_email" })
				Set(creation.GetComponent<UIActivityUserAccountCreation>(), field, UI(field, creation.transform, typeof(InputField)).GetComponent<InputField>());
			Set(creation.GetComponent<UIActivityUserAccountCreation>(), "_wrongInfoText", Text("Wrong", creation.transform));
			Set(users, "_accountCreationUI", creation.GetComponent<UIActivityUserAccountCreation>());
			Set(users, "_currentUserText", Text("CurrentUser", go.transform));
			Set(users, "_loginBtn", UI("LoginButton", go.transform));
			Set(users, "_logoutLayout", UI("Logout", go.transform));
			Transform section = UI("Sections", go.transform).transform;
			Set(canvas, "_activitiesSettingsSection", UI("ActivitiesHeader", section).transform);
			Set(canvas, "_otherSection", UI("OtherHeader", section).transform);
			GameObject buttonPrefab = UI("SettingsButton", Off("SettingsPrefabs", null).transform, typeof(Image), typeof(Button));
			UI("Icon", buttonPrefab.transform, typeof(Image));
			Text("Label", buttonPrefab.transform);
			Set(canvas, "_showUISettingsButtonPrefab", buttonPrefab);
			Set(canvas, "_uiScreen", UI("Screen", UI("ScreenCanvas", go.transform).transform).transform);

			// The details screen is open when the canvas starts (its rows are found among its active
			// children); the row prefab is a live object, as a prefab asset would be.
			UIActivityDetailsScreen details = UI("Details", null, typeof(UIWindow), typeof(UIActivityDetailsScreen)).GetComponent<UIActivityDetailsScreen>();
			GameObject item = UI("DetailsItem", null, typeof(UIActivityDetailsItem));
			UIActivityDetailsItem row = item.GetComponent<UIActivityDetailsItem>();
			Set(row, "_activityName", Text("Activity", item.transform));
			Set(row, "_activitySettingsName", Text("Name", item.transform));
			Set(row, "_settingsPath", Text("Path", item.transform));
			Set(row, "_settingsDate", Text("Date", item.transform));
			Set(row, "_settingsAuthor", Text("Author", item.transform));
			Set(row, "_subContent", (RectTransform)UI("Sub", item.transform).transform);
			Button("Foldout", item.transform);
			Set(details, "_itemPrefab", item);
			Set(details, "_content", UI("Content", details.transform, typeof(VerticalLayoutGroup)).transform);
			Set(canvas, "_detailsScreen", details);

			Set(canvas, "_browser", Off("Browser", null, typeof(UIWindow), typeof(UIAdvancedFileBrowser)).GetComponent<UIAdvancedFileBrowser>());
			GameObject login = Off("Login", null, typeof(UIWindow), typeof(UILogin));
			Set(login.GetComponent<UILogin>(), "_login", UI("Login", login.transform, typeof(InputField)).GetComponent<InputField>());
			Set(login.GetComponent<UILogin>(), "_password", UI("Password", login.transform, typeof(InputField)).GetComponent<InputField>());
			Set(login.GetComponent<UILogin>(), "_wrongInfoText", Text("Wrong", login.transform));
			GameObject keep = UI("KeepSession", login.transform, typeof(Image), typeof(UISliderButton));
			UI("Knob", keep.transform, typeof(Image));
			Set(login.GetComponent<UILogin>(), "_keepSessionActive", keep.GetComponent<UISliderButton>());
			Set(canvas, "_login", login.GetComponent<UILogin>());
			Set(canvas, "_messageBox", DialogBox());
			// The row of a settings file: its button with the name, a spacer, the information,
			// delete and reset buttons, the "active" slider.
			GameObject file = UI("FileRow", Off("FilePrefabs", null).transform);
			Text("Name", Button("File", file.transform).transform);
			UI("Spacer", file.transform);
			Transform actions = UI("Actions", file.transform).transform;
			Button("Info", actions);
			Button("Delete", actions);
			Button("Reset", actions);
			UI("Knob", UI("Active", file.transform, typeof(Image), typeof(UISliderButton)).transform, typeof(Image));
			Set(canvas, "_fileButtonPrefab", file);
			Set(canvas, "_uis", uis);
			go.SetActive(true);
			return canvas;
		}

		/// <summary>
		/// The advanced file browser window, as the scene starts it (it lists the drives at its
		/// start, then is closed until a caller opens it): its scroll list, path label, the folder, file
		/// and drive row prefabs (a button with a label), the name field of the save mode and OK.
		/// </summary>
		protected static UIAdvancedFileBrowser Browser()
		{
			GameObject go = Off("FileBrowser", null, typeof(UIWindow));
			UIAdvancedFileBrowser browser = go.AddComponent<UIAdvancedFileBrowser>();
			browser.m_scrollRect = UI("Scroll", go.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
			browser.content = (RectTransform)UI("Content", browser.m_scrollRect.transform).transform;
			browser.displayPath = Text("Path", go.transform);
			GameObject rows = Off("Rows", null);
			browser.folderPrefab = Row("Folder", rows.transform);
			browser.filePrefab = Row("File", rows.transform);
			browser.drivePrefab = Row("Drive", rows.transform);
			browser.drivesContent = UI("Drives", go.transform).transform;
			browser.inputField = UI("Input", go.transform, typeof(InputField)).GetComponent<InputField>();
			browser.saveFileName = UI("Name", UI("SaveRow", go.transform).transform, typeof(InputField)).GetComponent<InputField>();
			browser.okButton = Button("OK", go.transform);
			go.SetActive(true);
			PlayerLoop.Step();
			go.GetComponent<UIWindow>().Hide();
			return browser;
		}

		static GameObject Row(string name, Transform prefabs)
		{
			GameObject row = UI(name, prefabs);
			Text(name, Button("Button", row.transform).transform);
			return row;
		}

		/// <summary>
		/// The user picks a file in the open browser: goes to its folder, clicks its row, then OK.
		/// </summary>
		protected static void Pick(UIAdvancedFileBrowser browser, string file)
		{
			browser.path = Path.GetDirectoryName(file);
			Button row = browser.content.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == Path.GetFileName(file));
			row.onClick.Invoke();
			browser.GetComponent<UIWindow>().Hide(true);
		}

		/// <summary>
		/// The off-screen capture (AutoScreenshot) with its camera.
		/// </summary>
		protected static AutoScreenshot Screenshot()
		{
			GameObject capture = new GameObject("Capture");
			capture.SetActive(false);
			Camera camera = Child("Camera", capture.transform, typeof(Camera)).GetComponent<Camera>();
			AutoScreenshot screenshot = capture.AddComponent<AutoScreenshot>();
			screenshot.renderCamera = camera;
			capture.SetActive(true);
			return screenshot;
		}

		/// <summary>
		/// The player path recorder with its replay (the replay window and its controls: title,
		/// area and time labels, the time slider, play/pause picture, the end warning with its
		/// reboot button, the line of the path, the top-down capture camera) and a file browser.
		/// </summary>
		protected static PlayerPath PathRecorder()
		{
			// The operator's screen, with its header where the replay's menu entry goes.
			GameObject screen = UI("OperatorScreen", null, typeof(UIScreen));
			UI("Header", screen.transform);
			GameObject go = new GameObject("PlayerPath");
			go.SetActive(false);
			PlayerPath recorder = go.AddComponent<PlayerPath>();
			recorder.fileBrowser = Browser();
			GameObject replayObject = Child("Replay", go.transform, typeof(LineRenderer));
			PlayerPathReplay replay = replayObject.AddComponent<PlayerPathReplay>();
			recorder.replay = replay;
			replay.playerUI = UI("ReplayWindow", null, typeof(UIWindow)).GetComponent<UIWindow>();
			Transform ui = replay.playerUI.transform;
			replay.uiMenuEntry = UI("MenuEntry", null).transform;
			replay.uiMenuEntryLoadFile = Button("Load", replay.uiMenuEntry);
			replay.uiPlaymodeWarning = UI("PlaymodeWarning", replay.uiMenuEntry);
			replay.uiPlaymodeWarning.SetActive(false);
			replay.titleText = Text("Title", ui);
			replay.areaText = Text("Area", ui);
			replay.timeText = Text("Time", ui);
			replay.fileInfoButton = Button("FileInfo", ui);
			replay.playPauseImage = UI("PlayPause", ui, typeof(Image)).GetComponent<Image>();
			GameObject slider = UI("Slider", ui, typeof(Slider));
			replay.timeSlider = slider.AddComponent<UIAdvancedSlider>();
			Set(replay.timeSlider, "_slider", slider.GetComponent<Slider>());
			Set(replay.timeSlider, "_previewObject", UI("Preview", slider.transform).transform);
			replay.endWarning = UI("EndWarning", ui);
			Text("Message", replay.endWarning.transform);
			Transform buttons = UI("Buttons", replay.endWarning.transform).transform;
			Button("Ok", buttons);
			Button("Reboot", buttons);
			replay.hideObject = UI("Hide", ui);
			replay.teleportationCirclePrefab = Off("Circle", null);
			replay.tpCirclesContent = Child("Circles", null).transform;
			replay.autoScreenshot = Screenshot();
			return recorder;
		}

		/// <summary>
		/// The settings screen's message box (title, message, OK/Cancel/Yes/No), awake and closed.
		/// </summary>
		static UIMessageBox DialogBox()
		{
			GameObject go = Off("MessageBox", null);
			UIMessageBox box = go.AddComponent<UIMessageBox>();
			box.title = Text("Title", go.transform);
			box.message = Text("Message", go.transform);
			box.ok = Button("OK", go.transform);
			box.cancel = Button("Cancel", go.transform);
			box.yes = Button("Yes", go.transform);
			box.no = Button("No", go.transform);
			go.SetActive(true);
			box.Hide();
			return box;
		}

		/// <summary>
		/// An activity manager with the activities and settings canvas given (asleep: the test adds
		/// what else it needs, then wakes it).
		/// </summary>
		protected static ActivityManager Manager(UISettingsCanvas canvas, params ActivityBase[] list)
		{
			GameObject go = new GameObject("ActivityManager");
			go.SetActive(false);
			ActivityManager manager = go.AddComponent<ActivityManager>();
			Set(manager, "_activities", list);
			Set(manager, "_settingsCanvas", canvas);
			manager.mainAreas = new AreaManager[0];
			return manager;
		}

		/// <summary>
		/// An area manager (woken) with box areas: name, centre, size.
		/// </summary>
		protected static AreaManager Areas(string managerName, params object[] areas)
		{
			GameObject go = new GameObject(managerName);
			go.SetActive(false);
			AreaManager manager = go.AddComponent<AreaManager>();
			manager.managerName = managerName;
			var list = new List<CubicArea>();
			for (int i = 0; i < areas.Length; i += 3)
			{
				CubicArea area = new CubicArea((Vector3)areas[i + 1], Vector3.zero, (Vector3)areas[i + 2], false, null);
				area.name = (string)areas[i];
				area.CalculateHash();
				list.Add(area);
			}
			manager.areas = list.ToArray();
			go.SetActive(true);
			return manager;
		}

		/// <summary>
		/// The anomaly search activity of a scene (asleep), with the ID it is launched by.
		/// </summary>
		protected static ErrorActivity Anomalies(ID id = ID.Activity01)
		{
			GameObject go = new GameObject("ErrorActivity");
			go.SetActive(false);
			ErrorActivity activity = go.AddComponent<ErrorActivity>();
			Set(activity, "_activityID", id);
			activity.customSkills = new Skill.MonoSkill[0];
			return activity;
		}

		/// <summary>
		/// An anomaly of the scene: a spot (the parent that the activity shows or hides) holding
		/// the element (a 40 cm box collider) at position, with its data, family and picture.
		/// </summary>
		protected static ErrorElement Anomaly(string name, Vector3 position, string family = "Sol", GameObject defaultObject = null)
		{
			GameObject spot = new GameObject(name + "Spot");
			GameObject go = Child(name, spot.transform, typeof(BoxCollider));
			go.transform.position = position;
			go.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
			ErrorElement element = go.AddComponent<ErrorElement>();
			Texture2D texture = new Texture2D(8, 4);
			texture.SetPixels(Enumerable.Repeat(Color.red, 32).ToArray());
			element.errorData = new ErrorData
			{
				name = name,
				description = name + " à signaler",
				familyData = new FamilyData(family, family),
				sprite = Sprite.Create(texture, new Rect(0, 0, 8, 4), Vector2.zero),
				defaultObject = defaultObject,
			};
			return element;
		}

		/// <summary>
		/// The scene's list of anomalies (ErrorElementsManager), woken.
		/// </summary>
		protected static ErrorElementsManager Elements(params ErrorElement[] elements)
		{
			GameObject go = new GameObject("ErrorElements");
			go.SetActive(false);
			ErrorElementsManager manager = go.AddComponent<ErrorElementsManager>();
			manager.data = elements;
			go.SetActive(true);
			return manager;
		}

		/// <summary>
		/// Writes the settings file of an activity under the activities folder (relative path,
		/// .json or .activity) and makes it the active one of its type in activities.json.
		/// </summary>
		protected static string Settings(ActivitySettingsBase settings, string relative)
		{
			string path = Path.Combine(activities, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			settings.Serialize(path);
			File.WriteAllText(Path.Combine(activities, "activities.json"), "{ \"" + settings.type + "\": \"" + relative + "\" }");
			return path;
		}

		/// <summary>
		/// Anomaly search settings: the elements asked (all random, or the ones given), markable by
		/// the user with the trigger.
		/// </summary>
		protected static ErrorActivitySettings AnomalySettings(int random, params ErrorElement[] selected)
		{
			var settings = new ErrorActivitySettings();
			settings.SetDefaultBaseData(ErrorActivity.TYPE);
			settings.isRandom = selected.Length == 0;
			settings.randomQuantity = random;
			settings.selectedElements = selected.Select(e => e.errorData).ToList();
			settings.canBeSelectedByTheUser = true;
			return settings;
		}
	}
}
