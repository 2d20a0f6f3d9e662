/*
 * Declares three per-axis float values and a Vector3 camera offset that implementers must expose.
 */
using UnityEngine;

public interface IScreenable
{
    float right { get; }

    float up { get; }

    float forward { get; }

    Vector3 cameraOffset { get; }
}
