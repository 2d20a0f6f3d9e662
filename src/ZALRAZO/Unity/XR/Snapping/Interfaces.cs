/*
 * Contracts for the snapping system. ITargetMoveObject is a grabbable, interactive target that
 * exposes moving data, updates on request and holds snap, release and destroy callbacks.
 * ISpecialSnappingTarget can be highlighted, decides which moving targets it allows, and reacts to
 * their hits, actions and exits on a given side.
 */
namespace ZALRAZO.Unity.XR.Snapping
{
    using UnityEngine;

    public interface ITargetMoveObject : ITargetInteractive, ZALRAZO.Unity.IGrabbable, IUserTarget
    {
        MovingObjectData  movingObjectData { get;  }

        bool              isProxy { get; }
        void              DoUpdate();

        /// <summary>
        /// Takes one callback for each of the snap, release and destroy events.
        /// </summary>
        void SetEvents(SnappingEvent SnapEvent, SnappingEvent ReleaseEvent, SnappingEvent DestroyEvent);
        /// <summary>
        /// The three flags pick which of the snap, release and destroy callbacks receive the
        /// transform and surface.
        /// </summary>
        void CallEvents(Transform tr, SnappingSurface surface, bool snap, bool release, bool destroy);

        /// <summary>
        /// Each remove method accepts any number of callbacks through params.
        /// </summary>
        void RemoveSnapEvents(params SnappingEvent[] eventsToRemove);


        void RemoveReleaseEvents(params SnappingEvent[] eventsToRemove);


        void RemoveDestroyEvents(params SnappingEvent[] eventsToRemove);
    }

    public interface ISpecialSnappingTarget : ITargetInteractive, IUserTarget
    {
        void Highlight(bool value);
        bool isAllowed(ITargetMoveObject target);

        void DoAction(ITargetMoveObject target, RaycastHit hit, Side side);

        void UpdateHit(ITargetMoveObject target, RaycastHit hit, Side side);

        void ExitSpecialTarget(ITargetMoveObject target);
    }
}
