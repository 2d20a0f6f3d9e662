using UnityEngine;

namespace ZALRAZO.Unity
{
    public static class InputHelper
    {
        /// <summary>
        /// True while any Shift, Control, Alt or Command key is held.
        /// </summary>
        public static bool AreModifierPressed()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)
                || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)
                || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        }
    }
}
