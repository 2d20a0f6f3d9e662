/*
 * Checks what happens when a movable snapping object is removed, and checks that the save-state
 * file reads back what was written. Each scene test starts the rig, builds its objects, and runs a
 * set number of player-loop frames before acting, so that setup has happened first. An object that
 * the scene-start callback did not return is destroyed outright and dropped from the replay
 * manager. An object the callback did return is instead hidden, moved back to where it started and
 * listed until it is restored. The last test writes a file with two sessions and reads it back
 * through the base deserializer.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J15: objects removed from the scene (destroyed, or hidden and restored when the scene
	/// saved them) and the save-state file that records a scene's changes.
	/// </summary>
	public class SaveStateTests
	{
		[Fact]
		public void J15_AnObjectTheSceneDidNotHoldIsDestroyed()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			// The box is checked as registered only after two frames of the player loop have run.
			PlayerLoop.Step(2);
			var settings = box.GetComponent<SnappingSettings>();
			Assert.True(ReplayManager.instance.IsRegistered(settings));

			SnappingOptions.Destroy(box.GetComponent<MovingObject>());
			PlayerLoop.Step();

			// Unity's overloaded == makes a destroyed object compare equal to null, so this checks
			// destruction rather than a null reference.
			Assert.True(box == null);
			// settings still holds the managed reference, so this lookup shows that the replay
			// manager let go of it when the box was destroyed.
			Assert.False(ReplayManager.instance.IsRegistered(settings));
			// The list stays empty because the box was not among the objects returned by
			// Rig.Start, so nothing is kept for restoring.
			Assert.Empty(Rig.options.destroyedSceneSnappingObjects);
		}

		[Fact]
		public void AnObjectHoldingAnotherIsDestroyedWhileTheSceneHoldsObjects()
		{
			// The scene start returns only Placed; Box and Inner are made afterwards, so neither
			// of them counts as a scene object.
			Rig.Start(() => new[] { Rig.Movable("Placed", new Vector3(-0.5f, 1.5f, 1.5f)) });
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			GameObject inner = Rig.Movable("Inner", new Vector3(0.5f, 1.7f, 1.5f));
			// Passing true keeps Inner at its world position while it becomes a child of Box.
			inner.transform.SetParent(box.transform, true);
			PlayerLoop.Step(2);

			SnappingOptions.Destroy(box.GetComponent<MovingObject>());
			PlayerLoop.Step();

			Assert.True(box == null);
			// Inner goes too, because Unity destroys a GameObject's children along with it.
			Assert.True(inner == null);
		}

		[Fact]
		public void ASceneObjectIsHiddenAtItsStartPlaceAndRestoredOnItsMountPoint()
		{
			GameObject box = null;
			MountPoint point = null;
			// Everything built inside this callback exists before the rig starts, and the box it
			// returns becomes a scene object.
			Rig.Start(() =>
			{
				SnappingSurface table = Rig.Table();
				table.useMountPoint = true;
				// In the table's local space the mount point sits half a unit right and half a
				// unit up, with a 0.2 radius.
				point = new MountPoint { localPosition = new Vector3(0.5f, 0.5f, 0), radius = 0.2f, autoDetectDefaultTargets = true };
				table.mountPointPositions = new[] { point };
				box = Rig.Movable("Box", new Vector3(0.5f, 1.1f, 2));
				box.GetComponent<SnappingSettings>().bounds[0].useMountPoint = true;
				box.transform.SetParent(table.transform, true);
				return new[] { box };
			});
			PlayerLoop.Step(2);
			Assert.False(point.active);
			Rig.Grab(box);
			// The box is carried to the other side of the table, at x -0.5, and given three frames
			// to follow before the click drops it.
			Rig.Aim(new Vector3(-0.5f, 1, 2));
			PlayerLoop.Step(3);
			Rig.Click();
			PlayerLoop.Step();
			// The point is active after the drop; the checks below show it going back to inactive
			// on restore.
			Assert.True(point.active);

			SnappingOptions.Destroy(box.GetComponent<MovingObject>());
			PlayerLoop.Step();

			// A scene object survives removal, inactive and back at the position it was created at
			// rather than where it was dropped.
			Assert.True(box != null);
			Assert.False(box.activeSelf);
			Assert.Equal(new Vector3(0.5f, 1.1f, 2), box.transform.position);
			// There is exactly one record, and it carries the box's replayId, which ties the list
			// entry to this object.
			Assert.Equal(box.GetComponent<SnappingSettings>().replayId, Assert.Single(Rig.options.destroyedSceneSnappingObjects).replayId);
			// Restoring makes the box active again and leaves the mount point inactive, as it was
			// before the drop.
			Rig.options.RestoreDestroyedSceneObjects(true);
			Assert.True(box.activeSelf);
			Assert.False(point.active);
		}

		[Fact]
		public void ASaveStateFileReadsBackItsSessions()
		{
			// This test uses no rig because it only writes and reads a file.
			PlayerLoop.Reset();
			var file = new SaveStateFile { activityType = "Assembly", settingsName = "Line 1" };
			var session = new SaveStateSession { date = "2024-01-02", user = "Ann" };
			session.destroyedSnappingSettings.Add("_011_snappingSettings_a");
			session.destroyedSnappingSettings.Add("_011_snappingSettings_b");
			session.distributorEntries.Add(new SaveStateEntry { name = "Bolt", replayId = "@id_[3]", localPosition = new Vector3(1, 2, 3), isParentedOnSurface = true });
			session.movedSnappingSettings.Add(new SaveStateEntry { name = "Box", replayId = "_011_snappingSettings_c", worldRotation = new Vector3(0, 90, 0), isParentedToSpawnedInstance = true });
			file.sessions.Add(session);
			// A second session with only a user set checks that a sparse session survives the
			// round trip in its place.
			file.sessions.Add(new SaveStateSession { user = "Bob" });
			string path = Path.Combine(World.TempFolder(), "state" + SaveStateFile.EXTENSION);

			file.Serialize(path);
			// DeserializeBase returns the base type; IsType both checks that the concrete type is
			// SaveStateFile and casts to it.
			var back = Assert.IsType<SaveStateFile>(BaseFile.DeserializeBase(path));

			Assert.Equal("Assembly", back.activityType);
			Assert.Equal("Line 1", back.settingsName);
			// ConvertAll keeps list order, so this also checks that session order survives.
			Assert.Equal(new[] { "Ann", "Bob" }, back.sessions.ConvertAll(s => s.user));
			SaveStateSession first = back.sessions[0];
			Assert.Equal("2024-01-02", first.date);
			Assert.Equal(new[] { "_011_snappingSettings_a", "_011_snappingSettings_b" }, first.destroyedSnappingSettings);
			SaveStateEntry bolt = Assert.Single(first.distributorEntries);
			Assert.Equal(new Vector3(1, 2, 3), bolt.localPosition);
			Assert.True(bolt.isParentedOnSurface);
			// sortID is never assigned in this test, so the expected 3 here and -1 below come from
			// the entries' other data rather than from a value written in.
			Assert.Equal(3, bolt.sortID);
			SaveStateEntry moved = Assert.Single(first.movedSnappingSettings);
			Assert.Equal("Box", moved.name);
			Assert.Equal(new Vector3(0, 90, 0), moved.worldRotation);
			Assert.True(moved.isParentedToSpawnedInstance);
			Assert.Equal(-1, moved.sortID);
		}
	}
}
