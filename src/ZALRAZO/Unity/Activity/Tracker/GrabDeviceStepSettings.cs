/*
 * Passes when the active user holds a suitable device in either hand, matched either against
 * specific instances or by class name. When not in types mode, StartStep builds the reference
 * array and an optional magenta blink; it then runs a validation and positions the step. Evaluate
 * validates only on a grab message. In instances mode it keeps blinking the references and moves
 * the step to the closest one; on success it hides the directions and stops the blink.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using Highlight = ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class GrabDeviceStepSettings : TrackerStepSettingsBase {

        public TypeReferenceSettingsData typeRefData;

        /// <summary>
        /// The step offers a path only in instances mode, where UpdatePosition has reference
        /// objects to point at.
        /// </summary>
        public override bool containsPath {
            get {
                return typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances;
            }
        }

        DeviceBase[] _references;

        BlinkingElements _blinking;

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);

            // Entries of specificObjects are cast with as, so any entry that is not a DeviceBase
            // becomes null in _references.
            if (typeRefData.validationType != TypeReferenceSettingsData.ValidationType.types) {
                if (callingStep.currentLevel < maxLevelForHighlightBlink) {
                    _blinking = new BlinkingElements(0.5f);
                    _blinking.includeChildrens = true;
                }
                _references = new DeviceBase[typeRefData.specificObjects.Length];
                for (int i = 0; i < typeRefData.specificObjects.Length; i++) {
                    _references[i] = typeRefData.specificObjects[i] as DeviceBase;
                    // Highlighting uses the same level threshold as creating the helper, so
                    // _blinking is only touched here when it was created just above.
                    if (callingStep.currentLevel < maxLevelForHighlightBlink) {
                        _blinking.AddElement(_references[i].gameObject, Highlight.Color.magenta);
                    }
                }
            }

            // The result is discarded here. The call reads both hands from the active user, so an
            // active user is expected at step start.
            ValidateDevice();
            UpdatePosition();
        }

        public override void UpdatePosition() {
            if (typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances) {
                if (_references != null) {
                    callingStep.position = TrackerStep.GetClosestObjectPosition(_references);
                }
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            bool validation = false;

            // Any other message leaves validation false, so the step can only pass on a grab
            // event.
            if (message == "grab") {
                validation = ValidateDevice();
            }

            if (NotifyManager.instance.activeUser != null) {
                if (typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances) {
                    if (_blinking != null) {
                        _blinking.Blink();
                    }
                    UpdatePosition();
                }

                if (validation) {
                    UIDirections.Hide();
                }
            }

            // In instances mode, success releases the blink helper whether or not a user is
            // active.
            if (validation && typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances && _blinking != null) {
                _blinking.StopBlink();
                _blinking = null;
            }

            return validation;
        }

        /// <summary>
        /// Reads both hands' devices from the active user. Type mode calls GetType on each held
        /// device and skips an empty hand.
        /// </summary>
        bool ValidateDevice() {
            bool validation = false;
            DeviceBase leftDevice = NotifyManager.instance.activeUser.leftDevice as DeviceBase;
            DeviceBase rightDevice = NotifyManager.instance.activeUser.rightDevice as DeviceBase;

            switch (typeRefData.validationType) {
                case TypeReferenceSettingsData.ValidationType.instances:
                    // Loops over specificObjects.Length, which matches _references as built in
                    // StartStep; either hand holding any listed device passes.
                    for (int i = 0; i < typeRefData.specificObjects.Length; i++) {
                        if (leftDevice == _references[i]) {
                            validation = true;
                            break;
                        }
                        if (rightDevice == _references[i]) {
                            validation = true;
                            break;
                        }
                    }
                    break;
                case TypeReferenceSettingsData.ValidationType.types:
                    // Matches on the short class name. The loop keeps running after a match, but
                    // the result stays true.
                    for (int i = 0; i < typeRefData.allowedTypes.Length; i++) {
                        if (leftDevice != null && leftDevice.GetType().Name == typeRefData.allowedTypes[i]) {
                            validation = true;
                        }
                        if (rightDevice != null && rightDevice.GetType().Name == typeRefData.allowedTypes[i]) {
                            validation = true;
                        }
                    }
                    break;
                // Any other validation type never passes here.
                default:
                    break;
            }

            return validation;
        }

        public override JSONNode PushJsonNode() {
            JSONNode jsonNode = base.PushJsonNode();

            jsonNode["validationType"] = typeRefData.validationType.ToString();

            return jsonNode;
        }
    }
}
