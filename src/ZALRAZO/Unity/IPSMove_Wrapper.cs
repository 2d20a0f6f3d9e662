/*
 * Wraps PSMove pad calls: promoting a pad, reading its details, polling packets.
 */
namespace ZALRAZO.Unity
{
	using PSMove;

	public interface IPSMove_Wrapper
	{
		void Promote (DsPadId Pad);
		DsDetail GetDetail (DsPadId id);
		DsPacket Poll (PollState state);
	}
}
