/*
 * Printer builds a printer application on a TabletScene and wires its private fields by
 * reflection. It gives the printer one category whose documents share a single prefab, plus print
 * and delete buttons, and steps one frame so the tablet initialises it. Each test opens the
 * printer from the first home button, chooses category 0 with ChangeCategory and a picture by
 * index, then advances time by frame counts with PlayerLoop.Step. The assertions follow the sheet
 * in currentDocumentRep, the OnDocumentStartPrint and OnDocumentPrinted events, the static
 * printCounter and the state of the print and delete buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B4: the printer application shows the pictures of a category; the user picks one and
	/// prints it: the sheet slides out of the side of the tablet in 3 s with the printer's sound,
	/// then the user takes it (its copy, made from the document's prefab) or deletes it.
	/// </summary>
	public class PrinterTests
	{
		/// <summary>
		/// Where the finished sheet rests, 0.3 m along the tablet's local x axis; B4 checks half of
		/// it after 75 frames and all of it after 155.
		/// </summary>
		static readonly Vector3 Out = new Vector3(0.3f, 0, 0);

		/// <summary>
		/// view sets the category's ViewType and documents the number of PrintableDocuments in it.
		/// </summary>
		static TabletPrinterApplication Printer(out TabletScene tablet, TabletPrinterApplication.ViewType view = TabletPrinterApplication.ViewType.image, int documents = 2)
		{
			TabletScene.Start();
			GameObject manager = Tools.Prefab("AudioManager");
			// The printer's sound needs an AudioManager, found here as a prefab in a pool; B4
			// expects exactly one pooled audio source to be playing once printing starts.
			manager.AddComponent<AudioManager>().masterAudioMixer = AudioMixers.Create("Master", new[] { "Master", "Master/Ambient", "Master/SFX", "Master/Voices" }, new[] { "Default" });
			new GameObject("AudioPool").AddComponent<ZALRAZO.Unity.PrefabPool>().items.Add(manager);
			tablet = new TabletScene(new Vector3(0, 1, 1));
			var printer = tablet.AddApplication<TabletPrinterApplication>("Imprimante");
			TabletScene.Set(printer, "_tabletDevice", tablet.device);
			TabletScene.Set(printer, "_printedTargetLocalPosition", Out);
			// A one-second clip: 44100 samples, one channel, 44100 Hz.
			TabletScene.Set(printer, "_printerClip", AudioClip.Create("Printer", 44100, 1, 44100, false));
			Transform categories = TabletScene.UI("Categories", printer.transform).transform;
			TabletScene.Set(printer, "_categoriesContent", categories);
			var category = TabletScene.UI("Plans", categories, typeof(PrinterCategory)).GetComponent<PrinterCategory>();
			category.viewType = view;
			TabletScene.Set(category, "_customInteractiveContent", TabletScene.UI("Custom", category.transform));
			// Every document shares this prefab; its name "Plan" is the one expected on the taken
			// copy, and its TargetDefaultEvent is how B4 sees the copy being taken.
			GameObject prefab = Tools.Prefab("Plan", typeof(BoxCollider), typeof(TargetDefaultEvent));
			for (int i = 0; i < documents; i++)
			{
				// Document i gets sprite "Preview" + i; B4 finds Preview1 on picture 1, so the
				// pictures follow the documents' order.
				var document = TabletScene.Child("Document" + i, category.transform, typeof(PrintableDocument)).GetComponent<PrintableDocument>();
				TabletScene.Set(document, "_previewSprite", TabletScene.Sprite("Preview" + i));
				TabletScene.Set(document, "_printedMaterial", TabletScene.Material("Paper"));
				TabletScene.Set(document, "_prefabToGrab", prefab);
			}
			TabletScene.Set(printer, "_highlightedImage", (RectTransform)TabletScene.UI("Highlight", printer.transform, typeof(Image)).transform);
			TabletScene.Set(printer, "_contentTransform", TabletScene.UI("Pictures", printer.transform).transform);
			Button print = TabletScene.Button("Print", printer.transform);
			print.onClick.AddListener(printer.OnClickPrint);
			TabletScene.Set(printer, "_printButton", print);
			Button delete = TabletScene.Button("Delete", printer.transform);
			delete.onClick.AddListener(printer.OnClickDeletePrintedElement);
			TabletScene.Set(printer, "_deleteButton", delete);
			printer._hideObject = TabletScene.UI("Waiting", printer.transform);
			printer.printedDocumentMesh = new Mesh();
			// This frame runs the tablet's Start, which initialises the printer and its category.
			PlayerLoop.Step();
			return printer;
		}

		/// <summary>
		/// Reads one of the printer's private button fields by its field name, such as
		/// "_printButton".
		/// </summary>
		static Button Button(TabletPrinterApplication printer, string name)
		{
			return TabletScene.Get<Button>(printer, name);
		}

		/// <summary>
		/// The picture buttons are the children of _contentTransform, one per document, in document
		/// order.
		/// </summary>
		static Button Picture(TabletPrinterApplication printer, int index)
		{
			return TabletScene.Get<Transform>(printer, "_contentTransform").GetChild(index).GetComponent<Button>();
		}

		static void Open(TabletScene tablet)
		{
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();
		}

		[Fact]
		public void B4_APictureIsPrintedOutOfTheTabletInThreeSecondsAndTaken()
		{
			TabletScene tablet;
			TabletPrinterApplication printer = Printer(out tablet);
			tablet.Hold(Side.Left);
			var started = new List<object>();
			var printed = new List<object>();
			printer.OnDocumentStartPrint += started.Add;
			printer.OnDocumentPrinted += printed.Add;
			Open(tablet);
			printer.ChangeCategory(0);
			// After a category is chosen, printing stays disabled until a picture is selected.
			Assert.False(Button(printer, "_printButton").interactable);
			Assert.Equal("Preview1", Picture(printer, 1).GetComponent<Image>().sprite.name);

			Picture(printer, 1).onClick.Invoke();
			Assert.Equal(1, printer.selectedImageIndex);
			Button(printer, "_printButton").onClick.Invoke();
			PrintedDocumentRep sheet = printer.currentDocumentRep;
			Assert.Equal(new object[] { sheet }, started);
			// While printing, the sheet hangs under the tablet's root object.
			Assert.Same(tablet.root.transform, sheet.transform.parent);
			Assert.True(Assert.Single(AudioManager.instance.audioSourcePool).isPlaying);
			// After 75 frames nothing is printed yet and x is half of Out.x, 0.15 to two decimals;
			// 80 more, 155 in all, finish the print, the count
			// DeleteRemovesThePrintedSheetAndItsCopy also uses.
			PlayerLoop.Step(75);
			Assert.Empty(printed);
			Assert.Equal(Out.x / 2, sheet.transform.localPosition.x, 2);
			PlayerLoop.Step(80);

			Assert.Equal(new object[] { sheet }, printed);
			Assert.Equal(1, TabletPrinterApplication.printCounter);
			Assert.Equal(Out, sheet.transform.localPosition);
			Assert.True(Button(printer, "_deleteButton").gameObject.activeSelf);
			Assert.Equal("Plan", sheet.targetDefaultObject.name);
			var taken = new List<IUserDevice>();
			// Collects every device that presses on the copy.
			sheet.targetDefaultObject.GetComponent<TargetDefaultEvent>().OnActionDown.AddListener(taken.Add);
			// Unity sizes the box collider added to the sheet to its mesh: an A4 sheet.
			sheet.GetComponent<BoxCollider>().size = new Vector3(0.21f, 0.297f, 0.001f);
			TabletScene.Aim(sheet.transform.position);
			// An action press aimed at the sheet hands the copy to the right hand, destroys the
			// sheet and hides the delete button.
			TabletScene.Press(0);
			Assert.Equal(new[] { TabletScene.user.rightDevice }, taken);
			// Unity's overloaded == reports a destroyed object as null.
			Assert.True(sheet == null);
			Assert.False(Button(printer, "_deleteButton").gameObject.activeSelf);
		}

		[Fact]
		public void DeleteRemovesThePrintedSheetAndItsCopy()
		{
			TabletScene tablet;
			TabletPrinterApplication printer = Printer(out tablet);
			Open(tablet);
			printer.ChangeCategory(0);
			Picture(printer, 0).onClick.Invoke();
			Button(printer, "_printButton").onClick.Invoke();
			PlayerLoop.Step(155);
			GameObject copy = printer.currentDocumentRep.targetDefaultObject;

			Button(printer, "_deleteButton").onClick.Invoke();
			PlayerLoop.Step();

			Assert.Null(printer.currentDocumentRep);
			// Deleting also destroys the prefab copy made for the sheet; Unity's == is true once
			// it is destroyed.
			Assert.True(copy == null);
			Assert.Null(Object.FindObjectOfType<PrintedDocumentRep>());
		}

		[Fact]
		public void ClosingThePrinterWhilePrintingDropsTheSheet()
		{
			TabletScene tablet;
			TabletPrinterApplication printer = Printer(out tablet);
			var printed = new List<object>();
			printer.OnDocumentPrinted += printed.Add;
			Open(tablet);
			printer.ChangeCategory(0);
			Picture(printer, 0).onClick.Invoke();
			Button(printer, "_printButton").onClick.Invoke();
			// 50 frames, partway through the slide.
			PlayerLoop.Step(50);

			tablet.titleBar.OnClickHomeButton();
			// Going home mid-print removes the sheet; even after 150 more frames, enough to have
			// finished, no print event fires and printCounter stays 0.
			PlayerLoop.Step(150);

			Assert.Null(Object.FindObjectOfType<PrintedDocumentRep>());
			Assert.Empty(printed);
			Assert.Equal(0, TabletPrinterApplication.printCounter);
		}

		[Fact]
		public void ReopenedThePrinterAsksForAPictureAgain()
		{
			TabletScene tablet;
			TabletPrinterApplication printer = Printer(out tablet);
			Open(tablet);
			printer.ChangeCategory(0);
			Picture(printer, 1).onClick.Invoke();

			tablet.titleBar.OnClickHomeButton();
			// Reopening keeps category 0 but clears the picture selection to -1, so printing is
			// disabled again.
			Open(tablet);

			Assert.Equal(0, printer.currentCategory);
			Assert.Equal(-1, printer.selectedImageIndex);
			Assert.False(Button(printer, "_printButton").interactable);
		}

		[Fact]
		public void ACategoryOfItsOwnShowsItsContentAndMayBePrintedAtOnce()
		{
			TabletScene tablet;
			// ViewType.other with one document: choosing the category shows its custom content and
			// selects index 0 at once, so printing is enabled without a picture click.
			TabletPrinterApplication printer = Printer(out tablet, TabletPrinterApplication.ViewType.other, 1);
			PrinterCategory category = printer.categories[0];
			Assert.False(category.customInteractiveContent.activeSelf);
			Open(tablet);

			printer.ChangeCategory(0);

			Assert.True(category.customInteractiveContent.activeSelf);
			Assert.True(Button(printer, "_printButton").interactable);
			Assert.Equal(0, printer.selectedImageIndex);
		}

		[Fact]
		public void APrinterWithoutCategoryHasNoHomeButton()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			var printer = tablet.AddApplication<TabletPrinterApplication>("Imprimante");
			TabletScene.Set(printer, "_categoriesContent", TabletScene.UI("Categories", printer.transform).transform);
			// No category is set up; after a frame the printer's home button is inactive.
			PlayerLoop.Step();

			Assert.False(tablet.homeMenu.GetChild(0).gameObject.activeSelf);
		}
	}
}
