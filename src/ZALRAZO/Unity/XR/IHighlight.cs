/*
 * Exposes a highlight colour that can be read and set.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IHighlight
	{
		ZALRAZO.Unity.XR.Highlight.Color highlightColor { get; set; }
	}
}
