using UnityEngine;

namespace ZALRAZO.Unity.XR.Dialog
{
    /// <summary>
    /// The conversations of a dialog, set up in the scene.
    /// </summary>
    public class DialogData : MonoBehaviour
    {
        [SerializeField]
        private Conversation[] conversations = new Conversation[0];

        /// <summary>
        /// The conversation with that ID, or null.
        /// </summary>
        public Conversation GetConversationByID(string id)
        {
            if (conversations != null)
            {
                foreach (Conversation conversation in conversations)
                {
                    if (conversation != null && conversation.ID == id)
                        return conversation;
                }
            }
            return null;
        }
    }
}
