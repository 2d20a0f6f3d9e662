/*
 * Abstract base for a selector panel with a row of family buttons and an elements area; subclasses
 * supply the family data, the element refresh and the save and reset of state. Start calls the
 * subclass Init. SetupCategories finds the family components and their buttons under familyContent
 * and wires hover and press handlers keyed by each family's hash. Hovering a family shows its
 * formatted name in familyNamePanel. Pressing one moves the selection contour onto that family,
 * saves the state of the family being left, stores the new hash and asks the subclass to refresh
 * the elements.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI {
	public abstract class UIElementSelector : MonoBehaviour {

		public PreviewEvent OnClickPreviewProduct;
		public EmptyEvent OnReset;

		public UIPreview uiPreview;
		public Transform previewAnchor;

		protected bool _initDone = false;

		public Transform familyContent;
		public GameObject familyNamePanel;
		public Text familyNameText;
		[SerializeField] private RectTransform _selectedFamilyContour;

		public Transform elementsContent;

		[SerializeField] private GameObject hidePanel;

		protected int _currentFamily;
		protected IMonoFamilyData[] _families;

		public delegate void PreviewEvent(Sprite sprite, string description);

		public abstract void Init();

		public abstract Dictionary<int, FamilyData> allCategories {
			get;
		}

		public abstract void SaveCurrentState();
		public abstract void ResetCurrentState();
		public abstract void UpdateElements(int hash);
		
		public abstract bool hasElement(int hash);

		protected abstract void OnElementEnter(int index);
		protected abstract void OnElementExit(int index);

		private void Start() {
			Init();
		}

		public void SetActive(bool state) {
			hidePanel.SetActive(state);
		}

		protected void SetupCategories() {
			// The two arrays are matched only by index, so buttons[i] is taken to be the button of
			// _families[i]; an extra or missing button under familyContent shifts every later
			// pairing.
			_families = familyContent.GetComponentsInChildren<IMonoFamilyData>(true);
			UIAdvancedButton[] buttons = familyContent.GetComponentsInChildren<UIAdvancedButton>(true);
			List<int> hashList = new List<int>(_families.Length);

			for (int i = 0; i < _families.Length; i++) {
				int hash = _families[i].familyDataHash;
				// The first family with a given hash wins; a later duplicate has its button hidden
				// and gets no handlers.
				if (hashList.Contains(hash)) {
					Debug.LogErrorFormat("The family hash {0} has already been processed ! This should not happen !", hash);
					buttons[i].gameObject.SetActive(false);
					continue;
				}

				hashList.Add(hash);

				// Hover effect management
				buttons[i].OnEnter += () => OnFamilyEnter(hash);
				buttons[i].OnExit += OnFamilyExit;
				buttons[i].OnDown += () => OnClickFamily(hash);
			}
		}

		public virtual void ValidateCategories() {
		}

		private void OnFamilyEnter(int hash) {
			// Hovering the family that is already selected shows no name panel.
			if (_currentFamily == hash) {
				return;
			}

			familyNamePanel.SetActive(true);

			// When the subclass reports no element for the hash, the panel is hidden again at
			// once, and allCategories is never indexed with that hash.
			if (hasElement(hash)) {
				familyNameText.text = allCategories[hash].familyFormattedName;
			}
			else {
				OnFamilyExit();
			}
		}

		private void OnFamilyExit() {
			familyNamePanel.SetActive(false);
		}

		protected virtual void OnClickFamily(int hash) {
			OnFamilyExit();
			for (int i = 0; i < _families.Length; i++) {
				if (_families[i].familyDataHash == hash) {
					// The contour is moved under the chosen family and its local transform reset
					// so that it sits on that family; a zero sizeDelta gives it exactly the size
					// of its anchor rectangle.
					_selectedFamilyContour.SetParent(_families[i].transform);
					_selectedFamilyContour.localScale = Vector3.one;
					_selectedFamilyContour.localRotation = Quaternion.identity;
					_selectedFamilyContour.anchoredPosition = Vector2.zero;
					_selectedFamilyContour.sizeDelta = Vector2.zero;
					break;
				}
			}

			// SaveCurrentState runs before _currentFamily changes, so the subclass saves the state
			// of the family being left, not the new one.
			SaveCurrentState();

			_currentFamily = hash;
			UpdateElements(hash);
		}

		public void OnClickReset() {
			// OnReset listeners run before the subclass resets its state.
			OnReset?.Invoke();
			ResetCurrentState();
		}
	}
}
