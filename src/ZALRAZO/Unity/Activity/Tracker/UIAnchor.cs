using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// A point of the scene where directions are shown: the panel is placed on it and follows it.
    /// </summary>
    public class UIAnchor : MonoBehaviour
    {
    }
}
