using UnityEngine;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Structure to store MessageBox informations
    /// </summary>
    [System.Serializable]
    public class MessageBoxData
    {
        /// <summary>
        /// Message content
        /// </summary>
        public string message;
        /// <summary>
        /// Message title
        /// </summary>
        public string title;
        /// <summary>
        /// Message picto
        /// </summary>
        public Sprite picto;
        /// <summary>
        /// Buttons at the bottom of the box
        /// </summary>
        public MessageBoxButtons type = MessageBoxButtons.ok;
    }
}
