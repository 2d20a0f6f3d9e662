/*
 * Step settings that pass when every remaining moving object is snapped under an accepted surface:
 * one of the listed surfaces, or any parent surface that accepts the configured permissions. Init
 * can lock the objects, StartStep resolves their ITargetMoveObject components and may start red
 * blinking on the listed surfaces, and each Evaluate walks the targets and skips destroyed ones.
 * If no target remains, the step sends "tracker_back" and fails; on success the blinker is stopped
 * and released.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using System.Collections.Generic;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class SnapObjectsStepSettings : TrackerStepSettingsBase
    {
        public enum ValidationType
        {
            checkPermission,
            specificSurface
        }

        [SerializeField]
        private Transform[] _movingObjects;
        [SerializeField]
        private ValidationType _validationType;
        [SerializeField]
        private int[] _permissions;
        [SerializeField]
        private SnappingSurface[] _surfaceObjects;
        /// <summary>
        /// When true, Init deactivates each moving object's target so it cannot be moved before the
        /// step begins.
        /// </summary>
        [SerializeField]
        private bool _disableInteractionsAtStartOnTarget = true;

        private List<GameObject> _prefabInstances;
        /// <summary>
        /// Parallel to _movingObjects: index i holds the ITargetMoveObject found on
        /// _movingObjects[i], or null if it has none.
        /// </summary>
        private ITargetMoveObject[] _targets;
        private IUser _activeUser;
        private BlinkingElements _blinking;

        public Transform[] movingObjects
        {
            get { return _movingObjects; }
            // Rebuilds _targets only when a different array is assigned; assigning null keeps the
            // previous _targets.
            set
            {
                if(_movingObjects != value)
                {
                    _movingObjects = value;
                    if (_movingObjects != null)
                    {
                        _targets = new ITargetMoveObject[_movingObjects.Length];
                        for (int i = 0; i < _targets.Length; i++)
                        {
                            _targets[i] = _movingObjects[i].GetComponent<ITargetMoveObject>();
                        }
                    }
                }
            }
        }

        public ValidationType validationType { get { return _validationType; } }
        public SnappingSurface[] surfaceObjects { get { return _surfaceObjects; } }

        public override bool containsPath { get { return validationType == ValidationType.specificSurface; } }

        public override void Init()
        {
            base.Init();

            if (_disableInteractionsAtStartOnTarget)
            {
                for (int i = 0; i < _movingObjects.Length; i++)
                {
                    ITargetMoveObject target = _movingObjects[i].GetComponent<ITargetMoveObject>();

                    target.active = false;
                }
            }
        }

        public override void UpdatePosition()
        {
            callingStep.position = TrackerStep.GetClosestObjectPosition(_surfaceObjects);
        }

        private bool CheckDeviceWithTargets(DeviceSnapping device)
        {
            for (int i = 0; i < _targets.Length; i++)
            {
                if (device.selectedTarget == _targets[i])
                {
                    return true;
                }
            }

            return false;
        }

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            _activeUser = NotifyManager.instance.activeUser;

            // Blinking is set up only in specific-surface mode and only while the step's level is
            // below maxLevelForHighlightBlink; otherwise Evaluate skips blinking while _blinking
            // is null.
            if (validationType == ValidationType.specificSurface && callingStep.currentLevel < maxLevelForHighlightBlink)
            {
                _blinking = new BlinkingElements(0.5f, -1);
                for (int i = 0; i < surfaceObjects.Length; i++)
                {
                    _blinking.AddElement(surfaceObjects[i].gameObject, Color.red);
                }
            }

            // _targets is rebuilt from the current array on every start, so StartStep must run
            // before Evaluate reads it.
            if (_movingObjects != null)
            {
                _targets = new ITargetMoveObject[_movingObjects.Length];
                for (int i = 0; i < _targets.Length; i++)
                {
                    _targets[i] = _movingObjects[i].GetComponent<ITargetMoveObject>();
                }
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = true;

            // Records whether any target still exists; destroyed targets are skipped, not counted
            // as failures.
            bool anyTargetLeft = false;
            for (int i = 0; i < _targets.Length; i++)
            {
                // Example: three targets, one destroyed and two under accepted surfaces, give
                // true; if one of the two is elsewhere, the loop stops there with false.
                if (!_targets[i].IsDestroyed())
                {
                    anyTargetLeft = true;
                    if (validationType == ValidationType.specificSurface)
                    {
                        if (!SurfaceParentCheck(_targets[i].transform))
                        {
                            result = false;
                            break;
                        }
                    }
                    else if (!PermissionsParentCheck(_targets[i].transform))
                    {
                        result = false;
                        break;
                    }
                }
                
            }

            // With no target left the step cannot complete, so it asks the tracker to go back and
            // reports failure; an empty _targets array also ends here.
            if (!anyTargetLeft)
            {
                NotifyManager.SendMessage(this, "tracker_back");
                result = false;
            }

            if (validationType == ValidationType.specificSurface && _blinking != null)
            {
                // Blink runs on each evaluation to advance the effect; a success then stops it and
                // drops the blinker.
                _blinking.Blink();

                if (result)
                {
                    _blinking.StopBlink();
                    _blinking = null;
                }
            }

            return result;
        }

        private bool SurfaceParentCheck(Transform movingObject)
        {
            // GetComponentsInParent includes the object itself and all its ancestors, so nesting
            // at any depth under a listed surface counts.
            SnappingSurface[] snappingSurfaces = movingObject.GetComponentsInParent<SnappingSurface>();

            for (int i = 0; i < snappingSurfaces.Length; i++)
            {
                for (int j = 0; j < surfaceObjects.Length; j++)
                {
                    if (surfaceObjects[j] == snappingSurfaces[i])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool PermissionsParentCheck(Transform movingObject)
        {
            SnappingSurface[] snappingSurfaces = movingObject.GetComponentsInParent<SnappingSurface>();

            for (int i = 0; i < snappingSurfaces.Length; i++)
            {
                // The first parent surface whose Contains accepts the permission array passes the
                // check.
                if (snappingSurfaces[i].Contains(_permissions))
                {
                    return true;
                }
            }

            return false;
        }

        public override JSONNode PushJsonNode()
        {
            JSONNode jsonNode = base.PushJsonNode();

            jsonNode[nameof(validationType)] = _validationType.ToString();

            return jsonNode;
        }
    }
}
