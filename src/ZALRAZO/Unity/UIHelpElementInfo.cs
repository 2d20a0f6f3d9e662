/*
 * Data for one help topic: title, description, an optional icon, the category it belongs to and an
 * ordered list of steps. SetUIData writes the title, description and icon into a list entry and
 * reaches each part of that entry by child index. GetElementAt returns one step, or null when the
 * index is out of range.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ZALRAZO.Unity {
	public class UIHelpElementInfo : MonoBehaviour {
		/// <summary>
		/// One step of a topic; resourceType tells whether image or videoClip holds the step's
		/// media.
		/// </summary>
		[System.Serializable]
		public class HelpContentInfo {
			public enum ResourceType {
				image,
				video,
			}

			public ResourceType resourceType;
			public Sprite image;
			public VideoClip videoClip;

			public string title = "Titre de l'étape";
			[TextArea(3, 5)] public string description = "Description de l'étape";
		}

		[SerializeField][Optional] private Sprite _icon;
		[SerializeField][Required] private UIHelpCategory _linkedCategory;
		[SerializeField] private HelpContentInfo[] _content;

		[SerializeField] private string _title = "Titre";
		[SerializeField][TextArea(1, 3)] private string _description = "Description du contenu";

		public string title {
			get { return _title; }
		}

		public string description {
			get { return _description; }
		}

		public UIHelpCategory linkedCategory {
			get { return _linkedCategory; }
		}

		public HelpContentInfo[] content {
			get { return _content; }
		}

		public int stepsCount {
			get { return _content.Length; }
		}

		public void SetUIData(Transform uiElement) {
			// The entry layout is fixed by child index: child 0 holds the title Text, child 2
			// holds the icon at child 0 and the description Text at child 1, child 0; the
			// description is wrapped in italic rich-text tags.
			uiElement.GetChild(0).GetComponent<Text>().text = _title;
			uiElement.GetChild(2).GetChild(1).GetChild(0).GetComponent<Text>().text = string.Format("<i>{0}</i>", _description);
			// Without an icon, the icon object is hidden instead of showing an empty image.
			if (_icon == null) {
				uiElement.GetChild(2).GetChild(0).gameObject.SetActive(false);
			}
			else {
				uiElement.GetChild(2).GetChild(0).gameObject.SetActive(true);
				uiElement.GetChild(2).GetChild(0).GetComponent<Image>().sprite = _icon;
			}
		}

		public HelpContentInfo GetElementAt(int index) {
			HelpContentInfo content = null;
			
			// With 3 steps, indexes 0 to 2 return a step, while -1 and 3 return null.
			if(index >= 0 && index < _content.Length) {
				content = _content[index];
			}

			return content;
		}
	}
}
