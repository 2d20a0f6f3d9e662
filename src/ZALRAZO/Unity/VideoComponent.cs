/*
 * Playback controls around a VideoPlayer. Only one of the play and pause buttons is visible at a
 * time, and it matches the current state. Play(clip) loads a clip and starts it. Restart stops the
 * player and plays again. Init sets up the paused layout.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ZALRAZO.Unity {
	public class VideoComponent : MonoBehaviour {
		public Button play;
		public Button pause;
		public Button restart;

		public VideoPlayer player;

		public void Init() {
			play.gameObject.SetActive(true);
			pause.gameObject.SetActive(false);
			restart.gameObject.SetActive(true);
		}

		public void Play(VideoClip clip) {
			play.gameObject.SetActive(false);
			pause.gameObject.SetActive(true);
			restart.gameObject.SetActive(true);

			player.clip = clip;
			// Stop before Play makes playback begin from the start, even when the player was
			// already running.
			player.Stop();
			player.Play();
		}

		public void OnClickPlay() {
			play.gameObject.SetActive(false);
			pause.gameObject.SetActive(true);
			player.Play();
		}

		public void OnClickPause() {
			play.gameObject.SetActive(true);
			pause.gameObject.SetActive(false);
			// Pause keeps the position, so OnClickPlay resumes from the same point.
			player.Pause();
		}

		public void OnClickRestart() {
			play.gameObject.SetActive(false);
			pause.gameObject.SetActive(true);
			player.Stop();
			player.Play();
		}
	}
}
