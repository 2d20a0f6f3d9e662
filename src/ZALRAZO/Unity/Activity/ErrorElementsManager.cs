/*
 * Collects the scene's error elements and serves them to the UI one family at a time through a
 * shared pool of toggle objects. Awake registers the singleton, drops null entries and records one
 * FamilyData per family hash. Start groups the elements by family and then sizes the pool to the
 * largest group, so those two steps must run in that order. Callers reparent the pool with
 * LinkAllErrorElements and bind it to one family with ShowErrorElements.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.Activity.UI;

namespace ZALRAZO.Unity.Activity
{
	public class ErrorElementsManager : MonoBehaviour
	{
		#region PROPERTIES

		/// <summary>
		/// Awake sets this only while it is still null; when it is already set, that Awake does
		/// nothing.
		/// </summary>
		public static ErrorElementsManager instance { get; private set; }
		public int dataCount { get { return data.Length; } }
		public Dictionary<int, FamilyData> familyData { get { return _familyData; } }

		#endregion

		#region ATTRIBUTES

		public ErrorElement[] data;

		public FamilyData.FamilyToggleEvent OnErrorElementFamilyChanged;
		public FamilyData.FamilyToggleEvent OnErrorElementsFamilyChanged;

		private Dictionary<int, List<UIErrorElementData>> _errorElements;
		private Dictionary<int, FamilyData> _familyData = new Dictionary<int, FamilyData>(new IntComparer());
		/// <summary>
		/// Shared by all families; its length is the size of the largest family.
		/// </summary>
		private Transform[] _cachedErrorElements;

		#endregion
		#region BEHAVIOUR
		public GameObject errorElementTogglePrefab;
		public Transform errorElementTogglesContent;

		#endregion

		#region LOGIC

		void Awake()
		{
			if (instance == null) {
				instance = this;
				List<ErrorElement> errorElements = new List<ErrorElement>(this.data);
				// Walks backwards so RemoveAt never shifts an entry not yet visited; when several
				// elements share a family, the FamilyData of the last one is kept.
				for (int i = errorElements.Count - 1; i > -1; --i) {
					if (errorElements[i] == null) {
						errorElements.RemoveAt(i);
					} else if (!this._familyData.ContainsKey(errorElements[i].familyHash)) {
						this._familyData.Add(errorElements[i].familyHash, errorElements[i].errorData.familyData);
					}
				}
				// dataCount still reads the old array here, so data is replaced only when nulls
				// were removed.
				if (errorElements.Count != dataCount) {
					data = errorElements.ToArray();
				}
			}
		}

		void Start()
		{
			this.CreateErrorElementsRawCache();
			this.CreateCachedErrorElementsToggles();
		}

		void CreateErrorElementsRawCache()
		{
			this._errorElements = new Dictionary<int, List<UIErrorElementData>>(new IntComparer());
			FamilyData familyHash = null;

			for (int i = 0; i < this.dataCount; i++) {
				// Groups by the hash of a FamilyData rebuilt from the family id and formatted
				// name, not by the element's familyHash field.
				familyHash = new FamilyData(data[i].errorData.familyData.familyId, data[i].errorData.familyData.familyFormattedName);

				if (!this._errorElements.ContainsKey(familyHash.hash)) {
					this._errorElements.Add(familyHash.hash, new List<UIErrorElementData>(20));
				}
				this._errorElements[familyHash.hash].Add(new UIErrorElementData(this.data[i].errorData));
			}
		}

		void CreateCachedErrorElementsToggles()
		{
			if (errorElementTogglePrefab != null) {
				int maxNumber = 0;
				foreach (KeyValuePair<int, List<UIErrorElementData>> errorelements in this._errorElements) {
					if (errorelements.Value.Count > maxNumber) {
						maxNumber = errorelements.Value.Count;
					}
				}

				// Example: families of 3, 7 and 2 elements give 7 toggles, each parked at scale
				// zero until it is linked.
				this._cachedErrorElements = new Transform[maxNumber];
				for (int i = 0; i < maxNumber; i++) {
					this._cachedErrorElements[i] = Instantiate(errorElementTogglePrefab).transform;
					this._cachedErrorElements[i].transform.SetParent(errorElementTogglesContent);
					this._cachedErrorElements[i].transform.localPosition = Vector3.one * 999;
					this._cachedErrorElements[i].transform.localScale = Vector3.zero;
				}
			}
		}

		public void LinkAllErrorElements(Transform transform)
		{
			Vector3 scale = Vector3.one;
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			for (int i = 0; i < this._cachedErrorElements.Length; i++) {
				if (this._cachedErrorElements[i].transform.parent != transform) {
					this._cachedErrorElements[i].transform.SetParent(transform);
					this._cachedErrorElements[i].transform.localScale = scale;
					this._cachedErrorElements[i].transform.localRotation = rotation;
					this._cachedErrorElements[i].transform.localPosition = position;
				}
			}
		}

		public List<UIErrorElementData> ShowErrorElements(int familyHash)
		{
			if (this._errorElements.ContainsKey(familyHash)) {
				for (int i = 0; i < this._cachedErrorElements.Length; i++) {
					// Example: a family of 3 with a pool of 7 shows entries 0 to 2 and hides 3 to
					// 6; the shown entries are bound into the family's data, with child 0 as the
					// slider, the root as the button and child 2 as the random image.
					if (i >= this._errorElements[familyHash].Count) {
						this._cachedErrorElements[i].gameObject.SetActive(false);
					} else {
						this._cachedErrorElements[i].gameObject.SetActive(true);
						this._errorElements[familyHash][i].activeSlider = this._cachedErrorElements[i].GetChild(0).GetComponent<UISliderButton>();
						this._errorElements[familyHash][i].advancedButton = this._cachedErrorElements[i].GetComponent<UIAdvancedButton>();
						this._errorElements[familyHash][i].randomImage = this._cachedErrorElements[i].GetChild(2).gameObject;
					}
				}
				return this._errorElements[familyHash];
			}
			return null;
		}

		public bool hasErrorElements(int familyHash)
		{
			return this._errorElements.ContainsKey(familyHash);
		}

		public void OnErrorElementFamilyToggleChanged(int hash, Toggle sender)
		{
			// Fires only when the toggle turns on, not when it turns off.
			if (sender.isOn && OnErrorElementFamilyChanged != null) {
				this.OnErrorElementFamilyChanged(hash, sender);
			}
		}

		/// <summary>
		/// Returns the first element whose error id matches, or null when there is no instance or
		/// no match.
		/// </summary>
		public static ErrorElement GetErrorElement(string id)
		{
			ErrorElement error = null;
			if (instance != null) {
				for (int i = 0; i < instance.data.Length; i++) {
					if (instance.data[i].errorData.id == id) {
						error = instance.data[i];
						break;
					}
				}
			}
			return error;
		}

		public void SetErrorElementsActive(bool value)
		{
			for (int i = 0; i < this.data.Length; i++) {
				// Each element's parent object and its default object end up in opposite states.
				this.data[i].transform.parent.gameObject.SetActive(value);
				if (this.data[i].errorData.defaultObject != null) {
					this.data[i].errorData.defaultObject.SetActive(!value);
				}
			}
		}

		#endregion
	}
}
