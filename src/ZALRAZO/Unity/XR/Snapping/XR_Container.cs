/*
 * Abstract bases for containers that accept snapped items and for the items they hold. By default
 * a container allows every item and ignores pointer enter and exit, and subclasses can override
 * these. Each item records its container and whether it is stored, handled or placed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.Snapping
{
    public abstract class SnappingContainer : Container
    {
        public Vector3 anchor;

        public bool acceptOtherItem = true;

        public virtual bool isItemAllowed(SnappingContainerItem item, Side side)
        {
            return true;
        }

        public virtual void OnDeviceSnappingPointerEnter(ITargetMoveObject currentTarget)
        {

        }
        public virtual void OnDeviceSnappingPointerExit(ITargetMoveObject currentTarget)
        {

        }
    }

    public abstract class SnappingContainerItem : ContainerItem
    {
        public enum State
        {
            Stored,
            Handled,
            Placed
        }

        public State state;

        public SnappingContainer snappingContainer;

        public bool canChangeContainer = true;
    }
}
