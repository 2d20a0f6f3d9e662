/*
 * A tracker step whose settings type and editor color come from serialized data instead of a
 * subclass, plus the shared evaluation routine other steps call. GenericEvaluate picks the
 * settings of the current group sub-step, or of the step itself, refreshes their position and
 * returns their result.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class GenericStep : TrackerStep
    {
        [SerializeField]
        private string _stepSettingsStringType = string.Empty;
        [SerializeField]
        private Color _editorColor = Color.white;

        /// <summary>
        /// Type.GetType resolves the stored name on every read and returns null if no type matches
        /// that name.
        /// </summary>
        public override Type stepSettingsType { get { return Type.GetType(_stepSettingsStringType); } }
        public override Color editorColor { get { return _editorColor; } }

        internal static bool GenericEvaluate(TrackerStep step, MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            // For a group, only the sub-step at groupIndex is evaluated; missing settings count as
            // passed, so such a step completes on its first evaluation.
            if (step.isGroup)
            {
                if (step.subSteps[step.groupIndex].stepSettings != null)
                {
                    step.subSteps[step.groupIndex].stepSettings.UpdatePosition();
                    result = step.subSteps[step.groupIndex].stepSettings.Evaluate(sender, message, parameters);
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                if (step.stepSettings != null)
                {
                    step.stepSettings.UpdatePosition();
                    result = step.stepSettings.Evaluate(sender, message, parameters);
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            return GenericEvaluate(this, sender, message, parameters);
        }
    }
}
