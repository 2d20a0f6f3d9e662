using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    /// <summary>
    /// A scroll bar of the tablet's document view, which the documents panel attaches to its
    /// ScrollRect or detaches, according to the template shown.
    /// </summary>
    public class UITabletScrollBar : MonoBehaviour
    {
        [SerializeField, Validator.Optional]
        private Scrollbar _scrollbar;

        /// <summary>
        /// The Scrollbar set in the inspector, or else the one on this object.
        /// </summary>
        public Scrollbar scrollbar
        {
            get
            {
                if (_scrollbar == null)
                    _scrollbar = GetComponent<Scrollbar>();
                return _scrollbar;
            }
        }
    }
}
