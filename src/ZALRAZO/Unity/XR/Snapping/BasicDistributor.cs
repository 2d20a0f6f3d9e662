using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Fonction de base de distribution
    /// </summary>
    [AddComponentMenu("ZALRAZO/Snapping/BasicDistributor [ITargerDefault, ISpecialSnappingTarget]")]
    public class BasicDistributor : SnappingObjectDistributor
    {
    }
}
