/*
 * Groups a user's left and right controller inputs, a shared lock and mapping, and one wrapper per
 * tracking backend.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserInput
	{
		bool locked { get; set; }

		Mapping mapping { get; set; }

		IControllerInput left { get; }
		IControllerInput right { get; }
		IControllerInput Get (Side side);

		ISteamVR_Wrapper steamVR_Wrapper { get; }
		IOVR_Wrapper ovr_Wrapper { get; }
		IPSMove_Wrapper psmove_Wrapper { get; }
	}
}
