/*
 * Tests run the snapping scene built by the Snapping Rig, move boxes onto its table with mouse
 * aims and clicks, and read the CSV logs from the user's session log folder. They assert on
 * headers, rows and counters, and one test checks how a LogElement becomes a header and a row
 * without any scene.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.Snapping.Logs;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Jobs J14 and J19: the activity logs and complexity scores of the snapping jobs, written as
	/// CSV files in the user's session log folder.
	/// </summary>
	public class LogTests
	{
		/// <summary>
		/// The file must start with the FF FE byte-order mark; the rest is decoded as UTF-16
		/// little-endian and split on CRLF or LF. Empty entries are kept, so a final newline yields
		/// a last empty string.
		/// </summary>
		static string[] Lines(string file)
		{
			byte[] bytes = File.ReadAllBytes(file);
			Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2).ToArray());
			return Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);
		}

		/// <summary>
		/// The hand takes a box and puts it on the table.
		/// </summary>
		static GameObject MoveABox(string name)
		{
			// The box starts at (0.5, 1.5, 1.5); two frames let it enter the scene before it is
			// grabbed. The aim at (0, 1, 2) is the centre of the table's top, where the click
			// drops it.
			GameObject box = Rig.Movable(name, new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);
			Rig.Aim(new Vector3(0, 1, 2));
			PlayerLoop.Step(3);
			Rig.Click();
			PlayerLoop.Step();
			return box;
		}

		[Fact]
		public void J14_TheLogFilesHoldTheEventsAndTheComplexityOfTheSession()
		{
			Rig.Start();
			Rig.Table();
			var go = new GameObject("Button", typeof(BoxCollider), typeof(ReplayBehaviour));
			ControlButton button = go.AddComponent<ControlButton>();
			MoveABox("Box");
			Rig.Interact(button, ButtonID.trigger);

			// The files are written on demand here, into a session folder that must lie under
			// World.folder.
			Rig.options.GenerateLogFiles();

			string folder = Rig.user.GetSessionLogPath(false);
			Assert.StartsWith(World.folder, folder);
			string[] complete = Lines(Path.Combine(folder, "CompleteLog.csv"));
			Assert.Equal("CompleteLog", complete[0]);
			Assert.Contains("Category name: Door;Description Door events", complete);
			Assert.Contains(complete, l => l.EndsWith(";Pressing controlButton;"));
			Assert.Contains(complete, l => l.StartsWith("Category name: " + SnappingLogs.EVENT_NAME));
			string[] complexity = Lines(Path.Combine(folder, "ComplexityLog.csv"));
			Assert.Contains("Nombre de sélections;2", complexity);
			Assert.Contains("Nombre de manipulations;3", complexity);
			Assert.Contains("Nombre de navigations;0", complexity);
		}

		[Fact]
		public void TheHandLogWritesAnObjectsEntryWhenTheHandTakesTheNextOne()
		{
			Rig.Start();
			Rig.Table();
			MoveABox("First");
			string file = Path.Combine(Rig.user.GetSessionLogPath(false), "snappingHandsData.csv");
			// After the first move no row names First yet. Its row appears only when the hand
			// takes the next box, its first column is the hand's Side, and Second has no row until
			// a later grab.
			Assert.DoesNotContain(Lines(file), l => l.Contains(";First;"));

			MoveABox("Second");

			string[] lines = Lines(file);
			Assert.Contains(CSVParser.GetObjectHeader(typeof(SnappingHandsData)), lines);
			string entry = Assert.Single(lines, l => l.Contains(";First;"));
			Assert.Equal(Side.Right, (Side)System.Enum.Parse(typeof(Side), entry.Split(';')[0]));
			Assert.DoesNotContain(lines, l => l.Contains(";Second;"));
		}

		/// <summary>
		/// The logger starts at the first grab, two seconds into the game; the hand then carries
		/// the box a few frames, moving 10 cm.
		/// </summary>
		[Fact]
		public void TheHandLogCountsTheTimeAndFramesFromTheGrab()
		{
			Rig.Start();
			Rig.Table();
			// The 100 frames make the grab happen well after the game's start, and the 10 cm lift
			// moves the hand while it carries the box. Columns 5 and 6 of First's row are checked
			// only against loose ranges.
			PlayerLoop.Step(100);
			GameObject box = Rig.Movable("First", new Vector3(0.5f, 1.5f, 1.5f));
			PlayerLoop.Step(2);
			Rig.Grab(box);
			Rig.user.GetHand(Side.Right).transform.localPosition += Vector3.up * 0.1f;
			Rig.Aim(new Vector3(0, 1, 2));
			PlayerLoop.Step(3);
			Rig.Click();
			PlayerLoop.Step();
			MoveABox("Second");

			string file = Path.Combine(Rig.user.GetSessionLogPath(false), "snappingHandsData.csv");
			string[] entry = Assert.Single(Lines(file), l => l.Contains(";First;")).Split(';');
			Assert.InRange(float.Parse(entry[5]), 0.01f, 0.2f);
			Assert.InRange(float.Parse(entry[6]), 1f, 10f);
		}

		[Fact]
		public void J19_ALogElementIsACsvRowUnderItsNamedColumns()
		{
			PlayerLoop.Reset();
			// The row shows the column order: the first argument fills Temps, the fourth fills
			// Trame and the third the elapsed time. Add joins messages with " / ", so this gives
			// "2;5;0;first / second;", each field followed by ';'.
			var element = new LogElement(2, "first", 0, 5);
			element.Add("second");

			Assert.Equal("Temps;Trame;Temps écoulé depuis la dernière entrée;Messages de cette étape;", CSVParser.GetObjectHeader(typeof(LogElement)));
			Assert.Equal("2;5;0;first / second;", CSVParser.ParseObject(element));
		}
	}
}
