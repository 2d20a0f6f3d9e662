/*
 * Help panel that lists help topics grouped by category. Init runs only once. It sets up the
 * content view and the category buttons, gathers every UIHelpElementInfo under this object and
 * under the optional extra parent, builds one list entry from elementPrefab for each, and then
 * selects category 0. Picking a category shows only the topics and list entries linked to it.
 * Clicking an entry opens its content and shows the previous button, and OnClickPrevious returns
 * to the list.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Tablet;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity {
	public class UIHelp : MonoBehaviour, IGameObject, IInitable {
		public Text title;
		public UIHelpContent content;
		public GameObject previousButton;

		public Transform categoryParent;
		[Optional] public Transform otherCategoriesParent;
		private List<UIHelpCategory> _categories;
		public GameObject categoryHighlightDescription;
		private Text _categoryDescription;
		[Optional] public Transform currentCategoryHighlight;

		public GameObject elementPrefab;
		public Transform elementsParent;
		[Optional] public Transform otherElementsParent;
		private List<UIHelpElementInfo> _allElements;
		private List<GameObject> _instances;

		private bool _initDone;
		/// <summary>
		/// -1 means no category is selected; Init changes it to 0.
		/// </summary>
		private int _currentCategory = -1;

		public void Init() {
			if (_initDone) {
				return;
			}
			previousButton.SetActive(false);

			content.Init();

			SetupCategories();

			_allElements = new List<UIHelpElementInfo>();
			// Children of this object are gathered even when inactive, while those under
			// otherElementsParent are gathered only when active.
			_allElements.AddRange(GetComponentsInChildren<UIHelpElementInfo>(true));
			if (otherElementsParent != null) {
				_allElements.AddRange(otherElementsParent.GetComponentsInChildren<UIHelpElementInfo>());
			}

			_instances = new List<GameObject>();
			// _instances[i] is the list entry for _allElements[i]; OnClickCategory relies on the
			// two lists sharing the same index.
			for (int i = 0; i < _allElements.Count; i++) {
				GameObject go = Instantiate(elementPrefab);
				go.transform.SetParent(elementsParent);
				go.transform.localRotation = Quaternion.identity;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				
				Button clickButton = go.GetComponent<Button>();
				// Replacing onClick drops any listeners saved on the prefab, so a click only runs
				// OnClickElement.
				clickButton.onClick = new Button.ButtonClickedEvent();
				// j copies the loop index; capturing i itself would give every lambda the value i
				// has after the loop.
				int j = i;
				clickButton.onClick.AddListener(() => OnClickElement(j));
				
				_allElements[i].SetUIData(go.transform);

				_instances.Add(go);
			}

			// At least one category is needed here, since OnClickCategory reads _categories[0].
			OnClickCategory(0);

			_initDone = true;
		}

		protected void SetupCategories() {
			_categoryDescription = categoryHighlightDescription.GetComponentInChildren<Text>();
			categoryHighlightDescription.SetActive(false);

			_categories = new List<UIHelpCategory>(categoryParent.GetComponentsInChildren<UIHelpCategory>());
			if (otherCategoriesParent != null) {
				UIHelpCategory[] cats = otherCategoriesParent.GetComponentsInChildren<UIHelpCategory>();
				for (int i = 0; i < cats.Length; i++) {
					// Categories from the extra parent are moved under categoryParent and reset to
					// its local origin, scale and rotation, so that all categories share one row.
					cats[i].transform.SetParent(categoryParent);
					cats[i].transform.localScale = Vector3.one;
					cats[i].transform.localRotation = Quaternion.identity;
					cats[i].transform.localPosition = Vector3.zero;
				}

				_categories.AddRange(cats);
			}

			for (int i = 0; i < _categories.Count; i++) {
				int tempIndex = i;

				// Every category starts white, and its first child's Text shows the button's
				// highlightText.
				_categories[i].GetComponent<Image>().color = Color.white;
				_categories[i].transform.GetChild(0).GetComponent<Text>().text = _categories[i].highlightText;

				// Hover effect
				_categories[i].OnEnter += () => OnCategoryEnter(tempIndex);
				_categories[i].OnExit += OnCategoryExit;
				_categories[i].OnDown += () => OnClickCategory(tempIndex);
			}
		}

		private void OnCategoryEnter(int index) {
			// Hovering the selected category shows no description.
			if (index == _currentCategory) {
				return;
			}

			categoryHighlightDescription.SetActive(true);
			_categoryDescription.text = _categories[index].description;
		}

		private void OnCategoryExit() {
			categoryHighlightDescription.SetActive(false);
		}

		private void OnClickCategory(int index) {
			_currentCategory = index;
			categoryHighlightDescription.SetActive(false);
			for (int i = 0; i < _allElements.Count; i++) {
				// Categories are compared by reference; the topics and entries of other categories
				// are deactivated.
				_allElements[i].gameObject.SetActive(_allElements[i].linkedCategory == _categories[index]);
				_instances[i].SetActive(_allElements[i].linkedCategory == _categories[index]);
			}
		}

		private void OnClickElement(int index) {
			previousButton.SetActive(true);
			content.Show(_allElements[index]);
			title.text = _allElements[index].title;
		}

		public void OnClickPrevious() {
			previousButton.SetActive(false);
			// Sets the title back to the default Aide when the list view returns.
			title.text = "Aide";
			content.Hide();
		}

		#region Interface

		Transform IGameObject.transform { get { return transform; } }
		GameObject IGameObject.gameObject { get { return gameObject; } }
		bool IGameObject.enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		#endregion
	}
}
