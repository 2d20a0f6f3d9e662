using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// Timing of one step of a sequence run, and the statistics gathered while it ran. A step
    /// that was never started, or is still running, has a negative elapsedTime.
    /// </summary>
    public class StepData
    {
        public float startTime;
        /// <summary>
        /// -1 while the step runs or before it ran.
        /// </summary>
        public float endTime;
        /// <summary>
        /// Index of the active sub-step of a group step.
        /// </summary>
        public int subGroupIndex;

        public JSONNode navigationEvents;
        public JSONNode tabletEvents;
        public JSONNode deviceEvents;

        public StepData()
        {
            startTime = -1f;
            endTime = -1f;
            subGroupIndex = 0;
        }

        public float elapsedTime
        {
            get
            {
                if (startTime < 0f || endTime < 0f)
                {
                    return -1f;
                }
                return endTime - startTime;
            }
        }
    }
}
