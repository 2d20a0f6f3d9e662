/*
 * Points the user at controller buttons and passes once the active controller data reports all
 * inputs pressed. StartStep finds the controller transform and the first button instance for the
 * first entry of inputsToShow on one side. ShowDirections anchors the directions to whichever of
 * those was found. PushJsonNode logs the input list and the side.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class ControllerDataSettings : TrackerStepSettingsBase {
        public enum ControllerSide {
            both,
            left,
            right
        }
        public ControllerDataInstances controllerDataInstances;
        /// <summary>
        /// StartStep reads inputsToShow[0], so the array needs at least one entry; only that first
        /// input is used for anchoring.
        /// </summary>
        public ButtonID[] inputsToShow;
        [Tooltip("The side where the tooltip will be displayed")]
        public ControllerSide side;

        Transform _controller;
        Transform _firstButtonInstance;

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);
            // The both setting resolves to the left controller; only right uses the right one.
            if (side == ControllerSide.both || side == ControllerSide.left) {
                _firstButtonInstance = controllerDataInstances.activeControllerData.GetFirstButtonInstance(inputsToShow[0], XR.Side.left);
                _controller = controllerDataInstances.activeControllerData.GetController(XR.Side.left);
            }
            else {
                _firstButtonInstance = controllerDataInstances.activeControllerData.GetFirstButtonInstance(inputsToShow[0], XR.Side.right);
                _controller = controllerDataInstances.activeControllerData.GetController(XR.Side.right);
            }
        }

        public override void ShowDirections(DirectionsData directionsData) {
            if (_firstButtonInstance != null && _controller != null) {
                // Expresses the controller's up direction in the button's local axes and scales it
                // to 0.05 units, which is passed with the controller as the anchor.
                Vector3 upVector = _firstButtonInstance.InverseTransformDirection(_controller.up);
                Vector3 localPosition = upVector * 0.05f;
                directionsData.ShowDirections(null, _controller, localPosition);
            }
            else if (_firstButtonInstance != null || _controller != null) {
                // With only one transform found, the button instance is preferred over the
                // controller and no offset is given.
                directionsData.ShowDirections(null, _firstButtonInstance != null ? _firstButtonInstance : _controller);
            }
            UIDirections.lookAtUser = true;
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            bool validation = false;

            // Without an active user the step never passes.
            if (NotifyManager.instance.activeUser != null) {
                validation = controllerDataInstances.activeControllerData.isAllInputPressed();
            }

            return validation;
        }

        public override JSONNode PushJsonNode() {
            JSONNode jsonNode = base.PushJsonNode();
            string mover = string.Empty;
            // Joins the input names with semicolons: two inputs give the first name, a semicolon
            // and the second, and an empty array gives an empty string.
            if (inputsToShow.Length > 0) {
                mover = inputsToShow[0].ToString();
            }
            for (int i = 1; i < inputsToShow.Length; i++) {
                mover = string.Format("{0};{1}", mover, inputsToShow[i].ToString());
            }
            jsonNode["moverName"] = mover;
            jsonNode["side"] = side.ToString();

            return jsonNode;
        }


    }
}
