using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J11 and J12: the user's path recorded while an activity runs (samples when the user moves
	/// 10 cm or turns 2 degrees, flushed in blocks of ten to a .ppd file and a UTF-16 .csv in the
	/// session's Logs folder), and its replay picked in the file browser.
	/// </summary>
	public class PlayerPathTests : ActivityTest
	{
		readonly PlayerPath recorder;

		public PlayerPathTests()
		{
			recorder = PathRecorder();
			recorder.gameObject.SetActive(true);
			PlayerLoop.Step();
		}

		/// <summary>
		/// The user's rig moves 20 cm forward a frame, samples times.
		/// </summary>
		static void Steps(int samples)
		{
			Transform rig = ((MonoBehaviour)user).transform;
			for (int i = 0; i < samples; i++)
			{
				rig.position += new Vector3(0, 0, 0.2f);
				PlayerLoop.Step();
			}
		}

		static string Ppd
		{
			get { return Path.Combine(logs, "playerPathData" + PlayerPath.__EXTENSION); }
		}

		/// <summary>
		/// The number of samples of each block of a .ppd file (after its header, read with the
		/// program's reader), then -1 where the area section starts.
		/// </summary>
		static int[] Blocks(string file)
		{
			var blocks = new System.Collections.Generic.List<int>();
			using (var reader = new SerializationReader(File.OpenRead(file)))
			{
				reader.ReadHeader();
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					int count = reader.ReadInt32(), size = reader.ReadInt32();
					if (count == -1 && size == -1)
					{
						blocks.Add(-1);
						break;
					}
					Assert.Equal(PlayerPathData.serializedSize, size);
					blocks.Add(count);
					reader.BaseStream.Position += count * size;
				}
			}
			return blocks.ToArray();
		}

		[Fact]
		public void J11_J12_APathRecordedWhileWalkingIsReplayedFromTheFileBrowser()
		{
			recorder.StartRecording();
			Assert.False(recorder.replay.uiMenuEntryLoadFile.interactable);
			Walk(40);
			Vector3 end = user.footPosition;
			recorder.StopRecording();

			int[] blocks = Blocks(Ppd);
			int samples = blocks.Sum();
			Assert.True(samples > 10);
			Assert.All(blocks.Take(blocks.Length - 1), count => Assert.Equal(10, count));
			string[] csv = File.ReadAllLines(Path.ChangeExtension(Ppd, ".csv"), Encoding.Unicode);
			Assert.Equal(PlayerPathData.GetCSVHeader(), csv[1]);
			Assert.Equal(samples, csv.Length - 2);

			// The replay is chosen in the file browser.
			recorder.OpenBrowser();
			Pick(recorder.fileBrowser, Ppd);

			Assert.True(recorder.replay.playerUI.visible);
			Assert.Single(Directory.GetFiles(logs, "Pathimage_*.png"));
			Assert.Equal(0, user.footPosition.z, 1);
			Assert.True(user.activeNavigation.locked);
			PlayerLoop.Step(30);
			float halfway = user.footPosition.z;
			Assert.InRange(halfway, 0.5f, end.z - 0.3f);
			PlayerLoop.Step(40);
			Assert.Equal(end.z, user.footPosition.z, 1);
			Assert.Equal(recorder.replay.totalTime, recorder.replay.currentTotalTime, 2);
		}

		[Fact]
		public void J12_TheSliderTakesTheReplayToItsEndAndPlayAfterTheEndStartsItOver()
		{
			recorder.StartRecording();
			Walk(40);
			Vector3 end = user.footPosition;
			recorder.StopRecording();
			recorder.OpenBrowser();
			Pick(recorder.fileBrowser, Ppd);

			recorder.replay.timeSlider.value = 1;
			recorder.replay.OnClickSlider();
			Assert.Equal(end.z, user.footPosition.z, 1);

			// Played, it stops on its last frame; played again, it starts over.
			recorder.replay.PlayPause();
			PlayerLoop.Step(5);
			recorder.replay.PlayPause();
			PlayerLoop.Step(30);
			Assert.InRange(user.footPosition.z, 0.5f, end.z - 0.3f);
		}

		[Fact]
		public void J12_ClosingTheReplayGivesBackTheLocksTheUserHadBefore()
		{
			recorder.StartRecording();
			Steps(12);
			recorder.StopRecording();
			user.activeNavigation.locked = true;
			user.input.locked = true;

			recorder.OpenBrowser();
			Pick(recorder.fileBrowser, Ppd);
			Assert.True(user.input.locked);
			recorder.replay.Exit();

			Assert.False(recorder.replay.playerUI.visible);
			Assert.True(user.activeNavigation.locked);
			Assert.True(user.input.locked);
			Assert.False(user.locked);
		}

		[Fact]
		public void J11_ASecondRecordingWritesItsOwnFile()
		{
			recorder.StartRecording();
			Steps(13);
			recorder.StopRecording();

			recorder.StartRecording();
			Steps(25);
			recorder.StopRecording();

			Assert.Equal(new[] { 10, 10, 5 }, Blocks(Ppd));
		}

		[Fact]
		public void J11_ATeleportWhileRecordingFlagsTheNextSample()
		{
			recorder.StartRecording();
			Steps(3);
			user.TeleportTo(new Vector3(0, 0, 5));
			Steps(2);
			recorder.StopRecording();

			string[] csv = File.ReadAllLines(Path.ChangeExtension(Ppd, ".csv"), Encoding.Unicode);
			Assert.Equal(new[] { "False", "False", "False", "True", "False" }, csv.Skip(2).Select(line => line.Split(';')[5]));
		}

		[Fact]
		public void J12_AFileEndingWithAnEmptyBlockIsLoaded()
		{
			recorder.StartRecording();
			Steps(10);
			recorder.StopRecording();
			Assert.Equal(new[] { 10, 0 }, Blocks(Ppd));

			System.Threading.Tasks.Task load = System.Threading.Tasks.Task.Run(() => recorder.OnSelectFile(Ppd));

			Assert.True(load.Wait(5000));
			Assert.True(recorder.replay.playerUI.visible);
			// The replay starts at the first sample.
			Assert.Equal(0.2f, user.footPosition.z, 2);
		}
	}
}
