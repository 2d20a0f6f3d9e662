/*
 * Delegate signatures for snapping callbacks: notifications about special targets, moving targets,
 * devices and surface snaps, no-argument factories that return a target, and a placement check on
 * a transform.
 */
namespace ZALRAZO.Unity.XR.Snapping
{
    using UnityEngine;

    public delegate void SpecialSnappingTargetEvent(ISpecialSnappingTarget target);
    public delegate ISpecialSnappingTarget EmptySpecialSnappingTargetEvent();

    public delegate void SnappingTargetEvent(ITargetMoveObject target);
    public delegate ITargetMoveObject EmptySnappingTargetEvent();

    public delegate void DeviceEvent(DeviceSnapping device);

    public delegate void SnappingEvent(Transform tr, SnappingSurface surface);

    public delegate bool CheckPlacementEvent(Transform transform);
}
