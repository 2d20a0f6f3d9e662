/*
 * Advanced behaviour that also holds a required reference to a UI Toggle.
 */
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIAdvancedToggle : UIAdvancedBehaviour
    {
        [Required] public Toggle toggle;
    }
}
