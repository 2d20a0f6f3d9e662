using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Gizmo drawing helpers (editor only; they draw nothing in a player build).
    /// </summary>
    public static class GizmosUtils
    {
        /// <summary>
        /// Writes <paramref name="text"/> in the scene view at <paramref name="position"/>, raised
        /// by <paramref name="verticalOffset"/> pixels.
        /// </summary>
        public static void DrawText(string text, Vector3 position, int fontSize = 12, float verticalOffset = 0f, Color? color = null)
        {
#if UNITY_EDITOR
            var style = new GUIStyle();
            style.fontSize = fontSize;
            style.normal.textColor = color ?? Color.white;
            style.contentOffset = new Vector2(0f, -verticalOffset);
            UnityEditor.Handles.Label(position, text, style);
#endif
        }
    }
}
