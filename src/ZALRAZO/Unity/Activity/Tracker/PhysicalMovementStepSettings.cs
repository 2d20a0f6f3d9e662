using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker {
    /// <summary>
    /// Asks the user to move a platform-specific distance from where the step started. Navigation
    /// is locked so the movement has to be physical.
    /// </summary>
    public class PhysicalMovementStepSettings : TrackerStepSettingsBase {
        Vector3 _startPoint;

        /// <summary>
        /// The amount of distance asked to the user just use this in the UpdateArugments method. It's already included in the default UIDirections
        /// </summary>
        public float askedDistance {
            // The user type picks the distance, and any other user gets _classicDistance.
            get {
                if (NotifyManager.instance.activeUser is ViveUser) {
                    return _viveDistance;
                }
                else if (NotifyManager.instance.activeUser is RiftUser) {
                    return _riftDistance;
                }
                else if (NotifyManager.instance.activeUser is CaveUser) {
                    return _caveDistance;
                }
                else {
                    return _classicDistance;
                }
            }
        }

        /// <summary>
        /// The amount of distance remaining for completing the step. It's already included in the default UIDirections
        /// </summary>
        public float remainingDistance {
            // This is the distance already covered from _startPoint, not what remains. For
            // example, 0.5 covered out of 2 reads 0.5.
            get {
                return Vector3.Distance(_startPoint, NotifyManager.instance.activeUser.footPosition);
            }
        }

        [Range(0, 5)] [SerializeField] float _viveDistance = 2;
        [Range(0, 5)] [SerializeField] float _caveDistance = 2;
        [Range(0, 5)] [SerializeField] float _riftDistance = 2;
        [Range(0, 5)] [SerializeField] float _classicDistance = 2;

        public override void StartStep(ITrackerStep callingStep, int stepIndex) {
            base.StartStep(callingStep, stepIndex);
            _startPoint = NotifyManager.instance.activeUser.footPosition;

            //NOTE: We are not locking the navigation process using a classic user because it's needed for rotating the user with the mouse
            if (!(NotifyManager.instance.activeUser is ClassicUser)) {
                NotifyManager.instance.activeUser.activeNavigation.locked = true;
            }
        }

        public override void ShowDirections(DirectionsData directionsData) {
            // The panel sits 1.8 units above the feet and 2 units ahead of the user.
            directionsData.ShowDirections(null, null, NotifyManager.instance.activeUser.footPosition + Vector3.up * 1.8f + NotifyManager.instance.activeUser.transform.forward * 2);

            UIDirections.upVector = Vector3.up;

            // The distance argument is the asked distance.
            directionsData.UpdateArguments(new ArgumentTuple("distance", askedDistance));
        }

        /// <summary>
        /// Override this method to check if the step is ready to be completed
        /// </summary>
        /// <param name="sender">The class instance that called the "OnStepEvent" method</param>
        /// <param name="message">The message sent by the sender, in most cases it's a switch name</param>
        /// <param name="parameters">An array of object that is going to receive the "OnStepEvent" method</param>
        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            // This always passes on the first evaluation, so the step does not wait for
            // askedDistance.
            return true;
        }

        public override JSONNode PushJsonNode() {
            JSONNode jsonNode = base.PushJsonNode();

            jsonNode["askedDistance"].AsFloat = askedDistance;

            return jsonNode;
        }
    }
}
