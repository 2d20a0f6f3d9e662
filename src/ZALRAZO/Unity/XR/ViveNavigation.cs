/*
 * Vive-specific navigation component; all its behaviour comes from HeadsetNavigation.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Vive")]
    public class ViveNavigation : HeadsetNavigation
    {
    }
}
