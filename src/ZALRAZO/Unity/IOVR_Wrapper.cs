namespace ZALRAZO.Unity
{
	using OculusVR;
	using Touch = OculusVR.Touch;

	/// <summary>
	/// Thin wrapper over the Oculus input calls (a component on the Rift rig), so input code can
	/// work with that device through this contract.
	/// </summary>
	public interface IOVR_Wrapper
	{
		bool Get(Button button, Controller controller = Controller.Active);
		bool GetDown(Button button, Controller controller = Controller.Active);
		bool GetUp(Button button, Controller controller = Controller.Active);

		bool Get(Touch touch, Controller controller = Controller.Active);
		bool GetDown(Touch touch, Controller controller = Controller.Active);
		bool GetUp(Touch touch, Controller controller = Controller.Active);

		bool Get(RawTouch touch, Controller controller = Controller.Active);
		bool GetDown(RawTouch touch, Controller controller = Controller.Active);
		bool GetUp(RawTouch touch, Controller controller = Controller.Active);

		bool Get(NearTouch touch, Controller controller = Controller.Active);
		bool GetDown(NearTouch touch, Controller controller = Controller.Active);
		bool GetUp(NearTouch touch, Controller controller = Controller.Active);

		float Get(Axis1D axis, Controller controller = Controller.Active);
		UnityEngine.Vector2 Get(Axis2D axis, Controller controller = Controller.Active);
	}
}
