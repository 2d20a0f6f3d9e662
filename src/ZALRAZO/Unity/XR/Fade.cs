using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Full-screen colour over a camera's view: Execute(duration) moves the shown colour to
	/// fadeColor over duration seconds (black to hide the view, clear to show it again).
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Fade")]
	[DisallowMultipleComponent]
	public class Fade : MonoBehaviour
	{
		/// <summary>
		/// Colour reached at the end of the next Execute.
		/// </summary>
		public Color fadeColor = Color.black;

		Color _currentColor = Color.clear;
		Color _startColor = Color.clear;
		float _startTime;
		float _duration;
		bool _fading;
		Texture2D _texture;

		public void Execute(float duration)
		{
			_startColor = _currentColor;
			_startTime = Time.unscaledTime;
			_duration = duration;
			_fading = true;
			if (duration <= 0)
			{
				Apply(1);
			}
		}

		void Update()
		{
			if (_fading)
			{
				Apply(_duration > 0 ? (Time.unscaledTime - _startTime) / _duration : 1);
			}
		}

		void Apply(float ratio)
		{
			ratio = Mathf.Clamp01(ratio);
			_currentColor = Color.Lerp(_startColor, fadeColor, ratio);
			if (ratio >= 1)
			{
				_fading = false;
			}
		}

		void OnGUI()
		{
			if (_currentColor.a <= 0)
			{
				return;
			}
			if (_texture == null)
			{
				_texture = new Texture2D(1, 1);
			}
			_texture.SetPixel(0, 0, _currentColor);
			_texture.Apply();
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _texture);
		}
	}
}
