/*
 * A screw target that only a screwdriver device can work. A Button1 press toggles the state of
 * this screw and all its sibling screws together. It then hands their shared parent to the
 * screwdriver to animate.
 */
using UnityEngine;
using ZALRAZO.Utils;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/Screw [ITargetScrewdriver]")]
	public class Screw : MonoBehaviour, ITargetScrewdriver
	{
		#region Public Enumerations

		public enum State { screwed, unscrewed }

		#endregion

		#region Public Fields

		public Vector3 localOffsetDirection = Vector3.forward;
		public float oneTurnOffset;

		public State state = State.screwed;

		#endregion

		[SerializeField]
		private bool _active = true;

		public bool active
		{
			get
			{
				return _active;
			}
			set
			{
				_active = value;
			}
		}

		public bool OnPointer(PointerEvent pointer, IUserDevice userDevice)
		{
			bool result = false;
			result |= Target.ValidateInteraction(pointer, this, typeof(ITargetScrewdriver), userDevice);
			return result;
		}

		/// <summary>
		/// Button1 with the screwdriver on this screw works the screw's parent: all its Screw
		/// children are unscrewed (or screwed back in when this one is out) in one animation.
		/// </summary>
		public void OnInteract(IUserDevice userDevice)
		{
			DeviceScrewdriver screwdriver = userDevice as DeviceScrewdriver;
			// The device must be a DeviceScrewdriver and pass target validation for
			// ITargetScrewdriver.
			if (screwdriver != null && Target.ValidateDevice(this, typeof(ITargetScrewdriver), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.Button1))
			{
				// Without a parent, the screw's own GameObject is used, and its child Screws are
				// toggled instead.
				GameObject go = transform.parent ? transform.parent.gameObject : gameObject;
				// The new state comes from this screw alone, and every sibling is set to it.
				State newState = state == State.screwed ? State.unscrewed : State.screwed;
				foreach (Transform child in go.transform)
				{
					Screw screw = child.GetComponent<Screw>();
					if (screw) screw.state = newState;
				}
				if (newState == State.unscrewed) screwdriver.Unscrew(go); else screwdriver.Screw(go);
			}
		}
	}

}
