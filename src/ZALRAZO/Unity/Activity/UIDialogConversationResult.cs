/*
 * Records the outcome of one dialog conversation and grades it. The constructor stores every grid
 * button as a proposition and each toggled-on button as an answer. AddItemsToTask then grades each
 * proposition against the correct IDs and passes all resulting items to the Task in one call.
 * Propositions are matched to answers by ID alone.
 */
using ZALRAZO.Unity.XR.Dialog.UI;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Unity.Activity
{
    public class UIDialogConversationResult
    {
        public string conversationID;

        [System.Serializable]
        public struct DataTuple
        {
            public string ID;
            public string buttonText;

            public DataTuple(GridButton button)
            {
                ID = button.ID;
                buttonText = button.text;
            }

            /// <summary>
            /// Equality compares only ID, so two buttons with the same ID but different text count
            /// as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return ((DataTuple)obj).ID == ID;
            }

            /// <summary>
            /// The hash comes from ID alone, to stay consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return ID.GetHashCode();
            }
        }
        public List<DataTuple> allPropositions;
        public List<DataTuple> answers;

        public UIDialogConversationResult(XR.Dialog.Conversation conversation, List<GridButton> buttons)
        {
            conversationID = conversation.ID;
            answers = new List<DataTuple>(buttons.Count);
            allPropositions = new List<DataTuple>(buttons.Count);
            for (int i = 0; i < buttons.Count; ++i)
            {
                allPropositions.Add(new DataTuple(buttons[i]));

                if (buttons[i].toggle.isOn)
                {
                    answers.Add(new DataTuple(buttons[i]));
                }
            }
        }

        /// <summary>
        /// Gives each proposition one of four results. Selected and correct gives Success, and
        /// selected but not correct gives Fail. Unselected but correct gives Intermediate, and
        /// unselected and not correct gives None. Each item label is the conversation ID, a space
        /// and the button text.
        /// </summary>
        public void AddItemsToTask(Task task, params string[] correctIDs)
        {
            var items = new List<Item>(allPropositions.Count);

            for (int i = 0; i < allPropositions.Count; i++)
            {
                bool found = false;
                // This is a linear search by ID. The break stops at the first match, so each
                // proposition adds exactly one item.
                for (int j = 0; j < answers.Count; j++)
                {
                    if (allPropositions[i].ID == answers[j].ID)
                    {
                        var score = Result.Fail;
                        if (correctIDs.Contains(allPropositions[i].ID))
                        {
                            score = Result.Success;
                        }
                        items.Add(new Item(string.Format("{0} {1}", conversationID, allPropositions[i].buttonText), score));
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    var score = Result.None;
                    if (correctIDs.Contains(allPropositions[i].ID))
                    {
                        score = Result.Intermediate;
                    }
                    items.Add(new Item(string.Format("{0} {1}", conversationID, allPropositions[i].buttonText), score));
                }
            }

            // Items keep the order of allPropositions, which follows the order of the buttons.
            task.AddItems(items);
        }
    }
}
