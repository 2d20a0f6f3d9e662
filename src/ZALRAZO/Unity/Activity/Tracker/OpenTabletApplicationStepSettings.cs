/*
 * Passes while the tablet's current application matches the configuration: either one of a list of
 * specific application instances, or an allowed class name. In instances mode, StartStep casts the
 * configured objects to UIApplication, then runs a first check whose result is discarded. Evaluate
 * reruns ValidatePanel on every call, whatever the message.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class OpenTabletApplicationStepSettings : TrackerStepSettingsBase {
        [SerializeField] UITablet _uiTablet;
        public TypeReferenceSettingsData typeRefData;

        /// <summary>
        /// Filled only in instances mode, which is also the only mode in which ValidatePanel reads
        /// it.
        /// </summary>
        UIApplication[] _specificApplications;

        public override bool containsPath {
            get {
                return false;
            }
        }

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);

            if (typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances) {
                _specificApplications = new UIApplication[typeRefData.specificObjects.Length];
                for (int i = 0; i < typeRefData.specificObjects.Length; i++) {
                    // The as cast leaves a null entry for any object that is not a UIApplication.
                    _specificApplications[i] = typeRefData.specificObjects[i] as UIApplication;
                }
            }

            ValidatePanel();
        }

        /// <summary>
        /// Type mode compares class names only, so a subclass with another name does not match. It
        /// reads currentApplication's type, so no match occurs while no application is open.
        /// </summary>
        bool ValidatePanel() {
            bool validation = false;

            switch (typeRefData.validationType) {
                case TypeReferenceSettingsData.ValidationType.instances:
                    for (int i = 0; i < _specificApplications.Length; i++) {
                        // Compares references, so only the exact listed instances pass.
                        if (_specificApplications[i] == _uiTablet.currentApplication) {
                            validation = true;
                            break;
                        }
                    }
                    break;
                case TypeReferenceSettingsData.ValidationType.types:
                    for (int i = 0; i < typeRefData.allowedTypes.Length; i++) {
                        if (_uiTablet.currentApplication != null && typeRefData.allowedTypes[i] == _uiTablet.currentApplication.GetType().Name) {
                            validation = true;
                            break;
                        }
                    }
                    break;
                // Validation types other than the two handled never pass.
                default:
                    break;
            }

            return validation;
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            return ValidatePanel();
        }

        public override JSONNode PushJsonNode() {
            JSONNode jsonNode = base.PushJsonNode();

            // Only the validation type is logged, not the listed objects or type names.
            jsonNode["validationType"] = typeRefData.validationType.ToString();

            return jsonNode;
        }
    }
}
