using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    /// <summary>
    /// The plain sequence: it runs the steps it holds, ordered by level, as they are. An activity
    /// whose levelSequence is set validates and starts it (ActivityBase.StartLevelSequence). With
    /// no steps set, the steps are taken from the children of stepsTransformParent, or of this
    /// object.
    /// </summary>
    public class TrackerSequence : TrackerSequenceBase
    {
        /// <summary>
        /// Takes the steps from the children when none are set, drops missing entries and the
        /// sub-steps of groups (they run through their group), and with resetPositions puts each
        /// step's position back on its transform.
        /// </summary>
        public override void ValidateSteps(bool resetPositions = true)
        {
            if (_steps == null || _steps.Length == 0)
            {
                if (stepsTransformParent != null)
                {
                    _steps = stepsTransformParent.GetComponentsInChildren<TrackerStep>(true);
                }
                else
                {
                    CreateFromChilds();
                }
            }

            HashSet<TrackerStep> subSteps = new HashSet<TrackerStep>();
            for (int i = 0; i < _steps.Length; i++)
            {
                if (_steps[i] != null && _steps[i].isGroup && _steps[i].subSteps != null)
                {
                    for (int j = 0; j < _steps[i].subSteps.Length; j++)
                    {
                        subSteps.Add(_steps[i].subSteps[j]);
                    }
                }
            }

            List<TrackerStep> steps = new List<TrackerStep>(_steps.Length);
            for (int i = 0; i < _steps.Length; i++)
            {
                if (_steps[i] != null && !subSteps.Contains(_steps[i]) && !steps.Contains(_steps[i]))
                {
                    steps.Add(_steps[i]);
                }
            }
            _steps = steps.ToArray();

            if (resetPositions)
            {
                for (int i = 0; i < _steps.Length; i++)
                {
                    _steps[i].position = _steps[i].transform.position;
                }
            }
        }
    }
}
