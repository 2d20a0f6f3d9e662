namespace ZALRAZO.Unity.XR
{
	using Utils.Extensions;

	/// <summary>
	/// Object whose highlight colour can be read and changed.
	/// </summary>
	public interface IHighlight
	{
		ZALRAZO.Unity.XR.Highlight.Color highlightColor { get; set; }
	}
}
