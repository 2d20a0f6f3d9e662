using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Unity.XR.Dialog.UI;

namespace ZALRAZO.Unity.XR.Dialog
{
    /// <summary>
    /// A footer button offered by a conversation, and what its click does.
    /// </summary>
    [Serializable]
    public class FooterButtonContent
    {
        public FooterButton.Type Type;
        public UnityEvent OnClick = new UnityEvent();
    }

    /// <summary>
    /// An answer button of a conversation's grid. Buttons sharing a non-empty group exclude each
    /// other; the others can be selected together.
    /// </summary>
    [Serializable]
    public class GridButtonContent
    {
        public string ID;
        public string groupID;
        public string buttonText;
        [TextArea]
        public string associatedText;
        public Sprite sprite;
        public Color color = Color.white;
        public UnityEvent OnClick = new UnityEvent();
    }

    /// <summary>
    /// One step of a dialog: the text said, the answers offered in the grid and the footer buttons.
    /// </summary>
    [Serializable]
    public class Conversation
    {
        public string ID;
        [TextArea]
        public string dialogText = string.Empty;
        public List<GridButtonContent> gridButtons = new List<GridButtonContent>();
        public List<FooterButtonContent> footersButtons = new List<FooterButtonContent>();

        /// <summary>
        /// The first footer button of that type, or null.
        /// </summary>
        public FooterButtonContent GetFooterButtonByType(FooterButton.Type type)
        {
            return footersButtons.Find(b => b.Type == type);
        }

        /// <summary>
        /// The grid button with that ID, or null.
        /// </summary>
        public GridButtonContent GetGridButtonByID(string id)
        {
            return gridButtons.Find(b => b.ID == id);
        }

        /// <summary>
        /// The contents of the given grid buttons (matched by ID; unknown ones are skipped).
        /// </summary>
        public GridButtonContent[] ConvertUIButtonInButtonContent(List<GridButton> buttons)
        {
            List<GridButtonContent> result = new List<GridButtonContent>(buttons.Count);
            foreach (GridButton button in buttons)
            {
                GridButtonContent content = GetGridButtonByID(button.ID);
                if (content != null)
                    result.Add(content);
            }
            return result.ToArray();
        }
    }
}
