/*
 * Variant of the file-button wrapper for a different prefab layout: the slider at child 0, name
 * and type texts under children 1 and 2, and the information button at child 3.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Unity.Activity.UI
{
    public class FileButtonSelector : FileButton
    {
        public Text activityName;
        public Text activityType;

        /// <summary>
        /// Passing null to the base constructor skips its lookups, so fileBtn, buttonTitle,
        /// deleteBtn and resetBtn stay null for this variant.
        /// </summary>
        public FileButtonSelector(GameObject gameObject) : base(null)
        {
            this.gameObject = gameObject;
            activeSlider = gameObject.transform.GetChild(0).GetComponent<UISliderButton>();
            activityName = gameObject.transform.GetChild(1).GetChild(0).GetComponent<Text>();
            activityType = gameObject.transform.GetChild(2).GetChild(0).GetComponent<Text>();
            informationBtn = gameObject.transform.GetChild(3).GetComponent<Button>();
        }
    }
}
