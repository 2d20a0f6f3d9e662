/*
 * Step settings that highlight the configured elements, show a validation text panel above this
 * object and pass once it is confirmed. StartStep clears the flag and turns the highlights on,
 * ShowDirections passes ValidateTextUI, which sets the flag, to UIValidationText.Show, and the
 * first Evaluate that sees the flag with an active user turns the highlights off and passes.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Highlight;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ValidateTextStepSettings : TrackerStepSettingsBase
    {
        [SerializeField]
        private Sprite _sprite;
        [SerializeField]
        private Color _highlightColor = Color.yellow;
        [SerializeField]
        [Reorderable(false, false, false, false)]
        private GameObject[] _elementsToHighlight;

        private bool _isValid;

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            _isValid = false;

            for (int i = 0; i < _elementsToHighlight.Length; i++)
            {
                NotifyManager.highlight.On(_elementsToHighlight[i], _highlightColor, true);
            }
        }

        public override void ShowDirections(DirectionsData directionsData)
        {
            // The panel is placed 1.8 units above this object's position and uses the base
            // directions text.
            UIValidationText.Show(ValidateTextUI, directionsData.baseDirections, this.transform.position + Vector3.up * 1.8f, _sprite, null);
        }

        private void ValidateTextUI()
        {
            _isValid = true;
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            // Without an active user the flag is kept and the highlights stay on, so the step can
            // still pass later.
            if (NotifyManager.instance.activeUser != null)
            {
                if (_isValid)
                {
                    for (int i = 0; i < _elementsToHighlight.Length; i++)
                    {
                        NotifyManager.highlight.Off(_elementsToHighlight[i]);
                    }

                    result = true;
                }
            }

            return result;
        }
    }
}
