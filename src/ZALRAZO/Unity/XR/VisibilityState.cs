namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Visibility of an element that fades in and out.
	/// </summary>
	public enum VisibilityState
	{
		Hidden,
		Showing,
		Visible,
		Hiding,
	}
}
