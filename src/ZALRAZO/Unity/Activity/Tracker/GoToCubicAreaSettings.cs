/*
 * Passes while the active user's foot position is inside the cubic area that StartStep fetches
 * from areaManager by areaName. If no area is returned, Evaluate passes at once without reading
 * the user.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class GoToCubicAreaSettings : TrackerStepSettingsBase {
        public AreaManager areaManager;
        public string areaName;

        CubicArea _cubicArea;

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);
            // The area is looked up once per step start, and Evaluate keeps using that result.
            _cubicArea = areaManager.GetArea(areaName);
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            if (_cubicArea == null) {
                return true;
            }
            if (_cubicArea.isInside(NotifyManager.instance.activeUser.footPosition)) {
                return true;
            }
            return false;
        }

        public override JSONNode PushJsonNode() {
            JSONNode jsonNode = base.PushJsonNode();

            jsonNode["areaName"] = areaName;

            return jsonNode;
        }
    }
}
