// Stand-in for the Unity engine (UnityEngine): ParticleSystem, OcclusionPortal, MovieTexture and WWW; they hold
// their state and show nothing. WWW reads local files only ("file://"), at once.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[NonSerialized] bool m_Playing;

		public void Play(bool withChildren)
		{
			m_Playing = true;
			if (withChildren)
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
					child.m_Playing = true;
		}
	}

	public sealed class OcclusionPortal : Component
	{
		public bool open { get; set; } = true;
	}

	// The legacy movie texture: plays nothing; its audio clip is a silent clip of no length.
	public sealed class MovieTexture : Texture
	{
		[NonSerialized] bool m_Playing;

		public AudioClip audioClip { get; internal set; }

		public void Play() => m_Playing = true;
		public void Pause() => m_Playing = false;
		public void Stop() => m_Playing = false;
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW(string url) { this.url = url; }

		public string url { get; }
		public bool isDone => true;
		public override bool keepWaiting => false;

		public MovieTexture GetMovieTexture()
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(url);
			return new MovieTexture { name = name, audioClip = AudioClip.Create(name, 0, 1, 44100, false) };
		}

		public void Dispose() { }
	}
}
