/*
 * Checks distances from this object's position, which StartStep moves to the calling step's
 * position, against validationRadius. The playerInside mode measures from the active user's foot
 * position, while the two object modes test objectsToCheck.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker {
    /// <summary>
    /// Step Settings to check if a player is near an area. This monobehaviour also contains the area.
    /// </summary>
    public class GoToAreaSettings : TrackerStepSettingsBase {
		public enum Type{
			playerInside,
			allObjectsInside,
			atLeastOneObjectInside
		}
		public Type type;
		[Range(0.0f, 10.0f)] public float validationRadius = 2;
		// A list of transforms to test with the area
		public Transform[] objectsToCheck;

		public override void StartStep (ITrackerStep callingStep, int stepIndex) {
			base.StartStep (callingStep, stepIndex);
			// Moving the transform here centres every later distance check on the step's position
			// rather than where the object was placed.
			transform.position = callingStep.position;
		}

		public override bool Evaluate (MonoBehaviour sender, string message, params object[] parameters) {
			bool validation = false;

			switch(type){
				case Type.playerInside:
					// The bounds are inclusive: a distance equal to validationRadius counts as
					// inside.
					if(Vector3.Distance(NotifyManager.instance.activeUser.footPosition, transform.position) <= validationRadius){
						validation = true;
					}
					break;
				case Type.allObjectsInside:
					// An empty objectsToCheck passes allObjectsInside but fails
					// atLeastOneObjectInside, which starts from false.
					validation = true;
					for(int i = 0; i < objectsToCheck.Length; i++){
						if(Vector3.Distance(transform.position, objectsToCheck[i].position) > validationRadius){
							validation = false;
							break;
						}
					}
					break;

				case Type.atLeastOneObjectInside:
					for(int i = 0; i < objectsToCheck.Length; i++){
						if(Vector3.Distance(transform.position, objectsToCheck[i].position) <= validationRadius){
							validation = true;
							break;
						}
					}
					break;
			}

			return validation;
		}

		public override JSONNode PushJsonNode () {
			JSONNode jsonNode = base.PushJsonNode();

			jsonNode["type"] = type.ToString();
			// The radius is written as a string, not a number.
			jsonNode["radius"] = validationRadius.ToString();

			return jsonNode;
		}
	}
}
