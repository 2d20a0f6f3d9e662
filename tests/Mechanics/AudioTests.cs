/*
 * Tests the AudioManager singleton, which is made from the "AudioManager" prefab registered with
 * World. The helper builds a mixer with Ambient, SFX and Voices groups under Master and attaches a
 * manager holding it to that prefab. Sounds play on sources taken from the manager's pool, and
 * player loop steps advance their playback. World.messages collects "audioclip_played" when a
 * one-shot ends.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D1: the AudioManager the scene takes from the "AudioManager" prefab: pooled sources, the
	/// mixer groups and their volumes.
	/// </summary>
	public class AudioTests
	{
		private static AudioMixer PoolAudioManager()
		{
			AudioMixer mixer = AudioMixers.Create("Master", new[] { "Master", "Master/Ambient", "Master/SFX", "Master/Voices" }, new[] { "Default" });
			World.Prefab("AudioManager").AddComponent<AudioManager>().masterAudioMixer = mixer;
			return mixer;
		}

		[Fact]
		public void AOneShotPlaysOnAPooledSourceAndIsAnnouncedWhenOver()
		{
			World.New();
			AudioMixer mixer = PoolAudioManager();
			// 4410 samples at 44100 Hz is a tenth of a second of sound, so the clip is not over
			// after 3 steps but is announced within 8.
			AudioClip clip = AudioClip.Create("bip", 4410, 1, 44100, false);

			AudioManager manager = AudioManager.instance;
			manager.PlayOneShot(clip, new Vector3(1, 2, 3));

			AudioSource source = Assert.Single(manager.audioSourcePool);
			Assert.True(manager.gameObject.activeInHierarchy);
			Assert.True(source.isPlaying);
			Assert.Equal(new Vector3(1, 2, 3), source.transform.position);
			// A one-shot with no group given goes to SFX.
			Assert.Equal("SFX", source.outputAudioMixerGroup.name);
			PlayerLoop.Step(3);
			Assert.DoesNotContain("audioclip_played", World.messages);
			PlayerLoop.Step(5);
			Assert.Contains("audioclip_played", World.messages);

			manager.PlayOneShot(clip, Vector3.zero, AudioManager.AudioGroup.Voices);
			// The finished source is reused rather than a new one added, and its group switches to
			// Voices.
			Assert.Same(source, Assert.Single(manager.audioSourcePool));
			Assert.Equal("Voices", source.outputAudioMixerGroup.name);
			AudioSource loop = manager.PlayLoop(clip, Vector3.zero);
			// The first source is taken, so the loop gets a different pooled source.
			Assert.NotSame(source, loop);
			Assert.True(loop.loop);
			PlayerLoop.Step(20);
			Assert.True(loop.isPlaying);

			manager.SetAudioGroupVolumeLevel(AudioManager.AudioGroup.SFX, .5f);
			manager.SetAudioGroupVolumeLevel(AudioManager.AudioGroup.Voices, 3f);
			manager.MuteAudioGroup(AudioManager.AudioGroup.Ambient);
			float sfx, voices, ambient;
			mixer.GetFloat("sfxVolume", out sfx);
			mixer.GetFloat("voicesVolume", out voices);
			mixer.GetFloat("ambientVolume", out ambient);
			// Level 0.5 gives -40 dB, halfway between -80 and 0. Level 3 is held at 0, and mute
			// sets -80.
			Assert.Equal(-40f, sfx);
			Assert.Equal(0f, voices);
			Assert.Equal(-80f, ambient);
		}

		[Fact]
		public void AOneShotWhoseTargetIsDestroyedWhilePlayingIsAnnouncedAsOver()
		{
			World.New();
			PoolAudioManager();
			var target = new GameObject("Target");

			AudioManager.instance.PlayOneShot(AudioClip.Create("bip", 4410, 1, 44100, false), target.transform);
			// Destroying the followed target ends the one-shot, which is then announced like a
			// clip that finished.
			Object.Destroy(target);
			PlayerLoop.Step(3);

			Assert.Contains("audioclip_played", World.messages);
		}

		[Fact]
		public void ALoopAtAPositionOnASourceThatFollowedATargetKeepsPlayingWhenTheTargetGoes()
		{
			World.New();
			PoolAudioManager();
			AudioClip clip = AudioClip.Create("bip", 4410, 1, 44100, false);
			var target = new GameObject("Target");
			AudioManager manager = AudioManager.instance;
			manager.PlayOneShot(clip, target.transform);
			PlayerLoop.Step(10);

			// The source that had followed the target is free again after 10 steps. The loop plays
			// at a fixed position, so destroying that target neither stops it nor moves it.
			AudioSource loop = manager.PlayLoop(clip, new Vector3(1, 2, 3));
			Object.Destroy(target);
			PlayerLoop.Step(2);

			Assert.True(loop != null && loop.isPlaying);
			Assert.Equal(new Vector3(1, 2, 3), loop.transform.position);
		}

		[Fact]
		public void TheFirstManagerStaysAndWithoutOneOrAPrefabThereIsNone()
		{
			World.New();
			// Without a manager in the scene or a registered prefab, instance is null. The Unity
			// == check treats a destroyed object as null too.
			Assert.True(AudioManager.instance == null);

			var first = new GameObject("First").AddComponent<AudioManager>();
			var second = new GameObject("Second");
			second.AddComponent<AudioManager>();
			// After a step the second manager's object is destroyed, while the first one stays as
			// the instance.
			PlayerLoop.Step();

			Assert.Same(first, AudioManager.instance);
			Assert.True(second == null);
		}
	}
}
