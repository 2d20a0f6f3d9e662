using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Settings component that does the checks of a step: the step started is given to StartStep
    /// (callingStep), the settings may move its navigation point (UpdatePosition) and place its
    /// directions (ShowDirections), and Evaluate tells whether the step has passed.
    /// </summary>
    public abstract class TrackerStepSettingsBase : MonoBehaviour
    {
        /// <summary>
        /// The elements to use blink only on levels below this one.
        /// </summary>
        public int maxLevelForHighlightBlink = 3;

        /// <summary>
        /// The step that started these settings.
        /// </summary>
        public ITrackerStep callingStep { get; private set; }

        /// <summary>
        /// Whether the navigation mark leads the user to the step position.
        /// </summary>
        public virtual bool containsPath { get { return true; } }

        /// <summary>
        /// Called once when the sequence starts, before any step runs.
        /// </summary>
        public virtual void Init()
        {
        }

        public virtual void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            this.callingStep = callingStep;
        }

        /// <summary>
        /// Moves callingStep.position where the user has to go; called before each evaluation.
        /// </summary>
        public virtual void UpdatePosition()
        {
        }

        public abstract bool Evaluate(MonoBehaviour sender, string message, params object[] parameters);

        /// <summary>
        /// Places the directions panel; by default above the step position.
        /// </summary>
        public virtual void ShowDirections(DirectionsData directionsData)
        {
            Vector3 position = callingStep != null ? callingStep.position : transform.position;
            directionsData.ShowDirections(null, null, position + Vector3.up * 1.8f);
        }

        /// <summary>
        /// The settings' own values for the log; derived settings add theirs to this node.
        /// </summary>
        public virtual JSONNode PushJsonNode()
        {
            JSONNode jsonNode = new JSONClass();
            jsonNode["settingsType"] = GetType().Name;
            jsonNode["name"] = name;
            return jsonNode;
        }

        /// <summary>
        /// The log data of these settings for the given step, tagged with the step and its index
        /// in the sequence.
        /// </summary>
        public JSONNode GetLogDataFromStep(TrackerStep step, int stepIndex)
        {
            JSONNode jsonNode = PushJsonNode();
            jsonNode["stepIndex"].AsInt = stepIndex;
            jsonNode["stepID"] = step.id;
            jsonNode["stepName"] = step.name;
            return jsonNode;
        }
    }
}
