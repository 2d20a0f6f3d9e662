/*
 * Builds a tablet documents application from plain UI objects and checks listing, opening, zoom,
 * the minimap and removal, then the camera application. The constructor starts a fresh tablet
 * scene for each test, and Dispose puts back Application.dataPath, which the camera test changes.
 * Documents wires up the panel, both templates, the scroll bars, one category and the row prefabs,
 * partly through private fields set by name. Document creates each document inactive under the
 * defaults so its fields can be set before it is activated and a player-loop step lists it. Row
 * and DocumentRow reach the built list by child order.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B9: the documents application lists the documents by category; a click on one opens
	/// it in its template (an image that may be zoomed, a map that shows the user); back goes to
	/// the list. And the camera application, which saves its pictures under the application's
	/// folder (Application.dataPath is set to a temporary folder).
	/// </summary>
	public class DocumentsTests : IDisposable
	{
		/// <summary>
		/// This is captured when the instance is built, before any test changes it, so Dispose can
		/// restore it.
		/// </summary>
		readonly string _dataPath = Application.dataPath;

		public DocumentsTests()
		{
			// xUnit creates a new instance for each test, so each test gets a fresh tablet scene.
			TabletScene.Start();
		}

		public void Dispose()
		{
			Application.dataPath = _dataPath;
		}

		static TabletDocumentsApplication Documents(TabletScene tablet)
		{
			// With a single application added, it is the home menu's child 0, which the tests
			// click to open it.
			var app = tablet.AddApplication<TabletDocumentsApplication>("Documents");
			var panel = TabletScene.UI("DocumentScreen", app.transform, typeof(TabletDocumentsListDetailsPanel)).GetComponent<TabletDocumentsListDetailsPanel>();
			app.documentScreen = panel;
			GameObject templates = TabletScene.UI("Templates", panel.transform, typeof(DocumentsTemplates));
			var image = TabletScene.UI("SimpleImageTemplate", templates.transform, typeof(CanvasGroup), typeof(SimpleImageTemplate)).GetComponent<SimpleImageTemplate>();
			image.canvasGroup = image.GetComponent<CanvasGroup>();
			image.templateName = "SimpleImageTemplate";
			image.useVerticalScrollBar = true;
			image.image = TabletScene.UI("Image", image.transform, typeof(Image)).GetComponent<Image>();
			// The zoom slider runs from 1 to 4; a value of 2.5 scales the image to 2.5 on x and y.
			image.zoomSlider = TabletScene.UI("Zoom", image.transform, typeof(Slider)).GetComponent<Slider>();
			image.zoomSlider.minValue = 1;
			image.zoomSlider.maxValue = 4;
			var map = TabletScene.UI("MinimapTemplate", templates.transform, typeof(CanvasGroup), typeof(MinimapTemplate)).GetComponent<MinimapTemplate>();
			map.canvasGroup = map.GetComponent<CanvasGroup>();
			map.templateName = "MinimapTemplate";
			map.mapImage = TabletScene.UI("Map", map.transform, typeof(Image)).GetComponent<Image>();
			((RectTransform)map.mapImage.transform).sizeDelta = new Vector2(400, 400);
			// The marker is a child of the 400 by 400 map image, so its anchored position is
			// measured in that image's units.
			map.userMarker = (RectTransform)TabletScene.UI("User", map.mapImage.transform, typeof(Image)).transform;
			// Private fields are set by name, so renaming one of them breaks these lines only at
			// run time.
			TabletScene.Set(panel, "_templates", templates.GetComponent<DocumentsTemplates>());
			TabletScene.Set(panel, "_scrollRect", TabletScene.UI("Scroll", panel.transform, typeof(ScrollRect)).GetComponent<ScrollRect>());
			TabletScene.Set(panel, "_verticalScrollBar", TabletScene.UI("Vertical", panel.transform, typeof(Scrollbar), typeof(UITabletScrollBar)).GetComponent<UITabletScrollBar>());
			TabletScene.Set(panel, "_horizontalScrollBar", TabletScene.UI("Horizontal", panel.transform, typeof(Scrollbar), typeof(UITabletScrollBar)).GetComponent<UITabletScrollBar>());
			app.documentCategories = TabletScene.Child("Categories", app.transform, typeof(DocumentCategories)).GetComponent<DocumentCategories>();
			// Only one category entry is defined here.
			TabletScene.Set(app.documentCategories, "_currentData", new[] { new DocumentCategoryData("plansDuSite", 1, true) });
			app.content = TabletScene.UI("List", app.transform).transform;
			app.itemPrefab = RowPrefab();
			app.icons = new UIDocumentItem.IconsData { subItemPrefab = SubRowPrefab() };
			// Four arrow sprites are set by field name on the icons data: normal and highlight
			// states for the right and down arrows.
			foreach (string arrow in new[] { "normalRightArrow", "highlightRightArrow", "normalDownArrow", "highlightDownArrow" })
			{
				TabletScene.Set(app.icons, arrow, TabletScene.Sprite(arrow));
			}
			// The Document helper creates every test document under this transform.
			app.defaultDocuments = TabletScene.Child("Documents", app.transform).transform;
			return app;
		}

		/// <summary>
		/// A category row: its button (icon, name, "new" mark, arrow) and the rows of its documents.
		/// </summary>
		static GameObject RowPrefab()
		{
			GameObject row = Tools.Prefab("Row", typeof(RectTransform), typeof(UIDocumentItem));
			// The button is child 0, and its children stay in the order Icon, Name, New, Arrow;
			// the tests read the name at index 1 and the new mark at index 2.
			Button button = TabletScene.Button("Main", row.transform);
			var advanced = button.gameObject.AddComponent<UIAdvancedButton>();
			advanced.button = button;
			TabletScene.UI("Icon", button.transform, typeof(Image), typeof(UISubAdvancedImageEntity));
			TabletScene.Text("Name", button.transform);
			TabletScene.UI("New", button.transform, typeof(Image));
			TabletScene.UI("Arrow", button.transform, typeof(Image), typeof(UISubAdvancedImageEntity));
			var item = row.GetComponent<UIDocumentItem>();
			item.baseButton = advanced;
			// subContent gets one child per document in the category.
			item.subContent = (RectTransform)TabletScene.UI("Documents", row.transform).transform;
			return row;
		}

		static GameObject SubRowPrefab()
		{
			GameObject sub = Tools.Prefab("Document", typeof(RectTransform), typeof(Image), typeof(Button));
			// In a document row the name is child 0 and the new mark is child 1, the indices the
			// tests read.
			TabletScene.Text("Name", sub.transform);
			TabletScene.UI("New", sub.transform, typeof(Image));
			return sub;
		}

		static T Document<T>(TabletDocumentsApplication app, string name) where T : Document
		{
			GameObject go = TabletScene.Child(name, app.defaultDocuments);
			// Unity runs no Awake or OnEnable on an inactive object, so the fields below are in
			// place before the document wakes; tests activate it afterwards.
			go.SetActive(false);
			go.AddComponent<SnappingSettings>();
			T document = go.AddComponent<T>();
			TabletScene.Set(document, "_documentName", name);
			// The texture is 64 by 32, and the first test checks the sprite's width of 64.
			TabletScene.Set(document, "_texture", new Texture2D(64, 32));
			return document;
		}

		static void InCategory(TabletDocumentsApplication app, Document document, int index)
		{
			// The category is stored as the hash looked up from the index, not as the index
			// itself.
			TabletScene.Set(document.category, "_categoryHash", app.documentCategories.GetHashFromIndex(index));
		}

		static UIDocumentItem Row(TabletDocumentsApplication app, int index)
		{
			return app.content.GetChild(index).GetComponent<UIDocumentItem>();
		}

		static Button DocumentRow(UIDocumentItem row, int index)
		{
			return row.subContent.GetChild(index).GetComponent<Button>();
		}

		[Fact]
		public void B9_ADocumentOfTheListOpensInItsTemplateAndBackReturnsToTheList()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletDocumentsApplication app = Documents(tablet);
			var plan = Document<SimpleImageDocument>(app, "Plan du site");
			TabletScene.Set(plan, "_useZoom", true);
			InCategory(app, plan, 3);
			plan.gameObject.SetActive(true);
			// One step after activation lets the application build its list.
			PlayerLoop.Step();
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();
			UIDocumentItem row = Row(app, 0);
			Assert.Equal("Plans du site", row.transform.GetChild(0).GetChild(1).GetComponent<Text>().text);
			Assert.Equal("Plan du site", DocumentRow(row, 0).transform.GetChild(0).GetComponent<Text>().text);
			Assert.False(row.foldoutState);
			// The row's new mark shows before anything has been opened; the document row's own
			// mark is off after opening, as checked below.
			Assert.True(row.transform.GetChild(0).GetChild(2).gameObject.activeSelf);

			row.baseButton.button.onClick.Invoke();
			Assert.True(row.foldoutState);
			// Unfolding grows the row to a height of 192 with its one document row showing.
			Assert.Equal(128 + 64, ((RectTransform)row.transform).sizeDelta.y);
			DocumentRow(row, 0).onClick.Invoke();

			var template = DocumentsTemplates.GetTemplateOfType<SimpleImageTemplate>();
			Assert.True(app.documentScreen.gameObject.activeSelf);
			Assert.True(template.gameObject.activeSelf);
			// The template shows the document's own sprite, built from its 64-wide texture.
			Assert.Same(plan.sprite, template.image.sprite);
			Assert.Equal(64, template.image.sprite.texture.width);
			// The slider shows because _useZoom was set on this document.
			Assert.True(template.zoomSlider.gameObject.activeSelf);
			Assert.False(DocumentRow(row, 0).transform.GetChild(1).gameObject.activeSelf);
			Assert.True(tablet.titleBar.backButton.activeSelf);

			// Back closes the document screen but keeps the application open; Home then closes the
			// application.
			tablet.titleBar.backButton.GetComponent<Button>().onClick.Invoke();
			Assert.False(app.documentScreen.gameObject.activeSelf);
			Assert.True(app.gameObject.activeSelf);
			Assert.False(tablet.titleBar.backButton.activeSelf);
			tablet.titleBar.transform.Find("Home").GetComponent<Button>().onClick.Invoke();
			Assert.False(app.gameObject.activeSelf);
		}

		[Fact]
		public void AnImageKeepsItsZoomForTheNextTime()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletDocumentsApplication app = Documents(tablet);
			var plan = Document<SimpleImageDocument>(app, "Plan");
			TabletScene.Set(plan, "_useZoom", true);
			var photo = Document<SimpleImageDocument>(app, "Photo");
			plan.gameObject.SetActive(true);
			photo.gameObject.SetActive(true);
			PlayerLoop.Step();
			var template = DocumentsTemplates.GetTemplateOfType<SimpleImageTemplate>();
			app.OpenDocument(plan);
			template.zoomSlider.value = 2.5f;
			// The slider value goes straight to the image scale on x and y, with z kept at 1.
			Assert.Equal(new Vector3(2.5f, 2.5f, 1), template.image.rectTransform.localScale);

			app.OpenDocument(photo);
			// Photo has zoom off, so the template returns to 1 and hides the slider.
			Assert.Equal(1, template.zoom);
			Assert.False(template.zoomSlider.gameObject.activeSelf);
			// Reopening plan brings back 2.5, so each document keeps its own zoom.
			plan.ForceOpen();

			Assert.Equal(2.5f, template.zoom);
		}

		[Fact]
		public void AMapShowsWhereTheUserStands()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletDocumentsApplication app = Documents(tablet);
			var map = Document<MinimapDocument>(app, "Carte");
			// The world rectangle runs from -10 to 10 across and from -10 to 30 up. On the 400 by
			// 400 image, 0 across is the middle, and 0 up is a quarter of the 40-unit height, so
			// the marker sits at 400 × (0.25 − 0.5) = −100 from the middle.
			TabletScene.Set(map, "_worldLowerLeftOrigin", new Vector2(-10, -10));
			TabletScene.Set(map, "_worldUpperRightOrigin", new Vector2(10, 30));
			map.gameObject.SetActive(true);
			PlayerLoop.Step();

			app.OpenDocument(map);
			// This step after opening is what places the marker.
			PlayerLoop.Step();

			var template = DocumentsTemplates.GetTemplateOfType<MinimapTemplate>();
			Assert.True(template.gameObject.activeSelf);
			// Only the template that matches the document's type is active.
			Assert.False(DocumentsTemplates.GetTemplateOfType<SimpleImageTemplate>().gameObject.activeSelf);
			// The user's head is at (0, 1.8, 0): halfway across, a quarter up.
			Assert.Equal(new Vector2(0, -100), template.userMarker.anchoredPosition);
		}

		[Fact]
		public void ADocumentsOwnCategoryRowIsRebuiltWhenOneIsRemoved()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletDocumentsApplication app = Documents(tablet);
			var plan = Document<SimpleImageDocument>(app, "Plan");
			var photo = Document<SimpleImageDocument>(app, "Photo");
			var other = Document<SimpleImageDocument>(app, "Autre");
			// Other goes to a different category, while plan and photo share the category they
			// start with, giving two rows.
			InCategory(app, other, 3);
			foreach (Document d in new Document[] { plan, photo, other })
			{
				d.gameObject.SetActive(true);
			}
			PlayerLoop.Step();
			Assert.Equal(2, app.content.childCount);
			Assert.Equal(2, Row(app, 0).subContent.childCount);
			// Plan is open when it is removed, so removing the open document is covered.
			app.OpenDocument(plan);

			app.RemoveDocument(plan);
			PlayerLoop.Step();

			// There are still two rows, but the rebuilt row now comes second and holds only Photo.
			Assert.Equal(2, app.content.childCount);
			Assert.Equal("Photo", Row(app, 1).subContent.GetChild(0).GetChild(0).GetComponent<Text>().text);
			Assert.Equal(1, Row(app, 1).subContent.childCount);
		}

		[Fact]
		public void TheCameraSavesItsPicturesUnderTheApplicationFolder()
		{
			string folder = World.TempFolder();
			// Pictures go under the folder above Assets, as the expected path below shows.
			Application.dataPath = Path.Combine(folder, "Assets");
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			var camera = tablet.AddApplication<TabletCameraApplication>("Appareil photo");
			camera.captureCamera = TabletScene.Child("Camera", tablet.root.transform, typeof(Camera)).GetComponent<Camera>();
			camera.preview = TabletScene.UI("Preview", camera.transform, typeof(RawImage)).GetComponent<RawImage>();
			camera.pictureSize = new Vector2Int(32, 24);
			int captures = 0;
			camera.OnCapture += () => captures++;
			PlayerLoop.Step();
			// The capture camera stays off until the application opens, and is off again after
			// Home.
			Assert.False(camera.captureCamera.enabled);
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();
			Assert.True(camera.captureCamera.enabled);
			// The preview shows the camera's render texture directly.
			Assert.Same(camera.captureCamera.targetTexture, camera.preview.texture);

			string first = camera.Capture();
			string second = camera.Capture();

			// File names count up from capture0 with each capture.
			Assert.Equal(Path.Combine(folder, "ZALRAZO/Images/TabletPictures/", "capture0.png"), first);
			Assert.Equal("capture1.png", Path.GetFileName(second));
			Assert.Equal(new[] { first, second }, camera.images);
			Assert.Equal(2, captures);
			byte[] png = File.ReadAllBytes(first);
			// The file starts with the PNG signature, so real PNG data was written.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
			tablet.titleBar.OnClickHomeButton();
			Assert.False(camera.captureCamera.enabled);
		}
	}
}
