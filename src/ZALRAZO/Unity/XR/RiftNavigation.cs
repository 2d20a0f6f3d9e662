/*
 * Adds HeadsetNavigation to the component menu without changes; its settings node is named
 * RiftNavigation.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Rift")]
    public class RiftNavigation : HeadsetNavigation
    {

    }
}
