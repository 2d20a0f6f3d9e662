/*
 * Adds nothing to RotatorMover beyond its own component menu entry.
 */
using ZALRAZO.Unity;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Target/Door (Rotating) [ITargetDefault]")]
    public class RotatingDoor : RotatorMover
    {
    }
}
