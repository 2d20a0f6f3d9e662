/*
 * A tracker step with a fixed editor color whose settings type is ClearSnappingSurfaceStepSettings
 * and which hands every evaluation to GenericStep.GenericEvaluate.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ClearSnappingSurfaceStep : TrackerStep
    {
        public override Color editorColor { get { return new Color32(85, 24, 10, 255); } }
        public override Type stepSettingsType { get { return typeof(ClearSnappingSurfaceStepSettings); } }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            return GenericStep.GenericEvaluate(this, sender, message, parameters);
        }
    }
}
