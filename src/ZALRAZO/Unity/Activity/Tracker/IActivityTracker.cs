/*
 * Declares a tracker that holds an array of steps and exposes the current step with its index and
 * an adjustable tracker level. It also declares the per-step contract: identity, a settable
 * position, directions data and replaceable settings.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public interface IActivityTracker : IGameObject, IInitable
    {
        int trackerLevel { get; set; }

        int currentStepIndex { get; }

        TrackerStep currentStep { get; }

        TrackerStep[] steps { get; }
    }

    public interface ITrackerStep
    {
        int currentLevel { get; }

        string id { get; }

        string name { get; }

        Vector3 position
        {
            get;
            set;
        }

        DirectionsData directionsData { get; }

        TrackerStepSettingsBase stepSettings { get; set; }
    }
}
