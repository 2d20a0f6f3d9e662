using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// What a component offers of its GameObject, for interfaces implemented by components.
    /// </summary>
    public interface IGameObject
    {
        Transform transform { get; }

        GameObject gameObject { get; }

        bool enabled { get; set; }
    }

    /// <summary>
    /// Something that can be switched on and off.
    /// </summary>
    public interface IActivable
    {
        bool active { get; set; }
    }

    /// <summary>
    /// Something running a tween sequence that can be stopped or finished at once.
    /// </summary>
    public interface ISequence
    {
    }

    /// <summary>
    /// Something initialised explicitly by its owner rather than by Awake/Start.
    /// </summary>
    public interface IInitable
    {
    }

    /// <summary>
    /// Where an object goes relative to a sibling.
    /// </summary>
    public enum SiblingMode
    {
        Before,
        After,
    }
}
