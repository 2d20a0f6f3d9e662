using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Item that DeviceSnapping can store in a SnappingContainer; put it next to the item's
    /// MovingObject.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Snapping/BasicSnappingContainerItem [SnappingContainerItem]")]
    public class BasicSnappingContainerItem : SnappingContainerItem
    {
    }
}
