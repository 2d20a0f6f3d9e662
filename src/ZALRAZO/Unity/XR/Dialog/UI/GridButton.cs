using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// An answer button of a dialog <see cref="Grid"/>: a toggle with a label, an optional picture
    /// and a text associated with the answer.
    /// </summary>
    public class GridButton : MonoBehaviour
    {
        public Toggle toggle;
        public Text label;
        public Image image;

        public string ID { get; private set; }
        public string groupID { get; private set; }
        public string associatedText { get; private set; }

        public string text
        {
            get { return label != null ? label.text : string.Empty; }
        }

        public void Setup(string id, string groupID, string buttonText, string associatedText, Sprite sprite, Color color)
        {
            ID = id;
            this.groupID = groupID;
            this.associatedText = associatedText;
            if (label != null)
                label.text = buttonText;
            if (image != null)
            {
                image.sprite = sprite;
                image.color = color;
                image.gameObject.SetActive(sprite != null);
            }
            if (toggle != null)
                toggle.isOn = false;
        }
    }
}
