namespace ZALRAZO.Unity.Framerate
{
	/// <summary>
	/// Frame statistics shown by the collaborative view: frames per second and frame time,
	/// averaged over half-second windows, and the time elapsed in the scene.
	/// </summary>
	public class Statistics
	{
		/// <summary>
		/// Length of the averaging window, in seconds.
		/// </summary>
		public float interval = 0.5f;

		float _windowStart = -1;
		int _frames;
		float _framerate;
		float _renderingTime;
		float _elapsedTime;

		/// <summary>
		/// Counts one frame. time is the clock the window is measured on, deltaTime the frame's
		/// duration (used before the first window ends), levelTime the time elapsed in the scene.
		/// </summary>
		public void Update(float time, float deltaTime, float levelTime)
		{
			_elapsedTime = levelTime;

			if (_windowStart < 0)
			{
				_windowStart = time;
				if (deltaTime > 0)
				{
					_framerate = 1 / deltaTime;
					_renderingTime = deltaTime * 1000;
				}
			}

			_frames++;
			float window = time - _windowStart;
			if (window >= interval && _frames > 0)
			{
				_framerate = _frames / window;
				_renderingTime = window * 1000 / _frames;
				_frames = 0;
				_windowStart = time;
			}
		}

		/// <summary>
		/// Elapsed time as hh:mm:ss.
		/// </summary>
		public string elapsedTimeAsText
		{
			get
			{
				int seconds = (int)_elapsedTime;
				return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
			}
		}

		public string framerateAsText
		{
			get { return string.Format("{0:0} FPS", _framerate); }
		}

		/// <summary>
		/// Frames per second in rich text: green from 60, yellow from 30, red below.
		/// </summary>
		public string framerateAsColoredText
		{
			get
			{
				string color = _framerate >= 60 ? "#00FF00" : _framerate >= 30 ? "#FFFF00" : "#FF0000";
				return string.Format("<color={0}>{1}</color>", color, framerateAsText);
			}
		}

		public string renderingTimeAsText
		{
			get { return string.Format("{0:0.0} ms", _renderingTime); }
		}
	}
}
