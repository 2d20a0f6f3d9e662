/*
 * Hosts a dialog panel that shows a Conversation loaded by ID from DialogData, with grid buttons
 * for choices and footer buttons such as validate and cancel. UpdateConversationAndShowUIDialog is
 * the entry point: it hides the other popups, shows this one, re-initialises the panel and wires
 * its click callbacks, loads the conversation, then types the text out over time. Footer and grid
 * clicks are first broadcast through NotifyManager and then run the clicked content's OnClick.
 * Hide stops any text still being typed.
 */
using ZALRAZO.Utils.Log;
using ZALRAZO.Unity.XR.Dialog;
using ZALRAZO.Unity.XR.Dialog.UI;
using ZALRAZO.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletDialogControlerPopup : UIPopup
    {
        [Header("General Settings")]
        public DialogData data;
        public AudioSource audioSource;

        [Header("Dialog Settings")]
        [Tooltip("Conversation loaded at the begining of the app.")]
        public string initialConversationID;

        [Tooltip("How fast the text will appear. 0.1f = 10 words per second")]
        public float textSpeed = 0.1f;

        [Tooltip("Conversation currently loaded on UI, not necessary displayed.")]
        public Conversation activeConversation = new Conversation();
        [Header("UI Components")]
        public Panel dialogPanel;

        [SerializeField]
        private UITopUIs _uiTopUIs;

        public override void Init()
        {
            // _data is the inherited popup state; data in this class is the DialogData field,
            // which is why the guard does not use it.
            if (!_data.initDone)
            {
                dialogPanel.AwakeInit();
                dialogPanel.StartInit();
                dialogPanel.OnFooterButtonClickedEvent = OnFooterButtonClicked;
                dialogPanel.grid.OnGridButtonClickedEvent = OnGridButtonClicked;

                PostInit();
            }
        }

        /// <summary>
        /// The panel is re-initialised and its callbacks reassigned on every call. The non-animated
        /// UpdateConversation fills the text at once, so the text is cleared again and typed out at
        /// textSpeed.
        /// </summary>
        public void UpdateConversationAndShowUIDialog(string conversationID)
        {
            _uiTopUIs.ShowBaseAndHidePopups();
            Show();
            dialogPanel.AwakeInit();
            dialogPanel.StartInit();
            dialogPanel.OnFooterButtonClickedEvent = OnFooterButtonClicked;
            dialogPanel.grid.OnGridButtonClickedEvent = OnGridButtonClicked;
            UpdateConversation(conversationID, false);
            dialogPanel.text.text = String.Empty;
            dialogPanel.grid.Show(true);
            dialogPanel.text.DisplayTextOverTime(activeConversation.dialogText, textSpeed, 0.75f);
        }

        /// <summary>
        /// When data is null the current activeConversation is kept and redrawn.
        /// </summary>
        private void UpdateConversation(string conversationID, bool animated)
        {
            if (data != null)
            {
                Conversation newConversation = data.GetConversationByID(conversationID);
                activeConversation = newConversation;
            }

            if (animated)
            {
                // The animated path hides grid and footer first, rebuilds them, and types the text
                // at a fixed 0.1 rather than textSpeed. The footer reappears only if it has
                // buttons; the grid reappears whenever it has buttons, whether or not there is a
                // footer.
                dialogPanel.grid.Hide(true);
                dialogPanel.HideFooter(true);

                bool hasGrid = UpdateGrid(activeConversation.gridButtons);

                dialogPanel.text.DisplayTextOverTime(activeConversation.dialogText, 0.1f);

                bool hasFooter = UpdateFooter(activeConversation.footersButtons);

                if (hasFooter)
                {
                    dialogPanel.ShowFooter(true);

                    if (hasGrid)
                        dialogPanel.grid.Show(true);
                }
                else
                {
                    if (hasGrid)
                        dialogPanel.grid.Show(true);
                }
            }
            else
            {
                // The non-animated path sets the text directly and shows or hides the footer and
                // the grid at once, each depending on whether it has buttons.
                dialogPanel.text.text = activeConversation.dialogText;

                bool hasFooter = UpdateFooter(activeConversation.footersButtons);

                if (hasFooter)
                    dialogPanel.ShowFooter(false);
                else
                    dialogPanel.HideFooter(false);


                bool hasGrid = UpdateGrid(activeConversation.gridButtons);

                if (hasGrid)
                    dialogPanel.grid.Show(false);
                else
                    dialogPanel.grid.Hide(false);
            }
        }

        /// <summary>
        /// Broadcasts the clicked type together with the conversation and the currently selected
        /// grid buttons, then runs the clicked footer content's OnClick. The message is sent before
        /// that callback runs.
        /// </summary>
        public void OnFooterButtonClicked(FooterButton.Type type)
        {
            if (activeConversation != null)
            {
                FooterButtonContent contentClicked = activeConversation.GetFooterButtonByType(type);
                GridButtonContent[] selectedButtons = activeConversation.ConvertUIButtonInButtonContent(dialogPanel.grid.GetSelectedButtons());

                // NotifyManager Event
                string m = null ;

                // A type outside these four cases leaves m null.
                switch (type)
                {
                    case FooterButton.Type.Validate:
                        m = "validate";
                        break;
                    case FooterButton.Type.Cancel:
                        m = "cancel";
                        break;
                    case FooterButton.Type.Previous:
                        m = "previous";
                        break;
                    case FooterButton.Type.Repeat:
                        m = "repeat";
                        break;
                }

                NotifyManager.SendMessage(
                    this,
                    Message.Combine(m),
                    new object[] {
                            activeConversation,
                            selectedButtons
                    }
                );

                contentClicked.OnClick.Invoke();
            }
        }

        /// <summary>
        /// The message carries "clicked" and the button ID. OnClick runs only when the content
        /// defines one.
        /// </summary>
        public void OnGridButtonClicked(string buttonID)
        {
            if (activeConversation != null)
            {
                GridButtonContent contentClicked = activeConversation.GetGridButtonByID(buttonID);

                // NotifyManager Event
                NotifyManager.SendMessage(
                    this,
                    Message.Combine("clicked", buttonID),
                    new object[] { activeConversation });
                // NotifyManager Event

                if (contentClicked.OnClick != null)
                    contentClicked.OnClick.Invoke();
            }
        }

        /// <summary>
        /// Duplicate types collapse, and each of the four panel buttons is shown only if its type
        /// is present. [Validate, Validate, Cancel] shows validate and cancel and returns true; an
        /// empty list hides all four and returns false.
        /// </summary>
        private bool UpdateFooter(List<FooterButtonContent> buttons)
        {
            List<FooterButton.Type> types = new List<FooterButton.Type>();

            foreach (FooterButtonContent c in buttons)
            {
                types.Add(c.Type);
            }

            types = types.Distinct().ToList();

            dialogPanel.validate.gameObject.SetActive(types.Contains(FooterButton.Type.Validate));
            dialogPanel.cancel.gameObject.SetActive(types.Contains(FooterButton.Type.Cancel));
            dialogPanel.repeat.gameObject.SetActive(types.Contains(FooterButton.Type.Repeat));
            dialogPanel.previous.gameObject.SetActive(types.Contains(FooterButton.Type.Previous));

            return types.Count > 0;
        }

        /// <summary>
        /// The grid is cleared before refilling, so buttons from the previous conversation never
        /// remain. Returns false for an empty list.
        /// </summary>
        private bool UpdateGrid(List<GridButtonContent> buttons)
        {
            dialogPanel.grid.Clear();

            foreach (GridButtonContent c in buttons)
            {
                dialogPanel.grid.Add(c.ID, c.groupID, c.buttonText, c.associatedText, c.sprite, c.color);
            }

            return buttons.Count > 0;
        }

        public override void Hide(bool callEvent = true)
        {
            // Text typing is stopped before the popup hides.
            dialogPanel.text.StopDisplayText();
            base.Hide(callEvent);
        }

    }
}
