/*
 * Lets the user choose error elements family by family and keeps the choice in a dictionary from
 * family hash to the chosen ErrorData. SetupElements groups a saved list into that dictionary and
 * opens the first family. Showing a family borrows the manager's shared toggle pool and sets each
 * slider from the selection. Because the pool is shared, slider states must be saved into the
 * selection before another family is shown, which OnClickFamilyToggle and GetElements do;
 * GetElements then flattens all families into one list.
 */
using System.Collections.Generic;

using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Tablet;

using UnityEngine;
using UnityEngine.UI;


namespace ZALRAZO.Unity.Activity.UI
{
	public class UIErrorElements : UIElementSelector
	{
		#region ATTRIBUTES

		public ErrorElementsManager errorElementsManager;

		private List<UIErrorElementData> _errorToggles;
		private Dictionary<int, List<ErrorData>> _selection;

		#endregion

		#region PROPERTIES

		public override Dictionary<int, FamilyData> allCategories { get { return errorElementsManager.familyData; } }

		#endregion

		#region CONSTANTS

		const int __SLIDER_INDEX = 0;
		const int __LABEL_INDEX = 1;

		#endregion

		#region BEHAVIOUR

		public override void Init()
		{
			// Avoid multiple init
			if (!this._initDone) {
				SetupCategories();
				this.ValidateCategories();
				this._initDone = true;
			}
		
		}

		public override void ValidateCategories()
		{
			// Hides each family button whose hash matches no element in the manager's data.
			for (int i = 0; i < this._families.Length; i++) {
				bool exists = false;
				int familyHash = this._families[i].familyDataHash;
				for (int j = 0; j < this.errorElementsManager.dataCount; j++) {
					if (familyHash == this.errorElementsManager.data[j].familyHash) {
						exists = true;
						break;
					}
				}
				if (!exists) {
					this._families[i].transform.gameObject.SetActive(false);
				}
			}
		}

		#endregion

		#region LOGIC
		public void SetupElements(List<ErrorData> visitElements)
		{
			Init();
			// Capacity is the list size, or 20 when there is no list; a null list yields an empty
			// selection.
			this._selection = new Dictionary<int, List<ErrorData>>((visitElements != null) ? visitElements.Count : 20, new ZALRAZO.Unity.XR.Snapping.IntComparer());
			if (visitElements != null) {
				for (int i = 0; i < visitElements.Count; i++) {
					if (!this._selection.ContainsKey(visitElements[i].familyData.hash)) {
						this._selection.Add(visitElements[i].familyData.hash, new List<ErrorData>(20));
					}
					this._selection[visitElements[i].familyData.hash].Add(visitElements[i]);
				}
			}

			// All pooled toggles are moved under this selector's content before a family is shown.
			this.errorElementsManager.LinkAllErrorElements(this.elementsContent);

			// With no family buttons, the selector is switched off.
			if (this._families.Length > 0) {
				// avoid multi-new loading bugs
				this.UpdateElements(this._families[0].familyDataHash);
				this._currentFamily = this._families[0].familyDataHash;
				this.OnClickFamily(this._currentFamily);
			} else {
				this.SetActive(false);
			}
		}

		public override void UpdateElements(int familyHash)
		{
			this._currentFamily = familyHash;
			this._errorToggles = errorElementsManager.ShowErrorElements(familyHash);

			// Guarantees a list for this family, so later lookups by _currentFamily cannot miss.
			if (!this._selection.ContainsKey(familyHash)) {
				this._selection.Add(familyHash, new List<ErrorData>(20));
			}

			if (this._errorToggles != null) {
				for (int i = 0; i < this._errorToggles.Count; i++) {
					// A copy of i for the lambdas; capturing i itself would give every handler the
					// loop's final value.
					int j = i;
					this._errorToggles[i].advancedButton.OnEnter	= () => { OnElementEnter(j); };
					this._errorToggles[i].advancedButton.OnExit		= () => { OnElementExit (j); };
					this._errorToggles[i].advancedButton.OnDown		= () => { OnElementDown (j); };
					this._errorToggles[i].advancedButton.transform.GetChild(__LABEL_INDEX).GetComponent<Text>().text = this._errorToggles[i].errorData.name;
					// The random marker shows only for elements that are AutoErrorElement
					// instances.
					this._errorToggles[i].randomImage.SetActive(ErrorElementsManager.GetErrorElement(this._errorToggles[i].errorData.id) is AutoErrorElement);
					// validate is existing
					bool exists = false;
					for (int k = 0; k < this._selection[familyHash].Count; k++) {
						if (this._errorToggles[i].errorData.GetHashCode() == this._selection[familyHash][k].GetHashCode()) {
							exists = true;
							this._errorToggles[i].activeSlider.SetValue(true, false, true);
							break;
						}
					}
					if (!exists) {
						this._errorToggles[i].activeSlider.SetValue(false, false, true);
					}
				}
			}
		}

