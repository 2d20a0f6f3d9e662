// Stand-in for the Unity engine (UnityEngine.Video): VideoPlayer and VideoClip; the player holds its clip and its
// playing state and shows nothing.
using System;

namespace UnityEngine.Video
{
	public sealed class VideoClip : Object { }

	public sealed class VideoPlayer : Behaviour
	{
		[NonSerialized] bool m_Playing;

		public VideoClip clip { get; set; }

		public void Play() => m_Playing = true;
		public void Pause() => m_Playing = false;
		public void Stop() => m_Playing = false;
	}
}
