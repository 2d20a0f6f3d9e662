// Stand-in for the Unity engine (UnityEngine): Screen and Cursor; values the host may set, nothing is shown.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
