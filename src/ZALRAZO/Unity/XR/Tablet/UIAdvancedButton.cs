/*
 * Advanced behaviour that also holds a required reference to a UI Button.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIAdvancedButton : UIAdvancedBehaviour
    {
        [Required] public Button button = null;
    }
}
