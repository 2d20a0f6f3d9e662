/*
 * Pairs one ErrorData with the UI pieces currently displaying it. The hash is taken once from the
 * ErrorData at construction, and ErrorElementsManager.ShowErrorElements fills in the three UI
 * references.
 */
using UnityEngine;

using UnityEngine.UI;

using ZALRAZO.Unity;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Unity.Activity.UI
{
	public class UIErrorElementData
	{
		#region ATTRIBUTES
		public ErrorData errorData;
		public int hash;
		public UIAdvancedButton advancedButton;
		public UISliderButton activeSlider;
		public GameObject randomImage;

		#endregion

		#region CONSTRUCTORS

		public UIErrorElementData() { }
		public UIErrorElementData(ErrorData errorData)
		{
			this.errorData = errorData;
			this.hash = errorData.GetHashCode();
		}
		#endregion
	}
}
