using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Camera-flash feedback of a screenshot: the flash group appears at once and fades out.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/UI/UI Picturing Animation")]
	public class UIPicturingAnimation : MonoBehaviour
	{
		public CanvasGroup flash;
		public float duration = 0.5f;

		Tween _tween;

		public void ScreenshotFX()
		{
			CanvasGroup group = flash != null ? flash : GetComponent<CanvasGroup>();
			if (group == null)
			{
				return;
			}
			group.gameObject.SetActive(true);
			if (_tween != null)
			{
				_tween.Kill();
			}
			group.alpha = 1;
			_tween = DOVirtual.Float(1, 0, duration, value => group.alpha = value).OnComplete(() => group.gameObject.SetActive(false));
		}
	}
}
