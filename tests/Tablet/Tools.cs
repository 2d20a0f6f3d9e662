/*
 * Builds the test fixtures for the tablet's hand tools and the scene props they act on: a wall, a
 * cube, a crate and a chair. Each tool is a 10 cm box body, created inactive by Body. Its
 * components and its popup's widgets are wired while it is asleep, and it is activated last, so
 * the components wake with every field already set. Templates such as the ruler, pointer, vertex
 * marker and colour category are built by Prefab under one shared inactive holder, which keeps
 * them from ever running. Mesh adds the renderable child that each visual part needs.
 */
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// The hand tools as their prefabs are made (a 10 cm body with the device and its target),
	/// their popups on the tablet, and the scene around them.
	/// </summary>
	internal static class Tools
	{
		/// <summary>
		/// A wall of 2 x 3 m, 10 cm thick, across the z axis at z.
		/// </summary>
		public static GameObject Wall(string name, float z)
		{
			// The centre is raised by half the 3 m height, so the wall stands from the floor at y
			// 0 to y 3.
			return World.Box(name, new Vector3(0, 1.5f, z), new Vector3(2, 3, 0.1f));
		}

		/// <summary>
		/// Makes the inactive carrier for a tool: a 10 cm box collider at the given place, which
		/// Take aims at to grab it.
		/// </summary>
		static GameObject Body(string name, Vector3 position)
		{
			GameObject go = new GameObject(name);
			// Inactive first, so Awake and OnEnable of the components added later wait until the
			// caller has wired them and calls SetActive(true).
			go.SetActive(false);
			go.transform.position = position;
			go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
			return go;
		}

		/// <summary>
		/// The grip (mouse 2) on the tool takes it into the right hand.
		/// </summary>
		public static void Take(Component tool)
		{
			// Aims at the tool's centre so the ray meets its 10 cm collider, then presses button 2
			// for the grip.
			TabletScene.Aim(tool.transform.position);
			TabletScene.Press(2);
		}

		public static UISliderButton Slider(string name, Transform parent)
		{
			// The slider is an Image with a UISliderButton, and its knob is its first child;
			// WidgetTests reads the knob as GetChild(0), so nothing may be added before it.
			GameObject go = TabletScene.UI(name, parent, typeof(Image), typeof(UISliderButton));
			TabletScene.UI("Knob", go.transform, typeof(Image));
			return go.GetComponent<UISliderButton>();
		}

		// --- Measuring tape -------------------------------------------------------------------

		public static DeviceMeasuringTape MeasuringTape(TabletScene tablet, Vector3 position)
		{
			// The popup and all its widgets are built before the tool exists, because the tape is
			// handed the finished popup; fields with a leading underscore are given by name
			// through TabletScene.Set.
			var popup = tablet.AddPopup<TabletMeasuringTapePopup>("MeasuringTape");
			popup.laserSlider = Slider("Laser", popup.transform);
			popup.p2pSlider = Slider("P2P", popup.transform);
			popup.showAllAxisSlider = Slider("AllAxis", popup.transform);
			TabletScene.Set(popup, "_keepMeasuresSlider", Slider("Keep", popup.transform));
			TabletScene.Set(popup, "_useSnapSlider", Slider("Snap", popup.transform));
			popup.deleteLastMeasureButton = TabletScene.Button("DeleteLast", popup.transform);
			popup.deleteAllMeasuresButton = TabletScene.Button("DeleteAll", popup.transform);
			// Makes sure the scene's one vertex visualizer exists before the tape wakes; the
			// Surface tool calls this too, and later calls reuse the same one.
			VertexVisualizer();

			GameObject go = Body("MeasuringTape", position);
			var tape = go.AddComponent<DeviceMeasuringTape>();
			// The body also carries a MeasuringTape component beside the DeviceMeasuringTape.
			go.AddComponent<MeasuringTape>();
			TabletScene.Set(tape, "measuringTapePanel", popup);
			TabletScene.Set(tape, "_rulerPrefab", RulerPrefab());
			TabletScene.Set(tape, "_green", TabletScene.Material("Green"));
			TabletScene.Set(tape, "_red", TabletScene.Material("Red"));
			tape.uiTopUIs = tablet.topUIs;
			// Both fonts are empty assets made at run time, so the tape has fonts to assign
			// without any loaded asset.
			tape.standardFont = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>();
			tape.overlayFont = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>();
			// Activation comes last, so the tape's startup sees the popup, the ruler prefab, the
			// materials and the fonts.
			go.SetActive(true);
			return tape;
		}

		/// <summary>
		/// The ruler: four axes (arrows, lines and a value label), a laser and two pointers (that
		/// the tape can take to move them).
		/// </summary>
		static GameObject RulerPrefab()
		{
			// The root lives under the inactive holder, so the template never runs; rulers are
			// made from it.
			GameObject root = Prefab("Ruler");
			// Each axis gets a child named X, Y, Z or Normal, and the loop at the end finds these
			// children by the same names.
			foreach (string axis in new[] { "X", "Y", "Z", "Normal" })
			{
				Transform parent = TabletScene.Child(axis, root.transform).transform;
				// Label reads this text component through the path "Normal/Value".
				TabletScene.Child("Value", parent, typeof(MeshRenderer), typeof(TextMeshPro_Wrapper));
				foreach (string part in new[] { "ArrowLeft", "ArrowRight", "AxisLeft", "AxisRight" })
				{
					Mesh(TabletScene.Child(part, parent).transform);
				}
			}
			GameObject laser = TabletScene.Child("Laser", root.transform);
			Mesh(laser.transform);
			foreach (string pointer in new[] { "Pointer01", "Pointer02" })
			{
				// Each pointer has a sphere collider of radius 2 cm, so the tape can hit it to
				// take it and move it.
				GameObject go = TabletScene.Child(pointer, root.transform, typeof(SphereCollider));
				go.GetComponent<SphereCollider>().radius = 0.02f;
				// A sphere holding its ring and halo.
				Transform sphere = Mesh(go.transform);
				// Both extra meshes hang under the sphere's Mesh child, so each pointer nests
				// three Mesh children.
				Mesh(sphere);
				Mesh(sphere);
				go.AddComponent<Pointer>();
			}
			// The Ruler is added after its children exist, so each field can be given a transform
			// found under the root.
			Ruler ruler = root.AddComponent<Ruler>();
			foreach (string axis in new[] { "X", "Y", "Z", "Normal" })
			{
				// The field name comes from the axis name in lower case; for example "Normal"
				// gives "_normal" and "X" gives "_x".
				TabletScene.Set(ruler, "_" + axis.ToLower(), root.transform.Find(axis));
			}
			TabletScene.Set(ruler, "_laser", laser.transform);
			TabletScene.Set(ruler, "_pointer01", root.transform.Find("Pointer01"));
			TabletScene.Set(ruler, "_pointer02", root.transform.Find("Pointer02"));
			return root;
		}

		/// <summary>
		/// The label of a ruler's measure (along the line between its pointers).
		/// </summary>
		public static string Label(Ruler ruler)
		{
			// Finds the Normal axis's Value child and returns the text of its TextMeshPro_Wrapper.
			return ruler.transform.Find("Normal/Value").GetComponent<TextMeshPro_Wrapper>().text;
		}

		/// <summary>
		/// The scene's vertex visualizer (one for all tools), its markers 1 cm spheres.
		/// </summary>
		public static VertexVisualizer VertexVisualizer()
		{
			// An existing visualizer is reused, so calling this from several tools leaves one in
			// the scene.
			VertexVisualizer visualizer = Object.FindObjectOfType<VertexVisualizer>();
			if (visualizer == null)
			{
				visualizer = new GameObject("VertexVisualizer", typeof(VertexVisualizer)).GetComponent<VertexVisualizer>();
				// Mesh returns the "Mesh" child of the inactive "Vertex" template, so that child,
				// not the Vertex object, is the marker prefab.
				TabletScene.Set(visualizer, "_vertexPrefab", Mesh(Prefab("Vertex").transform).gameObject);
			}
			return visualizer;
		}

		/// <summary>
		/// A cube of 40 cm with its mesh (not movable).
		/// </summary>
		public static GameObject Cube(Vector3 position)
		{
			GameObject go = World.Box("Cube", position, Vector3.one, typeof(MeshFilter));
			// The box is made at size 1 and then scaled to 0.4 on its transform, so the collider
			// and the cube mesh set below are scaled together.
			go.transform.localScale = Vector3.one * 0.4f;
			go.GetComponent<MeshFilter>().sharedMesh = ZALRAZO.Tests.Snapping.Rig.CubeMesh();
			return go;
		}

		// --- Surface ----------------------------------------------------------------------------

		public static DeviceSurface Surface(TabletScene tablet, Vector3 position)
		{
			// The popup is built and filled before the tool, the same way as for the measuring
			// tape.
			var popup = tablet.AddPopup<TabletSurfacePopup>("Surface");
			popup.surfaceLabel = TabletScene.Text("Label", popup.transform);
			popup.useSnapSlider = Slider("Snap", popup.transform);
			popup.deleteSurface = TabletScene.Button("DeleteAll", popup.transform);
			popup.deleteLastPoint = TabletScene.Button("DeleteLast", popup.transform);
			// Makes sure the shared vertex visualizer exists before the surface tool wakes.
			VertexVisualizer();

			GameObject go = Body("Surface", position);
			var surface = go.AddComponent<DeviceSurface>();
			go.AddComponent<Surface>();
			// The pointer template lives under the inactive holder: a 2 cm sphere collider, a mesh
			// inside a mesh, and a Pointer whose "_line" is a Line child.
			GameObject pointer = Prefab("Pointer", typeof(SphereCollider));
			pointer.GetComponent<SphereCollider>().radius = 0.02f;
			Mesh(Mesh(pointer.transform));
			TabletScene.Set(pointer.AddComponent<Pointer>(), "_line", TabletScene.Child("Line", pointer.transform).transform);
			TabletScene.Set(surface, "_pointerPrefab", pointer);
			// The laser and the tooltip are children of the tool body itself, so they move with
			// it.
			TabletScene.Set(surface, "_laser", TabletScene.Child("Laser", go.transform).transform);
			GameObject tooltip = TabletScene.Child("Tooltip", go.transform);
			TabletScene.Child("Bubble", tooltip.transform, typeof(Tooltip));
			TabletScene.Set(surface, "_tooltipParent", tooltip.transform);
			// The grid is a separate object at the scene root, not under the tool; its collider is
			// a 1 by 1 m plane 0.1 mm thick.
			GameObject grid = new GameObject("Grid", typeof(BoxCollider), typeof(MonoPlane));
			grid.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.0001f);
			TabletScene.Set(surface, "_gridMesh", grid.GetComponent<MonoPlane>());
			TabletScene.Set(surface, "_surfaceMaterial", TabletScene.Material("Surface"));
			surface.toolModelUI = TabletScene.Text("ModelLabel", go.transform);
			surface.surfacePopup = popup;
			surface.uiTopUIs = tablet.topUIs;
			// The tool is activated only after its popup, prefab, grid, material and labels are
			// set.
			go.SetActive(true);
			// A thin pointing ray, reaching 10 m: the points land where the user aims.
			surface.click.radius = 0.001f;
			surface.click.distance = 10;
			return surface;
		}

		// --- Eraser -----------------------------------------------------------------------------

		public static DeviceEraser Eraser(Vector3 position)
		{
			// The eraser has no popup, so it needs only its body, its two components and a click
			// reach of 10 m.
			GameObject go = Body("Eraser", position);
			var eraser = go.AddComponent<DeviceEraser>();
			go.AddComponent<Eraser>();
			go.SetActive(true);
			eraser.click.distance = 10;
			return eraser;
		}

		/// <summary>
		/// A movable crate of 40 cm (a MovingObject of part 002).
		/// </summary>
		public static MovingObject Crate(Vector3 position)
		{
			// The crate is 40 cm. It carries SnappingSettings beside its MovingObject.
			GameObject go = World.Box("Crate", position, Vector3.one * 0.4f, typeof(SnappingSettings), typeof(MovingObject));
			return go.GetComponent<MovingObject>();
		}

		// --- Colour picker --------------------------------------------------------------------

		public static readonly Color[] Palette = { Color.red, Color.green, Color.blue };

		/// <summary>
		/// The colour picker's popup: a palette of three swatches (red, green, blue) and a toggle
		/// per material category.
		/// </summary>
		public static TabletColorPickerPopup ColorPopup(TabletScene tablet)
		{
			var popup = tablet.AddPopup<TabletColorPickerPopup>("ColorPicker");
			popup.content = TabletScene.UI("Palette", popup.transform).transform;
			// Swatch i takes name i from the three names and colour Palette[i], so the names array
			// must be at least as long as Palette.
			for (int i = 0; i < Palette.Length; i++)
			{
				TabletScene.Button(new[] { "Rouge", "Vert", "Bleu" }[i], popup.content).GetComponent<Image>().color = Palette[i];
			}
			popup.highlight = TabletScene.UI("Highlight", popup.transform, typeof(Image)).transform;
			popup.okButton = TabletScene.Button("Ok", popup.transform);
			popup.applyButton = TabletScene.Button("Apply", popup.transform);
			// The Apply and Reset buttons are made here in code, so their click handlers are added
			// here too.
			popup.applyButton.onClick.AddListener(popup.OnClickApply);
			popup.resetColorsButton = TabletScene.Button("Reset", popup.transform);
			popup.resetColorsButton.onClick.AddListener(popup.OnClickReset);
			popup.lockImage = TabletScene.UI("Lock", popup.transform, typeof(Image));
			TabletScene.Set(popup, "_headerLabel", TabletScene.Text("Header", popup.transform));
			TabletScene.Set(popup, "_colorNameLabel", TabletScene.Text("ColorName", popup.transform));
			// The categories' parent holds a ToggleGroup.
			popup.categoryParent = TabletScene.UI("Categories", popup.transform, typeof(ToggleGroup)).transform;
			// The category item is a template under the inactive holder: a background image, a
			// label and a Toggle. The popup is given it to make one toggle per category.
			GameObject category = Prefab("Category", typeof(RectTransform));
			TabletScene.UI("Background", category.transform, typeof(Image));
			TabletScene.Text("Label", category.transform);
			category.AddComponent<Toggle>();
			popup.colorCategoryItemPrefab = category;
			return popup;
		}

		public static DeviceColorPicker ColorPicker(TabletScene tablet, Vector3 position)
		{
			// The popup comes first, so the picker can be handed it before it wakes.
			TabletColorPickerPopup popup = ColorPopup(tablet);
			GameObject go = Body("ColorPicker", position);
			var picker = go.AddComponent<DeviceColorPicker>();
			go.AddComponent<ColorPicker>();
			picker.colorPanel = popup;
			picker.uiTopUIs = tablet.topUIs;
			go.SetActive(true);
			// The picker reaches 5 m, against 10 m for the surface and the eraser.
			picker.click.distance = 5;
			return picker;
		}

		/// <summary>
		/// A chair of 50 cm that may be recoloured, its materials named.
		/// </summary>
		public static ColorableMono Chair(Vector3 position, params string[] materials)
		{
			GameObject go = World.Box("Chair", position, Vector3.one * 0.5f, typeof(MeshFilter), typeof(MeshRenderer), typeof(ColorableMono));
			// One Standard material per name, white, in the order given; with no names the
			// renderer gets an empty material array.
			go.GetComponent<MeshRenderer>().sharedMaterials = System.Array.ConvertAll(materials, name => new Material(Shader.Find("Standard")) { name = name, color = Color.white });
			return go.GetComponent<ColorableMono>();
		}

		// --- Building ---------------------------------------------------------------------------

		static GameObject _prefabs;

		/// <summary>
		/// A prefab: asleep under an inactive holder.
		/// </summary>
		public static GameObject Prefab(string name, params System.Type[] types)
		{
			// In Unity a destroyed object compares equal to null, so a holder lost with an earlier
			// scene is made again here.
			if (_prefabs == null)
			{
				_prefabs = new GameObject("ToolPrefabs");
				// The holder stays inactive, so every template created under it stays asleep and
				// its components never run.
				_prefabs.SetActive(false);
			}
			return TabletScene.Child(name, _prefabs.transform, types);
		}

		static Transform Mesh(Transform parent)
		{
			// Each call adds a child named "Mesh" with a filter and a renderer that uses the
			// default test material, and returns that child so calls can be nested.
			GameObject go = TabletScene.Child("Mesh", parent, typeof(MeshFilter), typeof(MeshRenderer));
			go.GetComponent<MeshRenderer>().sharedMaterial = TabletScene.Material();
			return go.transform;
		}
	}
}
