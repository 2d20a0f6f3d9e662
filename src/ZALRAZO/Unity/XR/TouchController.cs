/*
 * Each frame, copies one Oculus controller's buttons, thumbstick and triggers from the parent
 * IUserInput's wrapper into float parameters on the animator. The input is found once in Start.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {
	public class TouchController: MonoBehaviour {

		private IUserInput _userInput = null;

		[SerializeField]
		private OculusVR.Controller m_controller;

		[SerializeField]
		private Animator m_animator;

		public IUserInput userInput {
			get {
				return _userInput;
			}
		}

		void Start() {
			// Searches this object and its parents, so the controller model must sit under the
			// object that provides input.
			_userInput = GetComponentInParent<IUserInput>();
		}

		void Update() {
			// The animator is left unchanged on frames when the wrapper is missing.
			if (userInput.ovr_Wrapper != null) {
				// Buttons become 1 or 0, so the animator sees them as fully pressed or fully
				// released.
				m_animator.SetFloat("Button 1", userInput.ovr_Wrapper.Get(OculusVR.Button.One, m_controller) ? 1f : 0f);
				m_animator.SetFloat("Button 2", userInput.ovr_Wrapper.Get(OculusVR.Button.Two, m_controller) ? 1f : 0f);
				m_animator.SetFloat("Joy X", userInput.ovr_Wrapper.Get(OculusVR.Axis2D.PrimaryThumbstick, m_controller).x);
				m_animator.SetFloat("Joy Y", userInput.ovr_Wrapper.Get(OculusVR.Axis2D.PrimaryThumbstick, m_controller).y);
				m_animator.SetFloat("Grip", userInput.ovr_Wrapper.Get(OculusVR.Axis1D.PrimaryHandTrigger, m_controller));
				m_animator.SetFloat("Trigger", userInput.ovr_Wrapper.Get(OculusVR.Axis1D.PrimaryIndexTrigger, m_controller));
			}
		}
	}
}
