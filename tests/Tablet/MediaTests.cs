/*
 * Covers screenshots, video conversion and the movie player, running the real ffmpeg program to
 * make test clips and to convert them. Each test instance takes its own folder from
 * World.TempFolder. The current directory and Application.dataPath are saved in fields and
 * restored in Dispose, because Clip and some tests change them. Conversion tests build the
 * operator's message dialog first, start FFmpegConverter, and step frames in Wait until its
 * callback fires. Movie tests load a generated clip as a MovieTexture and step frames to check
 * playing, pausing and stopping after the sound ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using Environment = System.Environment;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Jobs C1-C3: screenshots of a panel or of a camera; the conversion of a video to .ogv by
	/// the ffmpeg program, with its progress in the operator's message dialog; the movie player.
	/// The conversion writes in the current directory: a temporary one, put back after.
	/// </summary>
	public class MediaTests : IDisposable
	{
		/// <summary>
		/// Saved before any test changes it, so Dispose can put it back.
		/// </summary>
		readonly string _directory = Environment.CurrentDirectory;
		readonly string _dataPath = Application.dataPath;
		readonly string _folder = World.TempFolder();

		public MediaTests()
		{
			TabletScene.Start();
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = _directory;
			Application.dataPath = _dataPath;
		}

		// --- C1 Screenshots -------------------------------------------------------------------

		[Fact]
		public void C1_AScreenshotOfAPanelHasThePanelsSizeAndOneOfACameraTheCamerasSize()
		{
			GameObject panel = TabletScene.UI("Panel", null, typeof(UIScreenshot));
			((RectTransform)panel.transform).sizeDelta = new Vector2(512.7f, 384.2f);
			var screenshot = panel.GetComponent<UIScreenshot>();
			screenshot.linkedTransform = (RectTransform)panel.transform;
			screenshot.uiCamera = TabletScene.user.camera;
			var keyboard = new GameObject("Screenshot", typeof(KeyboardScreenshot)).GetComponent<KeyboardScreenshot>();
			keyboard.mainCamera = TabletScene.user.camera;

			// The panel shot must leave the camera with no target texture and no render texture
			// active. The camera shot takes the screen size, 1920 by 1080 here.
			Texture2D shot = screenshot.TakeScreenshot();
			Texture2D screen = keyboard.TakeScreenshot();

			Assert.Equal(new[] { 512, 384 }, new[] { shot.width, shot.height });
			Assert.Null(screenshot.uiCamera.targetTexture);
			Assert.Equal(new[] { 1920, 1080 }, new[] { screen.width, screen.height });
			Assert.Null(RenderTexture.active);
		}

		[Fact]
		public void OutsideTheEditorTheScreenshotKeysSaveNothing()
		{
			// dataPath is moved into the temp folder, so a save beside it would create the ZALRAZO
			// folder checked below.
			Application.dataPath = Path.Combine(_folder, "Assets");
			GameObject panel = TabletScene.UI("Panel", null, typeof(UIScreenshot));
			var screenshot = panel.GetComponent<UIScreenshot>();
			screenshot.linkedTransform = (RectTransform)panel.transform;
			screenshot.uiCamera = TabletScene.user.camera;
			new GameObject("Screenshot", typeof(KeyboardScreenshot)).GetComponent<KeyboardScreenshot>().mainCamera = TabletScene.user.camera;
			PlayerLoop.Step();

			InputState.SetKey(KeyCode.LeftShift, true);
			World.Tap(KeyCode.KeypadPlus);
			World.Tap(KeyCode.KeypadMinus);

			Assert.False(Directory.Exists(Path.Combine(_folder, "ZALRAZO")));
		}

		// --- C2 Video conversion ----------------------------------------------------------------

		/// <summary>
		/// A test video made by ffmpeg: a pattern and a tone.
		/// </summary>
		string Clip(string name, int seconds, string size = "160x120")
		{
			// Runs ffmpeg and waits for it: a test pattern at 25 frames per second with a sine
			// tone, cut to the shorter stream. -y overwrites a clip with the same name.
			string path = Path.Combine(_folder, name);
			var info = new ProcessStartInfo("ffmpeg", string.Format("-y -loglevel error -f lavfi -i testsrc=duration={0}:size={1}:rate=25 -f lavfi -i sine=duration={0} -shortest \"{2}\"", seconds, size, path))
			{
				UseShellExecute = false,
			};
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
			}
			// The converter's relative output name resolves against the current directory, so
			// switching to the clip's folder puts the .ogv there.
			Environment.CurrentDirectory = _folder;
			return path;
		}

		/// <summary>
		/// Builds the dialog inactive, fills in its fields and adds a sibling after it before
		/// activating it. The sibling lets the conversion test check that the dialog moves to the
		/// last place.
		/// </summary>
		static UIMessage Message()
		{
			GameObject canvas = TabletScene.UI("OperatorUI", null, typeof(Canvas));
			GameObject go = new GameObject("UIMessage", typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(canvas.transform, false);
			var message = go.AddComponent<UIMessage>();
			message.panel = TabletScene.UI("Panel", go.transform);
			message.title = TabletScene.Text("Title", message.panel.transform);
			message.message = TabletScene.Text("Message", message.panel.transform);
			message.progress = TabletScene.UI("Progress", message.panel.transform, typeof(Slider)).GetComponent<Slider>();
			message.cancel = TabletScene.Button("Cancel", message.panel.transform);
			TabletScene.UI("Other", canvas.transform);
			go.SetActive(true);
			return message;
		}

		/// <summary>
		/// Runs frames until the conversion ends (at most 60 s of wall time).
		/// </summary>
		static void Wait(Func<bool> done)
		{
			var clock = Stopwatch.StartNew();
			// Stops as soon as done returns true or after 60 s. The 20 ms sleep between frames
			// gives ffmpeg wall time to work.
			while (!done() && clock.Elapsed.TotalSeconds < 60)
			{
				PlayerLoop.Step();
				System.Threading.Thread.Sleep(20);
			}
		}

		[Fact]
		public void C2_AVideoIsConvertedToOgvByFfmpegWithItsProgressShown()
		{
			UIMessage message = Message();
			string clip = Clip("clip.mp4", 2);
			bool? result = null;

			// Quality(5, 5) gives the video and audio qualities. The output keeps the input's base
			// name with .ogv.
			FFmpegConverter converter = FFmpegConverter.CreateConverter(clip, new FFmpegConverter.Quality(5, 5), ok => result = ok);
			Assert.Equal("clip.ogv", converter.outputFile);
			Assert.True(message.panel.activeSelf);
			Assert.Equal("Conversion", message.title.text);
			// The dialog is moved last among its siblings, so it is drawn on top.
			Assert.Equal(message.transform.parent.childCount - 1, message.transform.GetSiblingIndex());
			Wait(() => result != null);
			// One more frame after the callback lets the converter destroy itself and close the
			// dialog.
			PlayerLoop.Step();

			Assert.True(result);
			Assert.True(new FileInfo(Path.Combine(_folder, "clip.ogv")).Length > 1000);
			// Ogg files begin with the OggS capture pattern.
			Assert.Equal("OggS", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(_folder, "clip.ogv")), 0, 4));
			Assert.True(converter == null);
			Assert.False(message.panel.activeSelf);
		}

		[Fact]
		public void AFileThatIsNoVideoIsNotConverted()
		{
			Message();
			string text = Path.Combine(_folder, "notes.mp4");
			// A text file with a video extension makes ffmpeg fail, so the callback gets false and
			// no output is left behind.
			File.WriteAllText(text, "pas une vidéo");
			Environment.CurrentDirectory = _folder;
			bool? result = null;

			FFmpegConverter.CreateConverter(text, new FFmpegConverter.Quality(5, 5), ok => result = ok);
			Wait(() => result != null);

			Assert.False(result);
			Assert.False(File.Exists(Path.Combine(_folder, "notes.ogv")));
		}

		[Fact]
		public void CancellingAConversionStopsFfmpegAndDeletesTheUnfinishedFile()
		{
			UIMessage message = Message();
			// 30 s at 640 by 480 keeps ffmpeg busy long enough to cancel it mid-run.
			string clip = Clip("long.mp4", 30, "640x480");
			bool? result = null;
			FFmpegConverter converter = FFmpegConverter.CreateConverter(clip, new FFmpegConverter.Quality(10, 10), ok => result = ok);
			PlayerLoop.Step();

			// Cancel reports false, destroys the converter and deletes the unfinished output.
			message.cancel.onClick.Invoke();
			PlayerLoop.Step();

			Assert.False(result);
			Assert.True(converter == null);
			Assert.False(File.Exists(Path.Combine(_folder, "long.ogv")));
		}

		[Fact]
		public void TheConvertPopupAsksBeforeConvertingWithItsQualities()
		{
			Message();
			string clip = Clip("clip.mp4", 1);
			GameObject go = TabletScene.UI("ConvertPopup", null, typeof(UIWindow));
			go.SetActive(false);
			var popup = go.AddComponent<UIVideoConvertPopup>();
			popup.videoQualitySlider = TabletScene.UI("Video", go.transform, typeof(Slider)).GetComponent<Slider>();
			popup.audioQualitySlider = TabletScene.UI("Audio", go.transform, typeof(Slider)).GetComponent<Slider>();
			popup.videoQualitySlider.maxValue = 10;
			popup.audioQualitySlider.maxValue = 10;
			go.SetActive(true);
			// The popup hides itself on start-up.
			Assert.False(go.activeSelf);
			var results = new System.Collections.Generic.List<bool>();

			UIVideoConvertPopup.Show(clip, results.Add);
			Assert.True(go.activeSelf);
			// No answers false at once without converting.
			popup.OnClickNo();
			Assert.Equal(new[] { false }, results);
			Assert.False(go.activeSelf);
			UIVideoConvertPopup.Show(clip, results.Add);
			// 7.6 shows up as qscale 7, so the slider value is truncated to an integer in the
			// arguments.
			popup.videoQualitySlider.value = 7.6f;
			popup.audioQualitySlider.value = 3;
			popup.OnClickYes();

			FFmpegConverter converter = UnityEngine.Object.FindObjectOfType<FFmpegConverter>();
			// The private process field is read to check the ffmpeg command line.
			string arguments = TabletScene.Get<Process>(converter, "_process").StartInfo.Arguments;
			Assert.Contains("-qscale:v 7 ", arguments);
			Assert.Contains("-qscale:a 3 ", arguments);
			Assert.False(go.activeSelf);
			// The earlier No gave false, and the finished conversion adds true.
			Wait(() => results.Count == 2);
			Assert.Equal(new[] { false, true }, results);
		}

		// --- C3 Movie player ---------------------------------------------------------------------

		MoviePlayer Player()
		{
			GameObject go = TabletScene.UI("Movie", null, typeof(AudioSource), typeof(RawImage), typeof(MoviePlayer));
			var player = go.GetComponent<MoviePlayer>();
			player.audioSource = go.GetComponent<AudioSource>();
			player.rawImage = go.GetComponent<RawImage>();
			TabletScene.Set(player, "_playSprite", TabletScene.Sprite("Play"));
			TabletScene.Set(player, "_pauseSprite", TabletScene.Sprite("Pause"));
			TabletScene.Set(player, "_playPauseImage", TabletScene.UI("PlayPause", go.transform, typeof(Image)).GetComponent<Image>());
			// A 1 s clip generated by Clip and loaded as a MovieTexture.
			player.movie = Movie("consignes.ogv", 1);
			PlayerLoop.Step();
			return player;
		}

		/// <summary>
		/// A movie of some seconds, loaded from its file as the directions application does.
		/// </summary>
		MovieTexture Movie(string name, int seconds)
		{
			// Clip also switches the current directory to the temp folder.
			return new WWW("file:///" + Clip(name, seconds)).GetMovieTexture();
		}

		static string Icon(MoviePlayer player)
		{
			return TabletScene.Get<Image>(player, "_playPauseImage").sprite.name;
		}

		[Fact]
		public void C3_TheMoviePlaysAndPausesAndStopsFiveSecondsAfterItsSoundEnds()
		{
			MoviePlayer player = Player();
			Assert.Same(player.movie, player.rawImage.texture);
			// Size and sound length match the generated clip: 160 by 120 and 1 s.
			Assert.Equal(new[] { 160, 120 }, new[] { player.movie.width, player.movie.height });
			Assert.Equal(1, player.audioSource.clip.length, 2);
			Assert.Equal("Play", Icon(player));

			player.PlayPause();
			Assert.True(player.isPlaying);
			Assert.Equal("Pause", Icon(player));
			PlayerLoop.Step(50);
			player.PlayPause();
			Assert.False(player.isPlaying);
			PlayerLoop.Step(50);
			player.PlayPause();
			// 1 s played, 1 s paused: the end, 5 s after the movie's 1 s, comes 5 s later.
			PlayerLoop.Step(240);
			Assert.True(player.isPlaying);
			// 15 more frames pass the end, and the icon goes back to Play.
			PlayerLoop.Step(15);

			Assert.False(player.isPlaying);
			Assert.Equal("Play", Icon(player));
		}

		[Fact]
		public void AnotherMovieStartsStoppedFromItsBeginning()
		{
			MoviePlayer player = Player();
			player.PlayPause();
			PlayerLoop.Step(10);

			// Setting a new movie stops playback, resets the icon and swaps the audio clip, which
			// is named after the file.
			player.movie = Movie("autre.ogv", 3);

			Assert.False(player.isPlaying);
			Assert.Equal("Play", Icon(player));
			Assert.Equal("autre", player.audioSource.clip.name);
			player.PlayPause();
			// A 3 s clip plus the 5 s wait after its sound: still playing after these frames,
			// stopped after 15 more.
			PlayerLoop.Step(390);
			Assert.True(player.isPlaying);
			PlayerLoop.Step(15);
			Assert.False(player.isPlaying);
		}
	}
}
