using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Container that a held SnappingContainerItem is stored in by pointing at it and pressing
    /// the place button; the held item shows at anchor (local space) while it points there.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Snapping/BasicSnappingContainer [SnappingContainer]")]
    public class BasicSnappingContainer : SnappingContainer
    {
    }
}
