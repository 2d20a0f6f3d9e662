/*
 * Describes a keyed interactive target exposing a hole transform and a lockable.
 */
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR {
    public interface ITargetKey: ITargetInteractive {

        Transform hole { get; }

        ILockable lockable { get; }
    }
}
