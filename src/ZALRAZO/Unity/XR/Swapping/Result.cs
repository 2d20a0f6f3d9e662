namespace ZALRAZO.Unity.XR.Swapping
{
	/// <summary>
	/// Outcome of one Swapper.Update. Swapper writes MISS, QUICK, CRANK and PRECISION; the other
	/// names are the readers' (ViveController, UserInput): a finished quick swipe is DONE, each
	/// crank step a TouchMove, no swipe InDeadZone.
	/// </summary>
	public enum Result
	{
		MISS = 0,
		QUICK = 1,
		CRANK = 2,
		PRECISION = 3,
		TouchBegin = 4,

		DONE = QUICK,
		TouchMove = CRANK,
		InDeadZone = MISS,
	}
}
