/*
 * Checks the scene's sound manager. Each PlaySound call puts its clip on an AudioSource child of
 * the SoundEntityManager, placed at the given position. A source whose clip has ended is reused
 * instead of a new one being added. Entities reads every AudioSource under the manager, so its
 * count includes idle sources. The last test plants sound data by reflection and checks that a
 * grab plays the clip whose name matches one in an AudioClipPool.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J13: positional one-shot sounds played by the scene's SoundEntityManager.
	/// </summary>
	public class SoundTests
	{
		static AudioClip Clip(string name)
		{
			// One second long.
			return AudioClip.Create(name, 44100, 1, 44100, false);
		}

		static AudioSource[] Entities()
		{
			return Object.FindObjectOfType<SoundEntityManager>().GetComponentsInChildren<AudioSource>();
		}

		[Fact]
		public void J13_TwoSoundsAtOnceArePlayedBySeparate3DSourcesWhereAsked()
		{
			Rig.Start();
			AudioClip clip = Clip("beep");

			SoundEntityManager.PlaySound(clip, new Vector3(1, 2, 3));
			SoundEntityManager.PlaySound(clip, new Vector3(4, 5, 6));

			AudioSource[] sources = Entities();
			Assert.Equal(2, sources.Length);
			// Child order follows call order, so positions line up with the two calls.
			Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }, sources.Select(s => s.transform.position).ToArray());
			Assert.All(sources, s =>
			{
				Assert.Same(clip, s.clip);
				Assert.True(s.isPlaying);
				// A spatialBlend of 1 is fully 3D; with linear rolloff the sound fades out at 20
				// units.
				Assert.Equal(1, s.spatialBlend);
				Assert.Equal(AudioRolloffMode.Linear, s.rolloffMode);
				Assert.Equal(20, s.maxDistance);
			});
		}

		[Fact]
		public void ASourceWhoseSoundEndedIsReused()
		{
			Rig.Start();
			SoundEntityManager.PlaySound(Clip("long"), Vector3.zero);
			SoundEntityManager.PlaySound(Clip("short"), Vector3.one);
			// Sixty frames let both clips end, so both sources are free again.
			PlayerLoop.Step(60);

			SoundEntityManager.PlaySound(Clip("again"), new Vector3(2, 0, 0));
			// A null clip adds no source, since the count stays at two.
			SoundEntityManager.PlaySound((AudioClip)null, Vector3.zero);

			AudioSource[] sources = Entities();
			Assert.Equal(2, sources.Length);
			// The next clip goes to the first free source, index 0.
			Assert.Equal("again", sources[0].clip.name);
			Assert.Equal(new Vector3(2, 0, 0), sources[0].transform.position);
		}

		[Fact]
		public void GrabbingAnObjectPlaysItsGrabSoundByNameFromTheAudioPool()
		{
			Rig.Start();
			AudioClip clip = Clip("pick");
			new GameObject("AudioClips").AddComponent<AudioClipPool>().items.Add(clip);
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			MovingObjectData data = box.GetComponent<MovingObject>().movingObjectData;
			// _soundData is private, so it is set by reflection, and this name must match the
			// field in MovingObjectData.
			FieldInfo sounds = typeof(MovingObjectData).GetField("_soundData", BindingFlags.NonPublic | BindingFlags.Instance);
			// The snap name is absent from the pool; only the grab clip is expected to play.
			sounds.SetValue(data, new SnappingSoundData { grabClips = new[] { "pick" }, snapClips = new[] { "missing" } });
			PlayerLoop.Step(2);

			Rig.Grab(box);

			AudioSource source = Assert.Single(Entities());
			Assert.Same(clip, source.clip);
			// The sound plays at the box's position.
			Assert.Equal(new Vector3(0.5f, 1.5f, 1.5f), source.transform.position);
		}
	}
}
