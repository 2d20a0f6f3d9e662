/*
 * Declares replay data with a tick and a settable ratio, and the per-frame hooks an object
 * implements to be recorded and replayed. Saving takes a tick and a subtick, and loading also
 * takes a ratio.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IReplayData
	{
		void Clear ();
		long tick { get; }
		float ratio { get; set; }
	}

	public interface IReplayable : IGameObject
	{
		void ReplayAwake ();
		void ReplayPreUpdate ();

		void ReplayUpdateRecording ();
		void ReplayUpdateReplaying ();
		void ReplayUpdate ();

		void ReplayPostUpdate ();

		void SaveData (long tick, long subtick);
		void LoadData (long tick, long subtick, float ratio);
		IReplayData replayData { get; set; }
		string replayId { get; set; }
	}
}
