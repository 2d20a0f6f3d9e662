/*
 * Plays one sound effect in stages through up to four Unity AudioSources: an optional lead-in, a
 * start clip, a loop scheduled to follow it and a stop clip. Any of the four may be left unset.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity
{
	[Serializable]
	public class MultiStateAudioSource
	{
		public AudioSource preSound;
		public AudioSource startSound;
		public AudioSource loopSound;
		public AudioSource stopSound;

		public void PlayStart () {
			// Offsets add up: a 1.0 s preSound and a 2.0 s startSound start the start clip at 1.0
			// s and the loop at 2.9 s, so the two overlap for the last 0.1 s.
			float delayBeforeLooping = 0f;
			if (preSound != null) {
				preSound.Play ();
				delayBeforeLooping += preSound.clip.length;
			}
			if (startSound != null) {
				startSound.PlayDelayed (delayBeforeLooping);
				if (loopSound != null) {
					loopSound.PlayDelayed (delayBeforeLooping + startSound.clip.length -0.1f);
				}
			}
		}

		public void PlayStop () {
			if (stopSound != null) {
				stopSound.Play ();
			}
			if (startSound != null) {
				startSound.Stop ();
			}
			if (loopSound != null) {
				loopSound.Stop ();
			}
		}

		public void AddStart () {
			if (startSound != null) {
				startSound.Play ();
			}
		}

		public void AddStop () {
			if (stopSound != null) {
				stopSound.Play ();
			}
		}

		public bool isPlaying {
			get { 
				bool playing = false;
				if (startSound != null) {
					playing |= startSound.isPlaying;
				}
				if (stopSound != null) {
					playing |= stopSound.isPlaying;
				}
				if (loopSound != null) {
					playing |= loopSound.isPlaying;
				}
				return playing;
			}
		}
	}
}
