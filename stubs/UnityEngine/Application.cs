// Stand-in for the Unity engine (UnityEngine): Application; a playing standalone player whose paths and names the
// host may set. Quit runs OnApplicationQuit and sets UnityEngine.StandIn.PlayerLoop.quitRequested.
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Application
	{
		// Settable by the host; by default the "Assets" folder of the current directory, with '/' as Unity gives it.
		public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
		public static string productName { get; set; } = "ZALRAZO";
		public static string companyName { get; set; } = "ZALRAZO";
		public static string unityVersion { get; set; } = "2019.4.40f1";
		public static bool isPlaying => true;
		public static bool isEditor => false;

		public static void Quit() => PlayerLoop.Quit();
	}
}
