// Stand-in for the Unity engine (UnityEngine): ParticleSystem, OcclusionPortal, MovieTexture and WWW; they hold
// their state and show nothing. WWW reads local files only ("file://"), at once: a movie's length, picture size and
// sound format are read from the file by ffprobe (which comes with ffmpeg), and a missing file gives Unity's error.
using System;
using System.Diagnostics;
using System.Globalization;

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

	// The legacy movie texture: plays nothing; its audio clip is a silent clip of the movie's length.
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

		// Null, with Unity's error in the log, when the file can't be opened.
		public MovieTexture GetMovieTexture()
		{
			string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
			if (!System.IO.File.Exists(path))
			{
				Debug.LogError("You are trying to load data from a www stream which had the following error when downloading.\nCouldn't open file " + path);
				return null;
			}

			var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=duration:stream=width,height,sample_rate,channels -of default=noprint_wrappers=1 \"" + path + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			string output;
			using (Process process = Process.Start(info))
			{
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
			}

			int width = 0, height = 0, frequency = 44100, channels = 1;
			float duration = 0f;
			foreach (string line in output.Split('\n'))
			{
				string[] pair = line.Trim().Split('=');
				if (pair.Length != 2 || !float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
					continue;
				switch (pair[0])
				{
					case "width": width = (int)value; break;
					case "height": height = (int)value; break;
					case "sample_rate": frequency = (int)value; break;
					case "channels": channels = (int)value; break;
					case "duration": duration = value; break;
				}
			}

			string name = System.IO.Path.GetFileNameWithoutExtension(path);
			return new MovieTexture { name = name, width = width, height = height, audioClip = AudioClip.Create(name, (int)Math.Round(duration * frequency), channels, frequency, false) };
		}

		public void Dispose() { }
	}
}
