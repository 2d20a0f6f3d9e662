// Stand-in for the Unity engine (UnityEngine): Random, a seedable pseudo-random source.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random _source = new System.Random();

		public static void InitState(int seed) { _source = new System.Random(seed); }

		// Float range: both ends included; int range: max excluded (max returned when max <= min).
		public static float Range(float minInclusive, float maxInclusive) =>
			minInclusive + (maxInclusive - minInclusive) * value;

		public static int Range(int minInclusive, int maxExclusive) =>
			maxExclusive <= minInclusive ? minInclusive : _source.Next(minInclusive, maxExclusive);

		public static float value => (float)_source.NextDouble();

		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 p;
				do
					p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
				while (p.sqrMagnitude > 1f);
				return p;
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 p;
				do
					p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				while (p.sqrMagnitude > 1f);
				return p;
			}
		}
	}
}
