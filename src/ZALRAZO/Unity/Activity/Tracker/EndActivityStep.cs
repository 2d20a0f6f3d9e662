/*
 * Final tracker step that keeps the time clock inactive until the step starts, then turns it on,
 * makes it blink red and points the step's navigation position at it. Each evaluation refreshes
 * that position and advances the blink, and the step completes only on the "activity_finished"
 * message, which also stops and drops the blinker.
 */
using UnityEngine;
using System;
using HighlightColor = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class EndActivityStep : TrackerStep
    {
        public TimeClock timeClock;

        private BlinkingElements _blinking;

        public override Color editorColor { get { return new Color32(32, 32, 245, 255); } }
        public override Type stepSettingsType { get { return null; } }
        public override void Init(int playerLevel)
        {
            base.Init(playerLevel);
            timeClock.active = false;
        }

        public override void StartStep(int playerLevel)
        {
            base.StartStep(playerLevel);

            // Evaluate calls Blink on this instance, so StartStep must run before Evaluate.
            _blinking = new BlinkingElements(0.5f, -1);
            _blinking.AddElement(timeClock.gameObject, HighlightColor.red);

            timeClock.active = true;

            position = GetNavigationFootOffset(timeClock.transform.position);
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            position = GetNavigationFootOffset(timeClock.transform.position);
            _blinking.Blink();

            if (message == "activity_finished")
            {
                result = true;
                _blinking.StopBlink();
                _blinking = null;
            }

            return result;
        }
    }
}
