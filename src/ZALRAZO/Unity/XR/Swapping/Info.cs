namespace ZALRAZO.Unity.XR.Swapping
{
	/// <summary>
	/// State of a swipe reported by Swapper.Update.
	/// </summary>
	public struct Info
	{
		/// <summary>
		/// Axis the swipe runs along.
		/// </summary>
		public Axis selectedAxis;

		public Result result;

		/// <summary>
		/// Swapper.POSITIVE (0) or Swapper.NEGATIVE (1).
		/// </summary>
		public byte direction;

		/// <summary>
		/// Number of CRANK steps travelled from the start of the swipe.
		/// </summary>
		public int crank;

		/// <summary>
		/// Change of the axis value since the previous update.
		/// </summary>
		public float precisionValue;

		/// <summary>
		/// True while the swipe goes on.
		/// </summary>
		public bool inProgress;

		public Info(Axis selectedAxis, Result result, byte direction, int crank, float precisionValue, bool inProgress)
		{
			this.selectedAxis = selectedAxis;
			this.result = result;
			this.direction = direction;
			this.crank = crank;
			this.precisionValue = precisionValue;
			this.inProgress = inProgress;
		}

		public override string ToString()
		{
			return string.Format("{0} {1} dir {2} crank {3} precision {4} {5}", selectedAxis, result, direction, crank, precisionValue, inProgress ? "in progress" : "idle");
		}
	}
}
