/*
 * Passes once the configured mover reaches validationState, blinking it in magenta while the
 * step's level is below maxLevelForHighlightBlink. StartStep creates the blink helper, and
 * Evaluate advances it on each call and drops it on success. UpdatePosition sets the step position
 * from the mover's position through TrackerStep.GetNavigationFootOffset.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
	public class DoorStepSettings : TrackerStepSettingsBase {
		public MoverBase moverBase;
		public MoverBase.State validationState;

		BlinkingElements _blinking = null;

		public override void StartStep (ITrackerStep callingStep, int stepIndex) {
			base.StartStep (callingStep, stepIndex);

			if(callingStep.currentLevel < maxLevelForHighlightBlink){
				_blinking = new BlinkingElements(0.5f);
				_blinking.includeChildrens = true;
				_blinking.AddElement(moverBase.gameObject, XR.Highlight.Color.magenta);
			}
		}

		public override void UpdatePosition () {
			callingStep.position = TrackerStep.GetNavigationFootOffset(moverBase.transform.position, 1);
		}

		public override bool Evaluate (MonoBehaviour sender, string message, params object[] parameters) {
			bool validation = (moverBase.state == validationState);
			if(_blinking != null){
				_blinking.Blink();
				
				// Stopping and clearing the helper on success means later Evaluate calls neither
				// blink nor stop it again.
				if(validation){
					_blinking.StopBlink();
					_blinking = null;
				}
			}
			return validation;
		}

		public override JSONNode PushJsonNode () {
			JSONNode jsonNode = base.PushJsonNode();

			jsonNode["moverName"] = moverBase.name;
			jsonNode["validation"] = validationState.ToString();

			return jsonNode;
		}
	}
}
