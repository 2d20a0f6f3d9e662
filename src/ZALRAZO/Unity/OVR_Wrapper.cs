/*
 * Forwards each IOVR_Wrapper query to the matching OVRInput call and keeps no state, so calls may
 * come in any order. Buttons, raw and near touches, axes and controllers are cast straight to
 * OVRInput's enums, which holds only while their numbers match. Touches go through ToOVR instead,
 * because the local Touch flags use other bits.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	using OculusVR;
	using Touch = OculusVR.Touch;

	/// <summary>
	/// The Oculus input behind IOVR_Wrapper (a component on the Rift rig root): every call goes
	/// to OVRInput. Buttons, axes and controllers carry OVRInput's values; touches are given by
	/// name (A, B = One, Two; X, Y = Three, Four; the thumb rests).
	/// </summary>
	public class OVR_Wrapper : MonoBehaviour, IOVR_Wrapper
	{
		public bool Get(Button button, Controller controller = Controller.Active)
		{
			// A plain cast keeps the bit value, so renumbering a Button member without matching
			// OVRInput.Button would query a different button.
			return OVRInput.Get((OVRInput.Button)button, (OVRInput.Controller)controller);
		}

		public bool GetDown(Button button, Controller controller = Controller.Active)
		{
			return OVRInput.GetDown((OVRInput.Button)button, (OVRInput.Controller)controller);
		}

		public bool GetUp(Button button, Controller controller = Controller.Active)
		{
			return OVRInput.GetUp((OVRInput.Button)button, (OVRInput.Controller)controller);
		}

		public bool Get(Touch touch, Controller controller = Controller.Active)
		{
			// Unlike the other overloads, Touch is not cast; ToOVR rebuilds the mask bit by bit.
			return OVRInput.Get(ToOVR(touch), (OVRInput.Controller)controller);
		}

		public bool GetDown(Touch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetDown(ToOVR(touch), (OVRInput.Controller)controller);
		}

		public bool GetUp(Touch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetUp(ToOVR(touch), (OVRInput.Controller)controller);
		}

		public bool Get(RawTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.Get((OVRInput.RawTouch)touch, (OVRInput.Controller)controller);
		}

		public bool GetDown(RawTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetDown((OVRInput.RawTouch)touch, (OVRInput.Controller)controller);
		}

		public bool GetUp(RawTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetUp((OVRInput.RawTouch)touch, (OVRInput.Controller)controller);
		}

		public bool Get(NearTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.Get((OVRInput.NearTouch)touch, (OVRInput.Controller)controller);
		}

		public bool GetDown(NearTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetDown((OVRInput.NearTouch)touch, (OVRInput.Controller)controller);
		}

		public bool GetUp(NearTouch touch, Controller controller = Controller.Active)
		{
			return OVRInput.GetUp((OVRInput.NearTouch)touch, (OVRInput.Controller)controller);
		}

		/// <summary>
		/// Axis1D goes through the same plain cast, so the float is whatever OVRInput reports for
		/// that axis on that controller.
		/// </summary>
		public float Get(Axis1D axis, Controller controller = Controller.Active)
		{
			return OVRInput.Get((OVRInput.Axis1D)axis, (OVRInput.Controller)controller);
		}

		public Vector2 Get(Axis2D axis, Controller controller = Controller.Active)
		{
			return OVRInput.Get((OVRInput.Axis2D)axis, (OVRInput.Controller)controller);
		}

		static OVRInput.Touch ToOVR(Touch touch)
		{
			// Starting from None, each set local flag adds its OVRInput counterpart, so combined
			// masks carry over: A | X becomes One | Three, and None stays None. Bits with no case
			// below are dropped.
			OVRInput.Touch t = OVRInput.Touch.None;
			if ((touch & Touch.A) != 0) t |= OVRInput.Touch.One;
			if ((touch & Touch.B) != 0) t |= OVRInput.Touch.Two;
			if ((touch & Touch.X) != 0) t |= OVRInput.Touch.Three;
			if ((touch & Touch.Y) != 0) t |= OVRInput.Touch.Four;
			if ((touch & Touch.LThumbRest) != 0) t |= OVRInput.Touch.PrimaryThumbRest;
			if ((touch & Touch.RThumbRest) != 0) t |= OVRInput.Touch.SecondaryThumbRest;
			return t;
		}
	}
}
