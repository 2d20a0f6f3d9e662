/*
 * Tracker step that passes when the active user's feet are within validationRadius of the target
 * position, or defers to its settings object when one is assigned. For a group step, the sub-step
 * at groupIndex supplies the position or settings, and a group with no sub-steps passes at once.
 */
using UnityEngine;
using System;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class GoToAreaStep : TrackerStep
    {
        /// <summary>
        /// Radius in world units; the inspector limits it to 0 through 10.
        /// </summary>
        [Range(0, 10)]
        public float validationRadius = 2f;

        public override Color editorColor { get { return new Color32(255, 69, 0, 255); } }
        public override Type stepSettingsType { get { return typeof(GoToAreaSettings); } }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            if (isGroup == false)
            {
                if (stepSettings == null)
                {
                    // Example: feet 1.5 units from the position with the default radius 2 pass;
                    // exactly 2 also passes because the test is inclusive.
                    if (Vector3.Distance(NotifyManager.instance.activeUser.footPosition, position) <= validationRadius)
                    {
                        result = true;
                    }
                }
                else
                {
                    stepSettings.UpdatePosition();
                    result = stepSettings.Evaluate(sender, message, parameters);
                }
            }
            else
            {
                if (subSteps == null)
                {
                    result = true;
                }
                else
                {
                    if (subSteps[groupIndex].stepSettings == null)
                    {
                        if (Vector3.Distance(NotifyManager.instance.activeUser.footPosition, subSteps[groupIndex].position) <= validationRadius)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        subSteps[groupIndex].stepSettings.UpdatePosition();
                        result = subSteps[groupIndex].stepSettings.Evaluate(sender, message, parameters);
                    }
                }
            }

            return result;
        }
    }
}
