/*
 * A tracker step with a fixed editor color whose settings type is DoorStepSettings; evaluation is
 * passed unchanged to GenericStep.GenericEvaluate, which runs the current settings.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class DoorStep : TrackerStep
    {
        public override Color editorColor { get { return new Color32(0, 153, 0, 255); } }
        public override Type stepSettingsType { get { return typeof(DoorStepSettings); } }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            return GenericStep.GenericEvaluate(this, sender, message, parameters);
        }
    }
}
