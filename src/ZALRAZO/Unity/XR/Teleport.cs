using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Teleport steps, kinds and targets used by IUser.TeleportTo.
	/// </summary>
	public static class Teleport
	{
		/// <summary>
		/// In order: Begin, BeforeFadeOut, AfterFadeOut (screen faded, the user is moved), Stop
		/// (moved), BeforeFadeIn, AfterFadeIn, End.
		/// </summary>
		public enum State
		{
			Begin,
			BeforeFadeOut,
			AfterFadeOut,
			Stop,
			BeforeFadeIn,
			AfterFadeIn,
			End,
		}

		/// <summary>
		/// Program: moved by code; straightLine: headset teleport; ARC: parabola teleport.
		/// </summary>
		public enum Type
		{
			Program,
			straightLine,
			ARC,
		}

		/// <summary>
		/// What a teleport may land on: a floor (IUserFloor/IUserTeleportation) or anything, the
		/// foot plane when nothing is hit.
		/// </summary>
		public enum Target
		{
			Floor,
			None,
		}

		public delegate void OnTeleportDelegate(State state);
	}
}
