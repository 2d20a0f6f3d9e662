using UnityEngine;

namespace ZALRAZO.Unity.UI
{
	/// <summary>
	/// The operator's screen of the UI: the area the desktop shows, in pixels.
	/// </summary>
	[AddComponentMenu("ZALRAZO/UI/UI Screen")]
	public class UIScreen : MonoBehaviour
	{
		/// <summary>
		/// Width of the screen area in pixels: its rectangle when it is a UI rectangle, else the
		/// display's.
		/// </summary>
		public float GetScreenWidth()
		{
			RectTransform rectTransform = transform as RectTransform;
			if (rectTransform != null && rectTransform.rect.width > 0)
			{
				return rectTransform.rect.width;
			}
			return Screen.width;
		}

		public float GetScreenHeight()
		{
			RectTransform rectTransform = transform as RectTransform;
			if (rectTransform != null && rectTransform.rect.height > 0)
			{
				return rectTransform.rect.height;
			}
			return Screen.height;
		}
	}
}
