/*
 * Shows a MovieTexture on a RawImage and plays its audio track through an AudioSource, swapping
 * the play/pause sprite to match. Assigning movie resets the player to a stopped state. PlayPause
 * and Stop drive the video and the audio together. Update stops playback once the clip length plus
 * five seconds has passed since the start time. On each resume, that start time is pushed forward
 * by the length of the pause, so paused time is not counted.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity {
	public class MoviePlayer : MonoBehaviour {
		public const string baseAllowedFile = "*.ogv";

		public static readonly string[] allowedConvertibleVideoTypes = new[]
		{
			"*.mp4",
			"*.mkv",
			"*.avi",
		};

		/// <summary>
		/// Each convertible pattern is followed by a '|', then the base pattern is added last,
		/// giving "*.mp4|*.mkv|*.avi|*.ogv".
		/// </summary>
		public static string videoFormats {
			get {
				var allowed = string.Empty;
				for (var i = 0; i < allowedConvertibleVideoTypes.Length; i++)
					allowed = string.Format("{0}{1}|", allowed, allowedConvertibleVideoTypes[i]);

				allowed = string.Format("{0}{1}", allowed, baseAllowedFile);
				return allowed;
			}
		}

		public AudioSource audioSource;
		public RawImage rawImage;

		[SerializeField] Sprite _playSprite;
		[SerializeField] Sprite _pauseSprite;
		[SerializeField] Image _playPauseImage;
		[HideInInspector] public bool isPlaying;

		private float _startPlayTime;
		private float _startPauseTime;

		private MovieTexture _movie;
		[HideInInspector] public string filePath;

		public MovieTexture movie {
			get { return _movie; }
			set {
				// Assigning the same movie again returns early, so a playing movie is not reset.
				if(_movie == value) return;
				if(_movie != null)
					_movie.Stop();

				_movie = value;
				rawImage.texture = _movie;
				if(audioSource.isPlaying) audioSource.Stop();
				audioSource.clip = _movie != null ? _movie.audioClip : null;
				_playPauseImage.sprite = _playSprite;
				_startPlayTime = 0;
				_startPauseTime = 0;
				isPlaying = false;
			}
		}

		private void Update() {
			// Example: started at 10s with a 30s clip, it stops once Time.time passes 45s.
			if(isPlaying && audioSource.clip.length > -1f && Time.time > _startPlayTime + audioSource.clip.length + 5) {
				Debug.LogFormat("Stopping video after {0}secs [{1}]", Time.time - _startPlayTime, audioSource.clip.length);
				Stop();
			}
		}

		public void PlayPause() {
			if(isPlaying) {
				_playPauseImage.sprite = _playSprite;
				if(_movie != null)
					_movie.Pause();
				audioSource.Pause();
				isPlaying = false;
				_startPauseTime = Time.time;
				return;
			}

			isPlaying = true;
			_playPauseImage.sprite = _pauseSprite;
			if(_movie != null)
				_movie.Play();
			audioSource.Play();
			// A zero start time means never started or reset by Stop or a new movie. Otherwise the
			// pause length is added: start 10, pause at 15, resume at 20 gives a start of 15.
			if(Mathf.Approximately(_startPlayTime, 0f))
				_startPlayTime = Time.time;
			else
				_startPlayTime += Time.time - _startPauseTime;
		}

		public void Stop() {
			_startPlayTime = 0;
			_startPauseTime = 0;
			isPlaying = false;
			_playPauseImage.sprite = _playSprite;
			if(_movie != null)
				_movie.Stop();
			audioSource.Stop();
		}
	}
}
