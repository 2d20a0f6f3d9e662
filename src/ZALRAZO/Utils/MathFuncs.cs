namespace ZALRAZO.Utils
{
	/// <summary>
	/// Small numeric helpers.
	/// </summary>
	public static class MathFuncs
	{
		/// <summary>
		/// The value at x of the straight line through (x0, y0) and (x1, y1), e.g. the toolbox
		/// radius for an item count between minCount and maxCount. Not clamped: x outside x0..x1
		/// extrapolates. When x0 equals x1 the line is undefined and y0 is returned.
		/// </summary>
		public static float Linearize(float x0, float y0, float x1, float y1, float x)
		{
			if (x1 == x0)
			{
				return y0;
			}
			return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
		}
	}
}
