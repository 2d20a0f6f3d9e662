/*
 * Assembles a mail application by hand and checks how mails authored in the scene and mails saved
 * in mails.json are merged, listed and opened. The application is given a list/detail panel with a
 * MailTemplate under a DocumentsTemplates holder, a row prefab, read and unread sprites, and a
 * child that holds the scene's MailDocument objects. The constructor points
 * Application.companyName to a new temporary folder and Dispose restores it, so the save folder
 * the tests write and the application reads lies in that temporary folder. Save has to run before
 * the first frame step so the file exists when the application loads. Rows are read from the list
 * content by child index.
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
	/// Job B3: the mail application lists the mails the scene holds and those saved in the
	/// activities folder (mails.json); a click on one opens it in the mail template and marks it
	/// read; back closes it. The company's data folder (so the activities folder) is a temporary
	/// folder, through Application.companyName.
	/// </summary>
	public class MailTests : IDisposable
	{
		/// <summary>
		/// The real company name, kept so Dispose can put it back after the constructor replaces it
		/// for each test.
		/// </summary>
		readonly string _company = Application.companyName;

		/// <summary>
		/// Two saved mails: the first is unread and has a fixed editor date, the second is already
		/// opened and has the editor date NOW.
		/// </summary>
		const string Saved = "{\"title\":\"Default messages\",\"mails\":[" +
			"{\"title\":\"Bienvenue\",\"sender\":\"jean-pierre.dupont@site.fr\",\"to\":\"moi\",\"useRandomDate\":false,\"editorDate\":\"05/03/2024 14:05:09\",\"content\":\"Bonjour\",\"opened\":false}," +
			"{\"title\":\"Consignes\",\"sender\":\"chef\",\"to\":\"moi\",\"useRandomDate\":false,\"editorDate\":\"NOW\",\"content\":\"Lire\",\"opened\":true}]}";

		public MailTests()
		{
			TabletScene.Start();
			Application.companyName = World.TempFolder();
		}

		public void Dispose()
		{
			Application.companyName = _company;
		}

		/// <summary>
		/// Writes the given JSON as mails.json in the mail save folder, creating that folder first
		/// if it doesn't exist.
		/// </summary>
		static void Save(string json)
		{
			Directory.CreateDirectory(MailData.saveFolder);
			File.WriteAllText(Path.Combine(MailData.saveFolder, "mails.json"), json);
		}

		/// <summary>
		/// Private fields are set by name. The sprites are named after their fields, so a row's
		/// sprite.name tells which state the row shows.
		/// </summary>
		static TabletMailApplication Mail(TabletScene tablet, params MailData[] defaults)
		{
			var mail = tablet.AddApplication<TabletMailApplication>("Messagerie");
			mail.mailScreen = TabletScene.UI("MailScreen", mail.transform, typeof(TabletMailListDetailsPanel)).GetComponent<TabletMailListDetailsPanel>();
			GameObject templates = TabletScene.UI("Templates", mail.mailScreen.transform, typeof(DocumentsTemplates));
			var template = TabletScene.UI("MailTemplate", templates.transform, typeof(CanvasGroup), typeof(MailTemplate)).GetComponent<MailTemplate>();
			template.canvasGroup = template.GetComponent<CanvasGroup>();
			template.templateName = "MailTemplate";
			template.tabletMailApplication = mail;
			template.titleText = TabletScene.Text("Title", template.transform);
			template.senderText = TabletScene.Text("Sender", template.transform);
			template.dateText = TabletScene.Text("Date", template.transform);
			template.contentText = TabletScene.Text("Content", template.transform);
			TabletScene.Set(mail.mailScreen, "_templates", templates.GetComponent<DocumentsTemplates>());
			TabletScene.Set(mail.mailScreen, "_scrollRect", TabletScene.UI("Scroll", mail.mailScreen.transform, typeof(ScrollRect)).GetComponent<ScrollRect>());
			TabletScene.Set(mail, "_content", TabletScene.UI("List", mail.transform).transform);
			foreach (string sprite in new[] { "_openedSpriteNormal", "_openedSpriteHighlight", "_closedSpriteNormal", "_closedSpriteHighlight" })
			{
				TabletScene.Set(mail, sprite, TabletScene.Sprite(sprite));
			}
			TabletScene.Set(mail, "_itemPrefab", ItemPrefab());
			Transform scene = TabletScene.Child("DefaultMails", mail.transform).transform;
			TabletScene.Set(mail, "_defaultMails", scene);
			// Each given MailData becomes a MailDocument child of DefaultMails; with none given,
			// the scene holds no mails.
			foreach (MailData data in defaults)
			{
				TabletScene.Child("Mail", scene, typeof(SnappingSettings), typeof(MailDocument)).GetComponent<MailDocument>().mailData = data;
			}
			return mail;
		}

		/// <summary>
		/// A row of the list: a button holding the read/unread icon, the sender, the title, the
		/// date and the attachment mark.
		/// </summary>
		static GameObject ItemPrefab()
		{
			GameObject item = Tools.Prefab("MailItem", typeof(RectTransform));
			// Children of the button, in order: 0 icon, 1 sender, 2 title, 3 date, 4 attachment.
			// Row and the assertions read them by these indexes.
			Transform button = TabletScene.UI("Button", item.transform, typeof(Image), typeof(Button)).transform;
			TabletScene.UI("Icon", button, typeof(Image), typeof(UISubAdvancedImageEntity));
			TabletScene.Text("Sender", button);
			TabletScene.Text("Title", button);
			TabletScene.Text("Date", button);
			TabletScene.UI("Attachment", button, typeof(Image));
			return item;
		}

		/// <summary>
		/// A mail with no date set. Sender, recipient and content are the same on every call, so
		/// two Authored mails differ only by title.
		/// </summary>
		static MailData Authored(string title)
		{
			return new MailData { title = title, sender = "accueil@site.fr", to = "moi", content = "Texte" };
		}

		static Transform Row(TabletMailApplication mail, int index)
		{
			// Each list item's first child is its button, whose children hold the row's parts.
			return TabletScene.Get<Transform>(mail, "_content").GetChild(index).GetChild(0);
		}

		[Fact]
		public void B3_TheSavedMailsAreListedAndAClickOpensOneAndMarksItRead()
		{
			Save(Saved);
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"));
			PlayerLoop.Step();
			// The mail application is the only application, so its home button is child 0.
			tablet.homeMenu.GetChild(0).GetComponent<Button>().onClick.Invoke();

			// The scene's mail comes first, followed by the saved ones in file order.
			Assert.Equal(new[] { "Accueil", "Bienvenue", "Consignes" }, mail.documents.Select(d => d.mailData.title));
			// The sender column shows a display name built from the address's local part, in angle
			// brackets, followed by the full address.
			Assert.Equal("<Jean Pierre Dupont> jean-pierre.dupont@site.fr", Row(mail, 1).GetChild(1).GetComponent<Text>().text);
			// In the list, the date column shows day, French month name and year, without the
			// time.
			Assert.Equal("5 mars 2024", Row(mail, 1).GetChild(3).GetComponent<Text>().text);
			// The first saved mail is unread and shows the closed sprite; the second is opened and
			// shows the opened sprite.
			Assert.Equal("_closedSpriteNormal", Row(mail, 1).GetChild(0).GetComponent<Image>().sprite.name);
			Assert.Equal("_openedSpriteNormal", Row(mail, 2).GetChild(0).GetComponent<Image>().sprite.name);
			Assert.False(mail.mailScreen.gameObject.activeSelf);

			// Clicking row 1 opens that unread mail in the template with its time added, marks it
			// opened, switches the row's icon and shows the title bar's back button.
			Row(mail, 1).GetComponent<Button>().onClick.Invoke();
			var template = DocumentsTemplates.GetTemplateOfType<MailTemplate>();
			Assert.True(mail.mailScreen.gameObject.activeSelf);
			Assert.True(template.gameObject.activeSelf);
			Assert.Equal("Bienvenue", template.titleText.text);
			Assert.Equal("5 mars 2024 14:05", template.dateText.text);
			Assert.True(mail.selectedDocument.mailData.opened);
			Assert.Equal("_openedSpriteNormal", Row(mail, 1).GetChild(0).GetComponent<Image>().sprite.name);
			Assert.True(tablet.titleBar.backButton.activeSelf);

			// Back closes the detail panel but keeps the mail application open.
			tablet.titleBar.backButton.GetComponent<Button>().onClick.Invoke();
			Assert.False(mail.mailScreen.gameObject.activeSelf);
			Assert.True(mail.gameObject.activeSelf);
			Assert.False(tablet.titleBar.backButton.activeSelf);
		}

		[Fact]
		public void ASavedMailEqualToOneOfTheSceneIsListedOnce()
		{
			// This saved mail has the same title, sender, recipient and content as
			// Authored("Accueil"), so it is not added a second time.
			Save("{\"mails\":[{\"title\":\"Accueil\",\"sender\":\"accueil@site.fr\",\"to\":\"moi\",\"editorDate\":\"NOW\",\"content\":\"Texte\"}]}");
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"));
			PlayerLoop.Step();

			Assert.Single(mail.documents);
		}

		[Fact]
		public void WithoutAUserTheSavedMailsWaitForOne()
		{
			Save(Saved);
			// With the user's rig inactive before the first frame, the saved mails are held back
			// and only the scene mail is listed.
			GameObject rig = TabletScene.user.gameObject;
			rig.SetActive(false);
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"));
			PlayerLoop.Step();
			Assert.Single(mail.documents);

			// Reactivating the rig loads the saved mails right away, with no frame step.
			rig.SetActive(true);

			Assert.Equal(3, mail.documents.Count());
		}

		[Fact]
		public void AMailApplicationWithNoMailHasNoHomeButton()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			// With no scene mail and no mails.json, the home button is hidden.
			Mail(tablet);
			PlayerLoop.Step();

			Assert.False(tablet.homeMenu.GetChild(0).gameObject.activeSelf);
		}

		[Fact]
		public void AMailWithADateThatCannotBeReadIsStillListed()
		{
			// An editor date that can't be parsed leaves the mail's date at the DateTime default,
			// but the mail is still listed, last.
			Save("{\"mails\":[{\"title\":\"Vieux\",\"sender\":\"a@b\",\"to\":\"c\",\"editorDate\":\"hier\",\"content\":\"d\"}]}");
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"));
			PlayerLoop.Step();

			Assert.Equal(default(DateTime), mail.documents.Last().mailData.date);
		}

		[Fact]
		public void AScannedMailIsAddedToTheListAndOpened()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"));
			// The scanned document has no parent, so it is not among the scene's default mails
			// until OpenDocument adds it.
			MailDocument scanned = TabletScene.Child("Scanned", null, typeof(SnappingSettings), typeof(MailDocument)).GetComponent<MailDocument>();
			scanned.mailData = Authored("Facture");
			PlayerLoop.Step();

			mail.OpenDocument(scanned);

			Assert.Same(scanned, mail.selectedDocument);
			Assert.Equal(2, mail.documents.Count());
			Assert.Equal("Facture", DocumentsTemplates.GetTemplateOfType<MailTemplate>().titleText.text);
			Assert.True(scanned.mailData.opened);
		}

		[Fact]
		public void TheMailsOfTheSceneAreSavedAsTheFileTheApplicationReads()
		{
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			TabletMailApplication mail = Mail(tablet, Authored("Accueil"), Authored("Planning"));
			PlayerLoop.Step();

			// Writes the scene's mails to the file the application reads. A second tablet with no
			// scene mails then lists them from that file in order, dated today.
			mail.GenerateDefaultJSON();
			var other = new TabletScene(new Vector3(2, 1, 1));
			TabletMailApplication read = Mail(other);
			PlayerLoop.Step();

			Assert.Equal(new[] { "Accueil", "Planning" }, read.documents.Select(d => d.mailData.title));
			Assert.Equal(DateTime.Now.Date, read.documents.First().mailData.date.Date);
		}
	}
}
