namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Navigation modes and forward references. Declared in ZALRAZO.Unity.XR so that it hides
	/// UnityEngine.UI.Navigation in the UI panels.
	/// </summary>
	public static class Navigation
	{
		/// <summary>
		/// Classic is walking on the ground (ClassicNavigation: NavigationToward; headset:
		/// BothHands), Flying moves along the camera forward and up (ClassicNavigation:
		/// BoardLike), Teleport is the arc teleport (headset: Teleportation).
		/// </summary>
		public enum Type
		{
			disabled = 0,
			Classic = 1,
			Flying = 2,
			Teleport = 3,
			FlyingLike = 4,

			NavigationToward = Classic,
			BothHands = Classic,
			BoardLike = Flying,
			Teleportation = Teleport,
		}

		/// <summary>
		/// Object whose forward gives the walking direction.
		/// </summary>
		public enum ForwardDirection
		{
			Hand = 0,
			Head = 1,

			Controller = Hand,
			ControllerInput = Hand,
			HMD = Head,
		}
	}
}
