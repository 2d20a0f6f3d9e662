/*
 * Drives the anomaly-search settings panel end to end inside the shared activity test world. Panel
 * and Anomalies3 build, in code, the UI hierarchy and the anomaly manager the panel uses, and they
 * write private fields by name through Set. Each test opens the settings canvas, passes the login
 * with the admin account, and asks the panel for a new file. The first test follows that file to
 * disk, edits fields through the widgets a user touches, saves, and reads the JSON back. The
 * second test checks that a file row whose Delete and Reset entries have no Button still lists the
 * new file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.Activity.Users;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J14: the settings editor of the anomaly search, opened from its button of the settings
	/// screen through the login: a new file in the user's folder, its fields edited and saved.
	/// </summary>
	public class SettingsEditorTests : ActivityTest
	{
		/// <summary>
		/// Builds a slider as an Image plus a UISliderButton with one Knob image child, and returns
		/// the component so that callers can pass it to Set or press it directly.
		/// </summary>
		static UISliderButton Slider(string name, Transform parent)
		{
			GameObject go = UI(name, parent, typeof(Image), typeof(UISliderButton));
			UI("Knob", go.transform, typeof(Image));
			return go.GetComponent<UISliderButton>();
		}

		static InputField Field(string name, Transform parent)
		{
			return UI(name, parent, typeof(InputField)).GetComponent<InputField>();
		}

		static UITimeInput Time(string name, Transform parent)
		{
			GameObject go = UI(name, parent);
			// The object stays inactive while UITimeInput is added and its minutes and seconds
			// fields are set, so Unity's Awake and OnEnable for the component, which wait for
			// activation, already find both fields.
			go.SetActive(false);
			UITimeInput input = go.AddComponent<UITimeInput>();
			Set(input, "_minutes", Field("Minutes", go.transform));
			Set(input, "_seconds", Field("Seconds", go.transform));
			go.SetActive(true);
			return input;
		}

		/// <summary>
		/// The anomaly search's settings panel: the file list (tabs "My files" and "Common"), the
		/// common fields (name, directions, tutorial, level stars, time limits), the anomaly
		/// fields (random, quantity, help, validation, click delay) and the anomalies by family.
		/// </summary>
		static UIErrorActivitySettings Panel(ErrorElementsManager elements)
		{
			GameObject go = UI("AnomaliesSettings", null, typeof(UIWindow));
			// The root stays inactive for the whole build, and Panel never activates it, so the
			// panel's own components start only once something activates the window.
			go.SetActive(false);
			UIErrorActivitySettings panel = go.AddComponent<UIErrorActivitySettings>();
			panel.fileType = FileType.JSON;
			panel.leftPanel = UI("Files", go.transform, typeof(UISettingsLeftPanel)).GetComponent<UISettingsLeftPanel>();
			Set(panel.leftPanel, "_myFilesButton", UI("MyFiles", panel.leftPanel.transform, typeof(Image)).GetComponent<Image>());
			Image common = UI("Common", panel.leftPanel.transform, typeof(Image)).GetComponent<Image>();
			// The Common tab is tinted grey while the My files tab keeps its default colour, so
			// the two tab images start out different.
			common.color = Color.grey;
			Set(panel.leftPanel, "_commonButton", common);
			Set(panel.leftPanel, "_filesContent", (RectTransform)UI("Content", panel.leftPanel.transform).transform);
			Set(panel, "_details", UI("Details", go.transform));
			Set(panel, "_savedText", Text("Saved", go.transform));

			Transform basics = UI("Basics", go.transform).transform;
			basics.gameObject.SetActive(false);
			UIBasicActivitySettings basic = basics.gameObject.AddComponent<UIBasicActivitySettings>();
			Set(basic, "_activityName", Field("Name", basics));
			GameObject directions = UI("Directions", basics, typeof(TMPro.TMP_InputField), typeof(TextMeshProInputField_Wrapper));
			// The directions box is a TextMeshPro input with a wrapper, and its textViewport is
			// assigned by hand. The settings field stores its transform, which the J14 test goes
			// back through to set the text.
			directions.GetComponent<TMPro.TMP_InputField>().textViewport = (RectTransform)UI("Viewport", directions.transform, typeof(Image)).transform;
			Set(basic, "_activityDirections", directions.transform);
			Set(basic, "_useTutorial", Slider("Tutorial", basics));
			Set(basic, "_autoDirections", Slider("AutoDirections", basics));
			Set(basic, "_hideObject", UI("Hide", basics));
			Set(basic, "_useTimeSlider", Slider("UseTime", basics));
			Set(basic, "_timeLimitParameters", UI("TimeParameters", basics));
			Set(basic, "_baseTime", Time("BaseTime", basics));
			Set(basic, "_firstWarning", Time("FirstWarning", basics));
			Set(basic, "_additionalTime", Time("AdditionalTime", basics));
			UILevelStars stars = UI("Stars", basics).AddComponent<UILevelStars>();
			// Three star buttons, each with a Check image child and a UIAdvancedButton pointing at
			// its own Button.
			stars.stars = Enumerable.Range(1, 3).Select(i =>
			{
				GameObject star = UI("Star" + i, stars.transform, typeof(Image), typeof(Button));
				UI("Check", star.transform, typeof(Image));
				UIAdvancedButton button = star.AddComponent<UIAdvancedButton>();
				button.button = star.GetComponent<Button>();
				return button;
			}).ToArray();
			// Activated only after every field of UIBasicActivitySettings and the stars are set,
			// for the same reason as in Time.
			basics.gameObject.SetActive(true);
			panel.basicActivitySettings = basic;

			// The four option toggles are plain sliders set by field name. J14 later presses the
			// random and validation ones and leaves the help one untouched.
			foreach (string slider in new[] { "_randomSlider", "_useHelpSlider", "_userValidationSlider", "_userClickDelaySlider" })
				Set(panel, slider, Slider(slider, go.transform));
			Set(panel, "_randomQuantityLabel", Text("QuantityLabel", go.transform));
			Set(panel, "_randomQuantity", Field("Quantity", go.transform));

			// The anomalies by family: one button per family, the pooled anomaly rows.
			GameObject selector = UI("Anomalies", go.transform);
			selector.SetActive(false);
			UIErrorElements errors = selector.AddComponent<UIErrorElements>();
			errors.errorElementsManager = elements;
			errors.familyContent = UI("Families", selector.transform).transform;
			// One family button per key of elements.familyData, tagged with that key as
			// familyDataHash, so the manager's data must already be filled when Panel is called.
			foreach (int hash in elements.familyData.Keys)
			{
				GameObject family = UI("Family" + hash, errors.familyContent, typeof(Image), typeof(Button));
				family.AddComponent<MonoErrorFamilyData>().familyDataHash = hash;
				family.AddComponent<UIAdvancedButton>().button = family.GetComponent<Button>();
			}
			errors.familyNamePanel = UI("FamilyName", selector.transform);
			errors.familyNameText = Text("Text", errors.familyNamePanel.transform);
			Set(errors, "_selectedFamilyContour", (RectTransform)UI("Contour", selector.transform).transform);
			errors.elementsContent = UI("Rows", selector.transform).transform;
			Set(errors, "hidePanel", UI("HidePanel", selector.transform));
			selector.SetActive(true);
			Set(panel, "_errorElements", errors);
			return panel;
		}

		/// <summary>
		/// The anomalies of the scene, with the row prefab of the settings' anomaly list (a
		/// slider, the name, the random picture).
		/// </summary>
		static ErrorElementsManager Anomalies3()
		{
			// Three anomalies at distinct positions, and the last two share the same third
			// argument, "Sol".
			ErrorElement[] list = { Anomaly("Fuite", new Vector3(-1, 1, 3), "Machines"), Anomaly("Fissure", new Vector3(1, 1, 3), "Sol"), Anomaly("Flaque", new Vector3(0, 1, 4), "Sol") };
			GameObject go = new GameObject("ErrorElements");
			// The manager stays inactive until its data, row prefab and pool are all set, then it
			// is activated at the end.
			go.SetActive(false);
			ErrorElementsManager manager = go.AddComponent<ErrorElementsManager>();
			manager.data = list;
			// The row template hangs under an inactive holder from Off, so the template itself
			// never runs. Its children are a slider, a Name text and a Random image.
			GameObject row = UI("Row", Off("RowPrefab", null).transform, typeof(Image), typeof(Button));
			row.AddComponent<UIAdvancedButton>().button = row.GetComponent<Button>();
			Slider("Slider", row.transform);
			Text("Name", row.transform);
			UI("Random", row.transform, typeof(Image));
			manager.errorElementTogglePrefab = row;
			manager.errorElementTogglesContent = UI("Pool", go.transform).transform;
			go.SetActive(true);
			return manager;
		}

		[Fact]
		public void J14_ANewFileIsCreatedInTheUsersFolderEditedSavedAndMadeActive()
		{
			// Built first, because Panel reads its family keys to make the family buttons.
			ErrorElementsManager elements = Anomalies3();
			UIErrorActivitySettings panel = Panel(elements);
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			UISettingsCanvas canvas = SettingsCanvas(panel);
			Manager(canvas, activity).gameObject.SetActive(true);
			PlayerLoop.Step(2);

			// The settings screen has the panel's button; it asks for the login first.
			Button open = canvas.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>() != null && b.GetComponentInChildren<Text>().text == "Recherche d'anomalies");
			// The open button is found by its label text among all buttons of the canvas, and
			// Single fails the test if none or several match.
			open.onClick.Invoke();
			UILogin login = Get<UILogin>(canvas, "_login");
			Assert.True(login.GetComponent<UIWindow>().visible);
			// With these credentials, OK must leave the panel's window visible, as the next assert
			// requires.
			Get<InputField>(login, "_login").text = "admin";
			Get<InputField>(login, "_password").text = "root";
			login.OK();
			Assert.True(panel.GetComponent<UIWindow>().visible);

			// OnClickNew writes the new settings file at once, before any save. The asserts below
			// check the file, the folder marker and the activities.json entry.
			panel.OnClickNew();

			string folder = Path.Combine(activities, "Default_Administrator", "ErrorActivities");
			string file = Path.Combine(folder, "visit_0.json");
			Assert.True(File.Exists(file));
			Assert.True(File.Exists(Path.Combine(folder, ".activityFolder")));
			JSONNode list = JSONNode.Parse(File.ReadAllText(Path.Combine(activities, "activities.json")));
			// activities.json maps the activity type to the file path relative to the activities
			// library, and the expected path uses forward slashes.
			Assert.Equal("Default_Administrator/ErrorActivities/visit_0.json", (string)list[ErrorActivity.TYPE]);
			Assert.Equal(ActivityConfiguration.settings.settingsFileName, Get<InputField>(panel.basicActivitySettings, "_activityName").text);

			// The trainer edits it: a name, directions, random with 2 anomalies, validation by the trainee.
			UIInput.Type(Get<InputField>(panel.basicActivitySettings, "_activityName"), " du mardi");
			Get<Transform>(panel.basicActivitySettings, "_activityDirections").GetComponent<TMPro.TMP_InputField>().text = "Deux anomalies";
			// OnPointerDown with no event data flips a slider. Only random and trainee validation
			// are turned on here, so useHelp must stay false in the saved file.
			Get<UISliderButton>(panel, "_randomSlider").OnPointerDown(null);
			Get<InputField>(panel, "_randomQuantity").text = "2";
			Get<UISliderButton>(panel, "_userValidationSlider").OnPointerDown(null);
			panel.Save();

			ErrorActivitySettings saved = (ErrorActivitySettings)BaseFile.DeserializeBase(file);
			Assert.Equal(ActivityConfiguration.settings.settingsFileName + " du mardi", saved.fileName);
			Assert.Equal("Deux anomalies", saved.settingsDirections);
			Assert.True(saved.isRandom);
			Assert.Equal(2, saved.randomQuantity);
			Assert.True(saved.canBeSelectedByTheUser);
			Assert.False(saved.useHelp);
			// After the save, the header no longer marks a first creation. The last author and the
			// creation author are expected to differ: "Default" against "Default Administrator".
			Assert.False(saved.header.firstCreation);
			Assert.Equal("Default", saved.header.lastAuthor);
			Assert.Equal("Default Administrator", saved.header.creationAuthor);
		}

		[Fact]
		public void J14_AFileRowWithoutDeleteOrResetButtonIsListed()
		{
			UIErrorActivitySettings panel = Panel(Anomalies3());
			ErrorActivity activity = Anomalies();
			activity.gameObject.SetActive(true);
			UISettingsCanvas canvas = SettingsCanvas(panel);
			// The row of a settings file whose actions hold only the information button.
			GameObject row = UI("FileRow", Off("FilePrefabs", null).transform);
			Text("Name", Button("File", row.transform).transform);
			UI("Spacer", row.transform);
			Transform actions = UI("Actions", row.transform).transform;
			Button("Info", actions);
			// Delete and Reset are bare objects without a Button component, so only Info in
			// Actions is a button, and listing must still succeed.
			UI("Delete", actions);
			UI("Reset", actions);
			UI("Knob", UI("Active", row.transform, typeof(Image), typeof(UISliderButton)).transform, typeof(Image));
			Set(canvas, "_fileButtonPrefab", row);
			Manager(canvas, activity).gameObject.SetActive(true);
			PlayerLoop.Step(2);
			UILogin login = Get<UILogin>(canvas, "_login");
			// Here the login is shown directly for the panel's window instead of through the
			// canvas's open button.
			login.Show(panel.GetComponent<UIWindow>());
			Get<InputField>(login, "_login").text = "admin";
			Get<InputField>(login, "_password").text = "root";
			login.OK();

			panel.OnClickNew();

			// Single fails unless the files list holds exactly one Text. The only Text in the row
			// is the Name text under the File button, so it must be the new file's name.
			Text name = Get<RectTransform>(panel.leftPanel, "_filesContent").GetComponentsInChildren<Text>().Single();
			Assert.Equal(ActivityConfiguration.settings.settingsFileName, name.text);
		}
	}
}
