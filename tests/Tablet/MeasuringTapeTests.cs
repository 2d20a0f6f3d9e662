/*
 * Builds a tablet, a measuring tape at Place and walls 2 m in front and behind, then drives the
 * tape with aim, trigger and grip inputs. Measures are Ruler objects in the tape's private _rulers
 * list. rulersCount also counts one open, unfinished ruler waiting for the next measure, so a
 * single finished measure gives a count of 2. The popup, reached through the tablet's top UIs,
 * switches between laser and point-to-point modes and deletes measures. The tests read ruler
 * states and pointer positions to check distances, deletions, moving a point and putting the tape
 * back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job A1: the measuring tape, taken with the grip, measures with its laser from a wall to
	/// the facing one, or from point to point; the grip pointed at nothing puts it back. The
	/// user stands between two walls, 2 m before and behind the feet.
	/// </summary>
	public class MeasuringTapeTests
	{
		/// <summary>
		/// Where the tape rests; putting it back returns it exactly here.
		/// </summary>
		static readonly Vector3 Place = new Vector3(0.3f, 1.5f, 0.6f);

		static DeviceMeasuringTape Tape(out TabletScene tablet)
		{
			TabletScene.Start();
			tablet = new TabletScene(new Vector3(-1, 1, 1));
			DeviceMeasuringTape tape = Tools.MeasuringTape(tablet, Place);
			// 3.90 m between the inner faces.
			Tools.Wall("Front", 2);
			Tools.Wall("Back", -2);
			PlayerLoop.Step();
			return tape;
		}

		/// <summary>
		/// Reads the tape's private ruler list by its field name.
		/// </summary>
		static List<Ruler> Rulers(DeviceMeasuringTape tape)
		{
			return TabletScene.Get<List<Ruler>>(tape, "_rulers");
		}

		[Fact]
		public void A1_TheLaserMeasuresFromAWallToTheFacingOneAndTwoPointsMeasureTheirDistance()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			var popup = tablet.topUIs.GetPopup<TabletMeasuringTapePopup>();

			Tools.Take(tape);
			Assert.Same(tape, TabletScene.user.rightDevice);
			Assert.True(popup.gameObject.activeSelf);
			// Taking the tape shows its popup with the laser mode on and one open ruler ready.
			Assert.True(popup.laserSlider.value);
			Assert.Equal(1, tape.rulersCount);

			// Aimed at the front wall at z = 1.95, the laser runs to the back wall, 3.90 m away,
			// and the label shows metres with two decimals.
			TabletScene.Aim(new Vector3(0.2f, 1.5f, 1.95f));
			TabletScene.Trigger();
			Ruler laser = Rulers(tape)[0];
			Assert.Equal(Ruler.State.Finished, laser.state);
			Assert.Equal(3.9f, Vector3.Distance(laser.pointer01Position, laser.pointer02Position), 2);
			Assert.Equal("3.90m", Tools.Label(laser));
			Assert.Equal(2, tape.rulersCount);

			// A null pointer event is enough to flip the slider; turning on point-to-point mode
			// turns the laser slider off.
			popup.p2pSlider.OnPointerDown(null);
			Assert.Equal(DeviceMeasuringTape.DisplayType.P2P, tape.type);
			Assert.False(popup.laserSlider.value);
			// The first point straight ahead of the eyes, the second half a metre to its right.
			TabletScene.Aim(new Vector3(0, 1.8f, 1.95f));
			TabletScene.Trigger();
			TabletScene.Aim(new Vector3(0.5f, 1.8f, 1.95f));
			TabletScene.Trigger();
			Ruler p2p = Rulers(tape)[1];
			Assert.Equal(Ruler.State.Finished, p2p.state);
			// The two points are 0.5 m apart along x, and the label shows that distance as 50cm.
			Assert.Equal(0.5f, Vector3.Distance(p2p.pointer01Position, p2p.pointer02Position), 2);
			Assert.Equal("50cm", Tools.Label(p2p));
			Assert.Equal(3, tape.rulersCount);
		}

		[Fact]
		public void TheGripPointedAtNothingPutsTheTapeBackAndDropsItsMeasures()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			Tools.Take(tape);
			TabletScene.Aim(new Vector3(0.2f, 1.5f, 1.95f));
			TabletScene.Trigger();

			// Per the test name, this aim points at nothing. The grip there returns the tape to
			// Place, re-enables its collider, drops every ruler and hides the top UIs.
			TabletScene.Aim(new Vector3(1.5f, 1.8f, 1.95f));
			TabletScene.Press(2);

			Assert.NotSame(tape, TabletScene.user.rightDevice);
			Assert.Equal(Place, tape.transform.position);
			Assert.True(tape.GetComponent<Collider>().enabled);
			Assert.Equal(0, tape.rulersCount);
			Assert.False(tablet.topUIs.gameObject.activeSelf);
		}

		/// <summary>
		/// Takes one laser measure from the front wall at height 1.5 and the given x.
		/// </summary>
		static void MeasureWithTheLaser(float x)
		{
			TabletScene.Aim(new Vector3(x, 1.5f, 1.95f));
			TabletScene.Trigger();
		}

		[Fact]
		public void TheLaserAtAWallWithNothingFacingItMeasuresNothing()
		{
			// Only the front wall exists here, so nothing faces the laser.
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(-1, 1, 1));
			DeviceMeasuringTape tape = Tools.MeasuringTape(tablet, Place);
			Tools.Wall("Front", 2);
			PlayerLoop.Step();
			Tools.Take(tape);

			MeasureWithTheLaser(0.2f);

			Ruler laser = Rulers(tape)[0];
			Assert.NotEqual(Ruler.State.Finished, laser.state);
			// The ruler stays open and no new one is added.
			Assert.Equal(1, tape.rulersCount);
			// The red laser goes 50 m along the wall's normal.
			Assert.Equal(-48.05f, laser.pointer02Position.z, 2);
		}

		[Fact]
		public void AGripOnAPointOfAMeasureDeletesThatMeasureAndKeepsTheTape()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			Tools.Take(tape);
			MeasureWithTheLaser(0.2f);
			MeasureWithTheLaser(-0.4f);
			Ruler first = Rulers(tape)[0];

			// Gripping on the first ruler's first point deletes that ruler only. The tape stays in
			// hand, and the ruler left first has ID 0.
			TabletScene.Aim(first.pointer01Position);
			TabletScene.Press(2);

			Assert.Same(tape, TabletScene.user.rightDevice);
			Assert.Equal(2, tape.rulersCount);
			Assert.DoesNotContain(first, Rulers(tape));
			Assert.Equal(0, Rulers(tape)[0].ID);
		}

		[Fact]
		public void ThePopupDeletesTheLastMeasureThenAllOfThem()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			var popup = tablet.topUIs.GetPopup<TabletMeasuringTapePopup>();
			Tools.Take(tape);
			// With no finished measure yet, delete-all is disabled.
			Assert.False(popup.deleteAllMeasuresButton.interactable);
			MeasureWithTheLaser(0.2f);
			MeasureWithTheLaser(-0.4f);
			Assert.True(popup.deleteLastMeasureButton.interactable);
			Ruler first = Rulers(tape)[0];

			// Delete last removes the second measure and keeps the first. Delete all then leaves
			// only a fresh open ruler and disables both buttons.
			popup.OnClickDeleteLast();
			Assert.Equal(2, tape.rulersCount);
			Assert.Same(first, Rulers(tape)[0]);
			popup.OnClickDeleteAll();

			Assert.Equal(1, tape.rulersCount);
			Assert.NotEqual(Ruler.State.Finished, Rulers(tape)[0].state);
			Assert.False(popup.deleteAllMeasuresButton.interactable);
			Assert.False(popup.deleteLastMeasureButton.interactable);
		}

		[Fact]
		public void WithKeepMeasuresTheFinishedMeasuresStayWhenTheTapeIsPutBack()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			Tools.Take(tape);
			// Turns keep-measures on through the popup's private slider.
			TabletScene.Get<UISliderButton>(tablet.topUIs.GetPopup<TabletMeasuringTapePopup>(), "_keepMeasuresSlider").OnPointerDown(null);
			MeasureWithTheLaser(0.2f);

			TabletScene.Aim(new Vector3(1.5f, 1.8f, 1.95f));
			TabletScene.Press(2);

			// Put back with keep-measures on, the finished laser measure stays and the count is 1.
			Assert.NotSame(tape, TabletScene.user.rightDevice);
			Assert.Equal(1, tape.rulersCount);
			Assert.Equal(Ruler.State.Finished, Rulers(tape)[0].state);
		}

		[Fact]
		public void TheTriggerOnAPointMovesItAndTheGripPutsItBack()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			Tools.Take(tape);
			tablet.topUIs.GetPopup<TabletMeasuringTapePopup>().p2pSlider.OnPointerDown(null);
			TabletScene.Aim(new Vector3(0, 1.8f, 1.95f));
			TabletScene.Trigger();
			TabletScene.Aim(new Vector3(0.5f, 1.8f, 1.95f));
			TabletScene.Trigger();
			Ruler ruler = Rulers(tape)[0];
			Vector3 end = ruler.pointer02Position;

			// Triggering on the end point picks it up, and it then follows the aim. A grip cancels
			// the move, returning the point to end and the ruler to Finished while the tape stays
			// in hand.
			TabletScene.Aim(end);
			TabletScene.Trigger();
			TabletScene.Aim(new Vector3(0.5f, 1.3f, 1.95f));
			Assert.Equal(Ruler.State.MovingEdit, ruler.state);
			Assert.Equal(1.3f, ruler.pointer02Position.y, 1);
			TabletScene.Press(2);

			Assert.Equal(end, ruler.pointer02Position);
			Assert.Equal(Ruler.State.Finished, ruler.state);
			Assert.Same(tape, TabletScene.user.rightDevice);
		}

		[Fact]
		public void DeleteLastWhileMovingAPointOfTheFirstMeasureDeletesTheLastMeasureAndKeepsTheMove()
		{
			TabletScene tablet;
			DeviceMeasuringTape tape = Tape(out tablet);
			var popup = tablet.topUIs.GetPopup<TabletMeasuringTapePopup>();
			Tools.Take(tape);
			popup.p2pSlider.OnPointerDown(null);
			// Two point-to-point measures, at heights 1.8 and 1.3.
			foreach (float y in new[] { 1.8f, 1.3f })
			{
				TabletScene.Aim(new Vector3(0, y, 1.95f));
				TabletScene.Trigger();
				TabletScene.Aim(new Vector3(0.5f, y, 1.95f));
				TabletScene.Trigger();
			}
			Ruler first = Rulers(tape)[0];
			// The first measure's end point is picked up for moving before delete last is clicked.
			TabletScene.Aim(first.pointer02Position);
			TabletScene.Trigger();

			// Delete last removes the second measure while the first stays in MovingEdit.
			popup.OnClickDeleteLast();

			Assert.Equal(2, tape.rulersCount);
			Assert.Same(first, Rulers(tape)[0]);
			Assert.Equal(Ruler.State.MovingEdit, first.state);
		}
	}
}
