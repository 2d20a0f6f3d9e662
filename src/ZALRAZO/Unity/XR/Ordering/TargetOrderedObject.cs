/*
 * Shared types for placing targets inside 3D shapes. Enums name the shape type, a size-ordering
 * pattern, every combination of auto-spawn axes and the faces of a box. I3DShape describes a shape
 * that draws itself, measures its volume, tests points against its bounds, and adds or removes
 * targets. ITargetOrderedObject describes a target that has a size, an anchor and the shape it
 * belongs to.
 */
namespace ZALRAZO.Unity.XR.Ordering
{
    using UnityEngine;

    #region Ordering Data

    #region Enums

    public enum OrderingType
    {
        pyramid,
        cube,
        custom,
        cylinder,
        cylinderPyramid
    }

    enum Pattern
    {
        smallFirst,
        bigFirst,
        none
    }

    /// <summary>
    /// Each combination of Right, Forward and Up appears once, with None for no axis.
    /// </summary>
    enum AutoSpawn
    {
        None,
        Right,
        Forward,
        Up,
        RightForward,
        RightUp,
        ForwardUp,
        RightForwardUp
    }

    /// <summary>
    /// Opposite faces share a magnitude with opposite signs, so negating a face gives the opposite
    /// face and NONE is 0.
    /// </summary>
    enum Face
    {
        NONE    = 0,
        BACK    = 1,
        FRONT   = -1,
        UP      = 2,
        DOWN    = -2,
        RIGHT   = 3,
        LEFT    = -3
    };

    #endregion
    
    public interface I3DShape
    {
        Vector3[] vertices
        {
            get; set;
        }

        ZALRAZO.Unity.Plane[] planes
        {
            get; set;
        }

        OrderingType type
        {
            get;
        }

        Material lineMat
        {
            get; set;
        }

        bool useCuttingPlane { get; set; }

        void DrawPoints();
        void DrawWired();
        void DrawPlanes();
        void GL_DrawWired();

        float Volume();

        /// <summary>
        /// Returns whether the target can be placed and hands back a position through the out
        /// parameter.
        /// </summary>
        bool CanPlaceThisTarget(ITargetOrderedObject target, out Vector3 position);

        bool AddElement(ITargetOrderedObject target, bool sort = true);

        bool RemoveElement(Transform transform);

        bool CheckIfOutOfBounds(Vector3 point);
    }
    #endregion

    public interface ITargetOrderedObject : ITargetInteractive, IUserTarget
    {
        Transform shapeAnchor
        {
            get;
            set;
        }

        Vector3 size
        {
            get;
        }

        Vector3 halfSize
        {
            get;
        }

        void SetupOrderingAnchor();

        I3DShape shape
        {
            get; set;
        }
    }
}
