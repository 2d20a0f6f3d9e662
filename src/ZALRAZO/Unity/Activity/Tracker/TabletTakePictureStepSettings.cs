/*
 * Step settings that pass after the tablet camera captures an image. StartStep clears the flag and
 * subscribes to OnCapture; the handler unsubscribes itself and sets the flag, which Evaluate
 * returns as is, and directions are shown at the configured anchor.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class TabletTakePictureStepSettings : TrackerStepSettingsBase
    {
        public UIAnchor anchor;
        public TabletCameraApplication scanner;

        private bool _valid;

        public override bool containsPath { get { return false; } }

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);
            // Each run needs a new capture.
            _valid = false;
            scanner.OnCapture += CaptureImage;
        }

        public override void ShowDirections(DirectionsData directionsData)
        {
            directionsData.ShowDirections(anchor);
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            return _valid;
        }

        private void CaptureImage()
        {
            // Unsubscribing first means one capture completes the step and later captures are
            // ignored.
            scanner.OnCapture -= CaptureImage;
            _valid = true;
        }
    }
}
