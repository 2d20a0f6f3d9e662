/*
 * Wraps one instance of a file-button prefab and caches its child controls by fixed child index,
 * so other code can use them without searching the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Unity.Activity.UI
{
    public class FileButton
    {
        public GameObject gameObject;
        public Button fileBtn;
        public Text buttonTitle;
        public Button informationBtn;
        public Button deleteBtn;
        public Button resetBtn;
        public UISliderButton activeSlider;

        /// <summary>
        /// With a null gameObject every field stays null, so a subclass can skip this layout and
        /// fill the fields itself. Expected layout: child 0 is the file button with its title text
        /// at child 0; child 2 holds the information, delete and reset buttons in that order; child
        /// 3 is the slider.
        /// </summary>
        public FileButton(GameObject gameObject)
        {
            if (gameObject != null)
            {
                this.gameObject = gameObject;
                fileBtn = gameObject.transform.GetChild(0).GetComponent<Button>();
                buttonTitle = fileBtn.transform.GetChild(0).GetComponent<Text>();

                informationBtn = gameObject.transform.GetChild(2).GetChild(0).GetComponent<Button>();
                deleteBtn = gameObject.transform.GetChild(2).GetChild(1).GetComponent<Button>();
                resetBtn = gameObject.transform.GetChild(2).GetChild(2).GetComponent<Button>();
                activeSlider = gameObject.transform.GetChild(3).GetComponent<UISliderButton>();
            }
        }
    }
}
