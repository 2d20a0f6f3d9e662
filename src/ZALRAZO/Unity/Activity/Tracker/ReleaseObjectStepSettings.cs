/*
 * Step settings that pass once the user lets go of movingObject. StartStep caches the active user
 * and the object's ITargetMoveObject and records which hand holds it; Evaluate watches for the
 * "snapping_release_object" message and marks a release when a snapping device on either hand
 * still has this target selected. Once set, the released flag stays true until the next StartStep.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ReleaseObjectStepSettings : TrackerStepSettingsBase
    {
        public Transform movingObject;

        private bool _released;
        /// <summary>
        /// Set in StartStep to the hand whose snapping device has the target selected; if both
        /// hands match, the right hand is kept.
        /// </summary>
        private Transform _activeHand;
        private IUser _activeUser;
        private ITargetMoveObject _target;

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            _activeUser = NotifyManager.instance.activeUser;

            _target = movingObject.GetComponent<ITargetMoveObject>();
            _released = false;

            if (_target != null)
            {
                if (_activeUser.leftDevice is DeviceSnapping)
                {
                    if ((_activeUser.leftDevice as DeviceSnapping).selectedTarget == _target)
                    {
                        _activeHand = _activeUser.leftHand.transform;
                    }
                }

                if (_activeUser.rightDevice is DeviceSnapping)
                {
                    if ((_activeUser.rightDevice as DeviceSnapping).selectedTarget == _target)
                    {
                        _activeHand = _activeUser.rightHand.transform;
                    }
                }
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            // The selection is checked when the release message arrives, so the device must still
            // report the target as selected at that moment.
            if (message == "snapping_release_object" && _target != null)
            {
                if (_activeUser.leftDevice is DeviceSnapping)
                {
                    if ((_activeUser.leftDevice as DeviceSnapping).selectedTarget == _target)
                    {
                        _released = true;
                    }
                }

                if (_activeUser.rightDevice is DeviceSnapping)
                {
                    if ((_activeUser.rightDevice as DeviceSnapping).selectedTarget == _target)
                    {
                        _released = true;
                    }
                }
            }

            result = _released;

            return result;
        }

        public override JSONNode PushJsonNode()
        {
            JSONNode jsonNode = base.PushJsonNode();

            // Writes only the object's name, so objects sharing a name look the same in the
            // output.
            jsonNode[nameof(movingObject)] = movingObject.name;

            return jsonNode;
        }
    }
}
