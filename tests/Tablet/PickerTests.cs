/*
 * Drives the tablet's objects picker and tools picker through a TabletScene. Each test calls
 * Start, builds an application with the helpers below and steps one frame so UITablet.Start can
 * initialise it. It then puts the tablet in one hand, opens the application from the first home
 * button and clicks an element. The assertions read which device the other hand of
 * TabletScene.user now holds, and where the chosen object or tool sits. The category panel's
 * private fields are filled by reflection through TabletScene.Set, so each string must match a
 * field name of ApplicationCategoryData.
 */
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Jobs B5 and B6: the objects picker and the tools picker of the tablet put the object or
	/// tool of the button clicked into the hand that does not hold the tablet.
	/// </summary>
	public class PickerTests
	{
		// --- Objects picker -----------------------------------------------------------------------

		static TabletObjectsPickerApplication Objects(TabletScene tablet)
		{
			// AddApplication also puts this application's home button under homeMenu; with one
			// application per test that button is child 0, the one the tests invoke to open the
			// picker.
			var app = tablet.AddApplication<TabletObjectsPickerApplication>("Objets");
			// Elements are created under pool; the tests show the picker moving those of the
			// current category under content and leaving the others in pool.
			app.pool = TabletScene.UI("Pool", app.transform).transform;
			app.content = TabletScene.UI("Content", app.transform).transform;
			app.previewParent = TabletScene.Child("Preview", app.transform).transform;
			app.spherePreview = TabletScene.Child("Sphere", app.transform).transform;
			app.showPreview = false;
			var categories = TabletScene.UI("Categories", app.transform, typeof(ApplicationCategoryData)).GetComponent<ApplicationCategoryData>();
			// Shifted 400 units left of the application, where the 80 x 60 element buttons sit at
			// their default (0, 0), so a click aimed at an element does not fall on a category
			// button.
			categories.transform.localPosition = new Vector3(-400, 0, 0);
			Transform strip = TabletScene.UI("Strip", categories.transform).transform;
			// The strip is the parent of every category button; the category test reads it back
			// through Get to add its own category there.
			TabletScene.Set(categories, "_categoryContent", strip);
			// The default category's button sits in the strip too; elements with no
			// linkedCategory, such as the crate in the category test, are the ones shown when it
			// is chosen.
			categories.defaultCategory = Category("Autres", strip);
			TabletScene.Set(categories, "_categoryScrollBar", TabletScene.UI("Scroll", categories.transform, typeof(Scrollbar)).GetComponent<Scrollbar>());
			TabletScene.Set(categories, "_categoryNamePanel", TabletScene.UI("NamePanel", categories.transform));
			TabletScene.Set(categories, "_categoryNameText", TabletScene.Text("Name", categories.transform));
			TabletScene.Set(categories, "_upButton", Category("Up", categories.transform));
			TabletScene.Set(categories, "_downButton", Category("Down", categories.transform));
			TabletScene.Set(categories, "_selectedCategoryTransform", TabletScene.UI("Selected", categories.transform).transform);
			app.categoryData = categories;
			return app;
		}

		/// <summary>
		/// Wraps a plain 80 x 60 Button in a UIAdvancedButton that refers back to it, the shape
		/// every category and arrow button takes here.
		/// </summary>
		static UIAdvancedButton Category(string name, Transform parent)
		{
			Button button = TabletScene.Button(name, parent);
			var advanced = button.gameObject.AddComponent<UIAdvancedButton>();
			advanced.button = button;
			return advanced;
		}

		/// <summary>
		/// The children keep a fixed order: the Icon image is child 0 and the Label text child 1,
		/// which B5 reads to get the name the picker wrote; objectTransform is what ends up in the
		/// hand.
		/// </summary>
		static ObjectPickerElement Element(TabletObjectsPickerApplication app, Transform target)
		{
			Button button = TabletScene.Button("Element", app.pool);
			TabletScene.UI("Icon", button.transform, typeof(Image));
			TabletScene.Text("Label", button.transform);
			var element = button.gameObject.AddComponent<ObjectPickerElement>();
			element.objectTransform = target;
			return element;
		}

		/// <summary>
		/// The user's click on the element (the category panel stands apart, on the left).
		/// </summary>
		static void Click(ObjectPickerElement element)
		{
			TabletScene.Click(element);
		}

		[Fact]
		public void B5_AClickOnAnObjectPutsItInTheFreeHand()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletObjectsPickerApplication app = Objects(tablet);
			MovingObject crate = Tools.Crate(new Vector3(2, 0.2f, 3));
			ObjectPickerElement element = Element(app, crate.transform);
			// This frame runs the tablet's Start; the label and parent checks below depend on it.
			PlayerLoop.Step();
			// Tablet in the left hand, so the free hand checked at the end is the right one.
			tablet.Hold(Side.Left);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();
			// Child 1 is the Label made by Element, filled by the picker with the crate's name.
			Assert.Equal("Crate", element.transform.GetChild(1).GetComponent<Text>().text);
			Assert.Same(app.content, element.transform.parent);

			Click(element);

			var hand = TabletScene.user.rightDevice as DeviceSnapping;
			Assert.NotNull(hand);
			Assert.Same(crate, hand.selectedTarget);
		}

		[Fact]
		public void AnObjectWithEditableColoursIsTakenAfterItsColourIsChosen()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletObjectsPickerApplication app = Objects(tablet);
			TabletColorPickerPopup popup = Tools.ColorPopup(tablet);
			// In this scene the OK button gets its Hide listener here, so confirming a colour
			// closes the popup.
			popup.okButton.onClick.AddListener(() => popup.Hide());
			ColorableMono chair = Tools.Chair(new Vector3(2, 0.25f, 3), "seat_editable");
			chair.gameObject.AddComponent<SnappingSettings>();
			// This MovingObject is the component the right hand is expected to select at the end.
			chair.gameObject.AddComponent<MovingObject>();
			ObjectPickerElement element = Element(app, chair.transform);
			PlayerLoop.Step();
			tablet.Hold(Side.Left);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();

			// With editable colours the first click only opens the colour popup; the hand is not a
			// DeviceSnapping yet.
			Click(element);
			Assert.True(popup.gameObject.activeSelf);
			Assert.IsNotType<DeviceSnapping>(TabletScene.user.rightDevice);
			// Picks the second colour of the popup; the last checks expect green on the chair's
			// first shared material.
			popup.content.GetChild(1).GetComponent<Button>().onClick.Invoke();
			popup.okButton.onClick.Invoke();
			// The frame after OK is needed before the chair is in the hand.
			PlayerLoop.Step();

			Assert.Same(chair.GetComponent<MovingObject>(), ((DeviceSnapping)TabletScene.user.rightDevice).selectedTarget);
			Assert.Equal(Color.green, chair.GetComponent<MeshRenderer>().sharedMaterials[0].color);
			// Once the object is taken, the top UIs holding the popups are hidden.
			Assert.False(tablet.topUIs.gameObject.activeSelf);
		}

		[Fact]
		public void TheElementsOfACategoryShowWhenItIsChosen()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletObjectsPickerApplication app = Objects(tablet);
			UIAdvancedButton chairs = Category("Chaises", TabletScene.Get<Transform>(app.categoryData, "_categoryContent"));
			chairs.highlightText = "Chaises";
			ObjectPickerElement crate = Element(app, Tools.Crate(new Vector3(2, 0.2f, 3)).transform);
			ObjectPickerElement chair = Element(app, Tools.Crate(new Vector3(3, 0.2f, 3)).transform);
			// Only the chair is linked to the new category; the crate stays unlinked.
			chair.linkedCategory = chairs;
			PlayerLoop.Step();
			// The first category opened is the first of the strip.
			Assert.Same(chairs, app.categoryData.currentCategory);
			Assert.Same(app.content, chair.transform.parent);
			Assert.Same(app.pool, crate.transform.parent);

			// Choosing the default category swaps them: the unlinked crate moves to content and
			// the chair back to pool.
			app.categoryData.defaultCategory.GetComponent<Button>().onClick.Invoke();

			Assert.Same(app.content, crate.transform.parent);
			Assert.Same(app.pool, chair.transform.parent);
		}

		// --- Tools picker -------------------------------------------------------------------------

		static TabletToolsPickerApplication ToolsPicker(TabletScene tablet, DeviceBase device)
		{
			// A single tool button as child 0 of content; ClickTool relies on that index.
			var app = tablet.AddApplication<TabletToolsPickerApplication>("Outils");
			app.content = TabletScene.UI("Content", app.transform).transform;
			Button button = TabletScene.Button("Tool", app.content);
			var element = button.gameObject.AddComponent<ToolPickerElement>();
			element.button = button;
			element.device = device;
			return app;
		}

		static void ClickTool(TabletToolsPickerApplication app)
		{
			app.content.GetChild(0).GetComponent<Button>().onClick.Invoke();
			// The frame after the click is needed before the hand holds the tool.
			PlayerLoop.Step();
		}

		[Fact]
		public void B6_AClickOnAToolPutsItReadyInTheFreeHand()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			DeviceMeasuringTape tape = Tools.MeasuringTape(tablet, new Vector3(3, 1, 3));
			// Cleared so the next check proves the tools picker gives the tape the tablet's top
			// UIs during the first frame.
			tape.uiTopUIs = null;
			TabletToolsPickerApplication app = ToolsPicker(tablet, tape);
			PlayerLoop.Step();
			Assert.Same(tablet.topUIs, tape.uiTopUIs);
			// During that frame the tool is parked at (-50, -50, -50), away from where Tools
			// placed it; the put-back test expects it there again.
			Assert.Equal(-Vector3.one * 50, tape.transform.position);
			tablet.Hold(Side.Left);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();

			ClickTool(app);

			Assert.Same(tape, TabletScene.user.rightDevice);
			// A taken tape starts with one ruler and shows its popup in the top UIs.
			Assert.Equal(1, tape.rulersCount);
			Assert.True(tablet.topUIs.GetPopup<TabletMeasuringTapePopup>().gameObject.activeSelf);
		}

		[Fact]
		public void WithTheTabletInTheRightHandTheToolGoesToTheLeft()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			DeviceEraser eraser = Tools.Eraser(new Vector3(3, 1, 3));
			TabletToolsPickerApplication app = ToolsPicker(tablet, eraser);
			PlayerLoop.Step();
			// Tablet in the right hand, so the left hand is the free one.
			tablet.Hold(Side.Right);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();

			ClickTool(app);

			Assert.Same(eraser, TabletScene.user.leftDevice);
		}

		[Fact]
		public void AToolPutBackReturnsToItsPlaceInTheTablet()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			DeviceEraser eraser = Tools.Eraser(new Vector3(3, 1, 3));
			TabletToolsPickerApplication app = ToolsPicker(tablet, eraser);
			PlayerLoop.Step();
			tablet.Hold(Side.Left);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();
			ClickTool(app);

			// Key R puts the held tool back; after a frame the right hand no longer holds the
			// eraser and it is parked again.
			World.Tap(KeyCode.R);
			PlayerLoop.Step();

			Assert.NotSame(eraser, TabletScene.user.rightDevice);
			Assert.Equal(-Vector3.one * 50, eraser.transform.position);
		}

		[Fact]
		public void AToolThatMayNotBeTakenHasNoButton()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			DeviceEraser eraser = Tools.Eraser(new Vector3(3, 1, 3));
			// An inactive Eraser marks the tool as not takeable: its button is hidden and the tool
			// is not moved to the parked position.
			eraser.GetComponent<Eraser>().active = false;
			TabletToolsPickerApplication app = ToolsPicker(tablet, eraser);
			PlayerLoop.Step();

			Assert.False(app.content.GetChild(0).gameObject.activeSelf);
			Assert.Equal(new Vector3(3, 1, 3), eraser.transform.position);
		}
	}
}
