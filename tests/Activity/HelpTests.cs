/*
 * Builds a help screen by hand, with category buttons, a row prefab, and a content view holding a
 * picture, video controls, next and previous buttons and a timeline. It adds two pages, each
 * linked to one category, and hands the screen to the settings canvas. The test checks that
 * choosing a category shows only its pages, that a page opens on its first step, that next and the
 * timeline marks move through the steps, that pause swaps to play, and that going back closes the
 * content and restores the title. Private fields are filled by name through Set.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity.UI;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J19 (and J22's timeline and video component): the help screen of the settings, its
	/// categories, its pages listed per category, and a page's steps (a picture, a video) walked
	/// with next/previous and the timeline.
	/// </summary>
	public class HelpTests : ActivityTest
	{
		/// <summary>
		/// A category is a button with a label; its highlight text is its name and its description
		/// is "Tout sur" followed by that name.
		/// </summary>
		static UIHelpCategory Category(Transform parent, string name)
		{
			GameObject go = UI(name, parent, typeof(Image), typeof(Button));
			Text("Label", go.transform);
			UIHelpCategory category = go.AddComponent<UIHelpCategory>();
			category.button = go.GetComponent<Button>();
			category.highlightText = name;
			category.description = "Tout sur " + name;
			return category;
		}

		/// <summary>
		/// The steps are stored in the order given, which is the order next walks them and the
		/// order of the timeline marks.
		/// </summary>
		static UIHelpElementInfo Page(Transform parent, string title, UIHelpCategory category, params UIHelpElementInfo.HelpContentInfo[] steps)
		{
			UIHelpElementInfo page = UI(title, parent).AddComponent<UIHelpElementInfo>();
			Set(page, "_title", title);
			Set(page, "_linkedCategory", category);
			Set(page, "_content", steps);
			return page;
		}

		[Fact]
		public void J19_ACategoryListsItsPagesAndAPageIsWalkedStepByStep()
		{
			GameObject go = UI("Help", null);
			go.SetActive(false);
			UIHelp help = go.AddComponent<UIHelp>();
			help.title = Text("Title", go.transform);
			help.previousButton = Button("Back", go.transform).gameObject;
			help.categoryParent = UI("Categories", go.transform).transform;
			help.categoryHighlightDescription = UI("Highlight", go.transform);
			Text("Description", help.categoryHighlightDescription.transform);
			help.elementsParent = UI("Elements", go.transform).transform;
			// The prefab each page row is made from: a title, a spacer, and a body with an icon
			// and a description text.
			GameObject row = UI("Row", Off("HelpPrefabs", null).transform, typeof(Image), typeof(Button));
			Text("Title", row.transform);
			UI("Spacer", row.transform);
			Transform body = UI("Body", row.transform).transform;
			UI("Icon", body, typeof(Image));
			Text("Description", UI("Texts", body).transform);
			help.elementPrefab = row;

			UIHelpContent content = UI("Content", go.transform).AddComponent<UIHelpContent>();
			content.title = Text("StepTitle", content.transform);
			content.description = Text("StepDescription", content.transform);
			content.image = UI("Picture", content.transform, typeof(Image)).GetComponent<Image>();
			GameObject videoObject = UI("Video", content.transform, typeof(VideoPlayer));
			content.video = videoObject.AddComponent<VideoComponent>();
			content.video.player = videoObject.GetComponent<VideoPlayer>();
			content.video.play = Button("Play", videoObject.transform);
			content.video.pause = Button("Pause", videoObject.transform);
			content.video.restart = Button("Restart", videoObject.transform);
			content.next = Button("Next", content.transform).gameObject;
			content.previous = Button("Previous", content.transform).gameObject;
			UITimeline timeline = UI("Timeline", content.transform).AddComponent<UITimeline>();
			Set(timeline, "_selectedOverlay", UI("Selected", content.transform).transform);
			Set(timeline, "_line", (RectTransform)UI("Line", content.transform).transform);
			Set(timeline, "_elementPrefab", UI("Mark", Off("TimelinePrefabs", null).transform, typeof(Image), typeof(Button)));
			content.timeline = timeline;
			help.content = content;

			UIHelpCategory tablet = Category(help.categoryParent, "Tablette"), move = Category(help.categoryParent, "Déplacement");
			Transform pages = UI("Pages", go.transform).transform;
			Sprite picture = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			VideoClip clip = UnityEngine.Resources.Load<VideoClip>("Aide/teleport");
			Page(pages, "Prendre la tablette", tablet, new UIHelpElementInfo.HelpContentInfo { title = "Approchez", image = picture });
			// Three steps: a picture, a video, and a step with no image at all.
			UIHelpElementInfo teleport = Page(pages, "Se téléporter", move,
				new UIHelpElementInfo.HelpContentInfo { title = "Visez le sol", image = picture },
				new UIHelpElementInfo.HelpContentInfo { title = "Relâchez", resourceType = UIHelpElementInfo.HelpContentInfo.ResourceType.video, videoClip = clip },
				new UIHelpElementInfo.HelpContentInfo { title = "Arrivée", image = null });

			// The settings screen initialises its help.
			UISettingsCanvas canvas = SettingsCanvas();
			Set(canvas, "_help", help);
			Set(canvas, "_helpButton", Button("HelpButton", canvas.transform));
			go.SetActive(true);
			Manager(canvas).gameObject.SetActive(true);
			// Two steps let the settings screen and its help initialise before the rows are
			// inspected.
			PlayerLoop.Step(2);

			// Passing true includes inactive rows, so both pages' rows are found, in creation
			// order.
			Button[] rows = help.elementsParent.GetComponentsInChildren<Button>(true);
			// Before any choice, only the first category's page row is shown.
			Assert.Equal(new[] { true, false }, rows.Select(r => r.gameObject.activeSelf).ToArray());
			Assert.Equal("Prendre la tablette", rows[0].GetComponentInChildren<Text>().text);
			move.OnPointerDown(null);
			Assert.Equal(new[] { false, true }, rows.Select(r => r.gameObject.activeSelf).ToArray());

			// Opening a page sets the title to the page's title and shows its first step with the
			// picture, one timeline mark per step, and previous hidden because there is no earlier
			// step.
			rows[1].onClick.Invoke();
			Assert.Equal("Se téléporter", help.title.text);
			Assert.True(content.gameObject.activeSelf);
			Assert.Equal("Visez le sol", content.title.text);
			Assert.True(content.image.gameObject.activeSelf);
			Assert.Equal(3, timeline.transform.childCount);
			Assert.False(content.previous.activeSelf);

			content.OnClickNext();
			Assert.Equal("Relâchez", content.title.text);
			Assert.True(content.video.gameObject.activeSelf);
			Assert.Same(clip, content.video.player.clip);
			Assert.True(content.video.pause.gameObject.activeSelf);
			// Pausing swaps the shown button from pause to play.
			content.video.OnClickPause();
			Assert.True(content.video.play.gameObject.activeSelf);

			// The last mark of the timeline: the last step, next hidden, the grey placeholder.
			timeline.transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
			Assert.Equal("Arrivée", content.title.text);
			Assert.False(content.next.activeSelf);
			Assert.True(content.previous.activeSelf);
			Assert.Equal(new Color32(66, 65, 67, 255), (Color32)content.image.color);

			// Previous from a page closes the content and puts back the help screen's own title.
			help.OnClickPrevious();
			Assert.False(content.gameObject.activeSelf);
			Assert.Equal("Aide", help.title.text);
		}
	}
}
