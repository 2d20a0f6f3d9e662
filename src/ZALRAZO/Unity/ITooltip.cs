using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// A text bubble that follows its anchor. enabled is true while it is shown.
    /// </summary>
    public interface ITooltip
    {
        Transform transform { get; }

        /// <summary>
        /// The point the bubble points at; callers move it to place the tooltip.
        /// </summary>
        Transform anchor { get; }

        string text { get; set; }

        bool enabled { get; }

        /// <summary>
        /// delayed lets the bubble fade in instead of appearing at once.
        /// </summary>
        void Show(bool delayed = false);

        void Hide(bool delayed = false);

        /// <summary>
        /// Creates the anchor at the tooltip's current place, so the bubble can be moved apart
        /// from it.
        /// </summary>
        void MakeAnchor();
    }
}
