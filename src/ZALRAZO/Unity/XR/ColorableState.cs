/*
 * Two-value flag saying whether coloring is allowed or blocked.
 */
namespace ZALRAZO.Unity.XR
{
    using UnityEngine;

    public enum ColorableState
    {
        allowed,
        blocked
    }
}