		/// <summary>
		/// Syncs the selection with the sliders on screen: a selected element whose slider is off
		/// is removed, and an unselected one whose slider is on is added. Example: selection {A}
		/// with slider A off and slider B on becomes {B}.
		/// </summary>
		public override void SaveCurrentState()
		{
			if (this._errorToggles != null) {
				for (int i = 0; i < this._errorToggles.Count; i++) {
					bool exists = false;
					for (int j = 0; j < this._selection[this._currentFamily].Count; j++) {
						if (this._errorToggles[i].hash == this._selection[this._currentFamily][j].GetHashCode()) {
							if (!this._errorToggles[i].activeSlider.value) {
								this._selection[this._currentFamily].RemoveAt(j);
							}
							exists = true;
							break;
						}
					}
					if (!exists && this._errorToggles[i].activeSlider.value) {
						this._selection[this._currentFamily].Add(this._errorToggles[i].errorData);
						exists = true;
					}
				}
			}
		}

		public override void ResetCurrentState()
		{
			if (this._errorToggles != null) {
				for (int i = 0; i < this._errorToggles.Count; i++) {
					this._errorToggles[i].activeSlider.SetValue(false, true, true);
				}
				// Only the current family's selection is cleared; the other families keep theirs.
				this._selection[this._currentFamily] = new List<ErrorData>(20);
			}
		}

		public override bool hasElement(int hash)
		{
			return this.errorElementsManager.hasErrorElements(hash);
		}

		public List<ErrorData> GetElements()
		{
			this.SaveCurrentState();
			List<ErrorData> selection = new List<ErrorData>();
			foreach (KeyValuePair<int, List<ErrorData>> errorDatas in this._selection) {
				selection.AddRange(errorDatas.Value);
			}
			return selection;
		}

		#endregion

		#region EVENTS

		void OnClickPreview(int id)
		{
			// Forwards the element's sprite and description only when a callback, the toggles and
			// a sprite all exist.
			if (this.OnClickPreviewProduct != null && this._errorToggles != null && this._errorToggles[id].errorData.sprite != null) {
				OnClickPreviewProduct.Invoke(this._errorToggles[id].errorData.sprite, this._errorToggles[id].errorData.description);
			}
		}

		void OnClickFamilyToggle(int familyHash)
		{
			// Saving first keeps the departing family's slider changes, which would otherwise be
			// lost when the pool is rebound.
			this.SaveCurrentState();
			this.UpdateElements(familyHash);
		}

		#endregion

		#region INPUTS
		protected override void OnElementEnter(int index)
		{
			if (this._errorToggles != null) {
				if (this._errorToggles[index].errorData.sprite != null) {
					this.uiPreview.Show(this._errorToggles[index].errorData.sprite, this.previewAnchor, this._errorToggles[index].errorData.name, false);
				}
				// Passes a null event to run the slider's own pointer-enter handling.
				this._errorToggles[index].activeSlider.OnPointerEnter(null);
			}
		}

		protected override void OnElementExit(int index)
		{
			if (this._errorToggles != null) {
				this._errorToggles[index].activeSlider.OnPointerExit(null);
				this.uiPreview.Hide();
			}
		}

		private void OnElementDown(int index)
		{
			if (this._errorToggles != null) {
				// Flips the slider; the change reaches the selection only at the next
				// SaveCurrentState.
				this._errorToggles[index].activeSlider.SetValue(!this._errorToggles[index].activeSlider.value, true, true);
			}
		}
		#endregion
	}	
}
