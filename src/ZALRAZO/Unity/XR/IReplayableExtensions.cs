/*
 * Builds a label from an object's text: " (" becomes "<", every ")" becomes ">", then a space and
 * the replay id follow.
 */
namespace ZALRAZO.Unity.XR
{
	public static class IReplayableExtensions
	{
		public static string GetName(this IReplayable replayable)
		{
			string name = replayable.ToString ();

			name = name.Replace (" (", "<");
			name = name.Replace (")", ">");

			// A null id yields an empty suffix, so "Box (Crate)" with no id gives "Box<Crate> "
			// with a trailing space.
			string replayId = replayable.replayId ?? string.Empty;

			return string.Format ("{0} {1}", name, replayId);
		}
	}
}
