/*
 * Builds a plant AreaManager with two box areas and hands it, with a path recorder, to an activity
 * manager. It then walks the player through the areas with timed steps. Finally it checks the
 * entry counts, the presence report lines, and the area data appended to the binary and CSV path
 * files. The recorder and manager are activated and the loop is stepped once before the launch,
 * which starts the recording.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J4 (time per area) with J11's part in the manager: the launch starts the path recording, the
	/// end stops it and appends each area's entry count to the path files.
	/// </summary>
	public class AreaTests : ActivityTest
	{
		[Fact]
		public void J4_J11_EntriesAndTimeInEachAreaAreCountedAndAppendedToThePath()
		{
			AreaManager plant = Areas("Usine",
				"Vestiaires", new Vector3(0, 1, 3), new Vector3(4, 2, 2),
				"Atelier", new Vector3(0, 1, 6), new Vector3(4, 2, 2));
			PlayerPath recorder = PathRecorder();
			ActivityManager manager = Manager(SettingsCanvas());
			manager.mainAreas = new[] { plant };
			manager.playerPathRecorder = recorder;
			recorder.gameObject.SetActive(true);
			manager.gameObject.SetActive(true);
			PlayerLoop.Step();

			manager.LoadActivity(-1);
			Assert.True(recorder.isRecording);
			Assert.False(recorder.canLoadReplayFile);
			// The log folder is read right after the launch and used after the end to find this
			// run's path files.
			string logFolder = logs;
			// Each box spans its centre plus or minus half its size, so z 3 is in the lockers (z 2
			// to 4), z 6 in the workshop (z 5 to 7), and z 10 in neither; the walk lockers,
			// workshop, lockers, outside gives 2 and 1 entries.
			MoveTo(new Vector3(0, 0, 3));
			Assert.Contains("player_area_changed", messages);
			PlayerLoop.Step(50);
			MoveTo(new Vector3(0, 0, 6));
			PlayerLoop.Step(60);
			MoveTo(new Vector3(0, 0, 3));
			PlayerLoop.Step(40);
			MoveTo(new Vector3(0, 0, 10));
			PlayerLoop.Step(100);
			manager.EndActivity();

			CubicArea lockers = plant.areas[0], workshop = plant.areas[1];
			Assert.Equal(2, manager.areaInCounter[lockers.hash]);
			Assert.Equal(1, manager.areaInCounter[workshop.hash]);
			string[] items = ActivityManager.GetAreaPresence().items.Select(i => i.name).ToArray();
			Assert.Contains("Nombre de fois que l'utilisateur est entré dans la zone \"<b>Vestiaires</b>\" : <b>2</b>", items);
			Assert.Contains("Temps passé dans la zone \"<b>Atelier</b>\" : <b>1 secondes</b>", items);
			Assert.Contains("Temps passé dans la zone \"<b>Vestiaires</b>\" : <b>2 secondes</b>", items);
			Assert.Contains("Temps passé dans d'autres zones : <b>2 secondes</b>", items);

			// The path files end with the entries of each area.
			Assert.False(recorder.isRecording);
			string ppd = Path.Combine(logFolder, "playerPathData.ppd");
			using (var reader = new SerializationReader(File.OpenRead(ppd)))
			{
				reader.ReadHeader();
				int count = 0, size = 0;
				// Skips the blocks of records, each a count and a record size followed by count
				// times size bytes, until a count of -1 marks their end.
				while (count != -1)
				{
					count = reader.ReadInt32();
					size = reader.ReadInt32();
					if (count > 0)
						reader.BaseStream.Position += count * size;
				}
				Assert.Equal(-1, size);
				// After the marker come one entry count and hash per area, and nothing follows
				// them.
				var pairs = Enumerable.Range(0, 2).Select(i => new { inCount = reader.ReadInt32(), hash = reader.ReadInt32() }).ToArray();
				Assert.Contains(pairs, p => p.hash == lockers.hash && p.inCount == 2);
				Assert.Contains(pairs, p => p.hash == workshop.hash && p.inCount == 1);
				Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
			}
			string[] csv = File.ReadAllLines(Path.Combine(logFolder, "playerPathData.csv"), Encoding.Unicode);
			Assert.Contains("AreaManager data", csv);
			Assert.Contains("name: Vestiaires;inCount: 2;hash: " + lockers.hash, csv);
		}
	}
}
