/*
 * Binds the generic event-raising device to ITargetDefault targets.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Device with Unity Events (DeviceDefaultEvent)")]
    public class DeviceDefaultEvent : Generic.DeviceBaseEvent<ITargetDefault>
    {
    }
}
