/*
 * Tests the two-pole tester. ActiveDDT sits in the right hand and PassiveDDT is its probe; each
 * has a DeviceDDT, a trigger and a tip with a snapping detector. A DDTScreen with eight lamps
 * shows the voltage range, and an AudioManager plays the beep. Scene builds all of this as the
 * scene World.New loads before the player wakes, and Build then makes the Rig. The tests take the
 * tester with the trigger, bring each tip near a control node, and check which lamps light,
 * whether the beep loops, and which messages are sent.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.ElectricalSystem;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D7: the two-pole tester (DDT): taken in both hands, its tips snap to control nodes and its
	/// screen lights the lamps of the voltage between them, with a beep.
	/// </summary>
	public class TesterTests
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so these fields hold only the
		/// current test's objects.
		/// </summary>
		private ActiveDDT tester;
		private PassiveDDT probe;
		private DDTScreen screen;
		private AudioManager audio;
		private Rig rig;

		/// <summary>
		/// The application with the CAVE user, its scene holding the tester with its probe, its
		/// screen and the AudioManager (the tester learns the user when the user arrives).
		/// </summary>
		private void Build()
		{
			World.New(Scene);
			rig = Rig.Create();
		}

		private void Scene()
		{
			AudioMixer mixer = AudioMixers.Create("Master", new[] { "Master", "Master/Ambient", "Master/SFX", "Master/Voices" }, new string[0]);
			audio = new GameObject("AudioManager").AddComponent<AudioManager>();
			audio.masterAudioMixer = mixer;
			GameObject handle = World.Box("Tester", new Vector3(0, 1.2f, 1));
			// Half adds the Trigger child before ActiveDDT is added, so the Find below succeeds.
			GameObject tip = Half(handle);
			tester = handle.AddComponent<ActiveDDT>();
			tester.tip = tip.transform;
			tester.snappingDetector = tip.transform.GetChild(0);
			tester.trigger = handle.transform.Find("Trigger");
			// The probe is a child 10 cm to the right of the handle, so until it is taken it stays
			// on the tester, as the last test checks.
			GameObject end = World.Box("Probe", new Vector3(0.1f, 0, 0), handle.transform);
			tip = Half(end);
			probe = end.AddComponent<PassiveDDT>();
			probe.tip = tip.transform;
			probe.snappingDetector = tip.transform.GetChild(0);
			probe.trigger = end.transform.Find("Trigger");

			var display = new GameObject("Screen");
			// The screen stays inactive until all its references are set, so it wakes with them in
			// place.
			display.SetActive(false);
			screen = display.AddComponent<DDTScreen>();
			screen.activeDDT = tester;
			screen.passiveDDT = probe;
			// A mono clip of 4410 samples at 44100 Hz, which is a tenth of a second.
			screen.dDT_Bip = AudioClip.Create("bip", 4410, 1, 44100, false);
			Text[] lamps = new Text[8];
			for (int i = 0; i < 8; i++)
			{
				lamps[i] = new GameObject("Lamp" + i).AddComponent<Text>();
			}
			// The lamps run from the highest range down to the lowest, in the same order the tests
			// compare colors.
			screen.t1000 = lamps[0];
			screen.t690 = lamps[1];
			screen.t400 = lamps[2];
			screen.t230 = lamps[3];
			screen.t127 = lamps[4];
			screen.t50 = lamps[5];
			screen.t24 = lamps[6];
			screen.t12 = lamps[7];
			display.SetActive(true);
		}

		/// <summary>
		/// The device, trigger and tip (20 cm ahead, with its snapping detector) of one half.
		/// </summary>
		private static GameObject Half(GameObject half)
		{
			half.AddComponent<DeviceDDT>();
			new GameObject("Trigger").transform.SetParent(half.transform, false);
			var tip = new GameObject("Tip");
			tip.transform.SetParent(half.transform, false);
			// The tip sits 20 cm ahead of its half, with the detector at the tip.
			tip.transform.localPosition = new Vector3(0, 0, 0.2f);
			new GameObject("Detector").transform.SetParent(tip.transform, false);
			return tip;
		}

		private static ElectricalNode ControlNode(string id, Vector3 position, Potential potential)
		{
			var node = new GameObject(id).AddComponent<ElectricalNode>();
			node.transform.position = position;
			node.iD = id;
			node.controlNode = true;
			node.SetNodePotential(potential);
			return node;
		}

		/// <summary>
		/// The user moves the hand of side so that detector comes 1 mm from point.
		/// </summary>
		private void Bring(Side side, Transform detector, Vector3 point)
		{
			// Moves the whole hand by the gap so the held half follows it, leaving the detector 1
			// mm off along x: for a node at (2, 1, 2), the detector ends at (2.001, 1, 2).
			rig.Hand(side).position += point + new Vector3(0.001f, 0, 0) - detector.position;
		}

		private void TakeTester()
		{
			// Pressing the trigger on the tester takes both halves, the tester in the right hand
			// and the probe in the left, as the first test checks.
			rig.Press(tester, ButtonID.TRIGGER);
			PlayerLoop.Step(15);
		}

		private bool Beeping
		{
			// The beep counts as any pooled source that is playing a looping clip.
			get { return audio.audioSourcePool.Any(s => s.isPlaying && s.loop); }
		}

		[Fact]
		public void BothTipsOnALineAndTheNeutralLightTheLampsUpTo230VAndBeep()
		{
			Build();
			ElectricalNode line = ControlNode("L1", new Vector3(2, 1, 2), Potential.Line1);
			ElectricalNode neutral = ControlNode("N", new Vector3(2.2f, 1, 2), Potential.Neutral);

			TakeTester();
			Assert.Equal(ActiveDDT.State.Handled, tester.state);
			Assert.IsType<DeviceDDT>(rig.user.rightDevice);
			Assert.IsType<DeviceDDT>(rig.user.leftDevice);
			Assert.Same(rig.Hand(Side.Left), probe.transform.parent);

			// The line node at (2, 1, 2) and the neutral node at (2.2, 1, 2) are 20 cm apart, and
			// each hand brings its own tip to one of them.
			Bring(Side.Right, tester.snappingDetector, line.transform.position);
			Bring(Side.Left, probe.snappingDetector, neutral.transform.position);
			PlayerLoop.Step(2);

			Assert.Same(line, tester.snappedNode);
			Assert.Same(neutral, probe.snappedNode);
			Assert.Equal(Potential.Line1, tester.measuredPotential);
			Assert.Contains("onMeasureDone", World.messages);
			// Line1 against Neutral is 230 V, so the lamps from 230 down light up: red for 230,
			// 127 and 50, green for 24 and 12, and grey above 230.
			Assert.Equal(new[] { Color.grey, Color.grey, Color.grey, Color.red, Color.red, Color.red, Color.green, Color.green },
				new[] { screen.t1000, screen.t690, screen.t400, screen.t230, screen.t127, screen.t50, screen.t24, screen.t12 }.Select(t => t.color));
			Assert.True(Beeping);

			// Release drops the tester and gives both hands back their default devices.
			rig.Press(Side.Right, ButtonID.Release);
			Assert.Equal(ActiveDDT.State.Dropped, tester.state);
			Assert.Same(rig.right, rig.user.rightDevice);
			Assert.Same(rig.left, rig.user.leftDevice);
		}

		[Fact]
		public void ATipPulledAwayUnsnapsUnlessTheTriggerIsHeldAndTheScreenGoesOff()
		{
			Build();
			ElectricalNode line = ControlNode("L1", new Vector3(2, 1, 2), Potential.Line1);
			ElectricalNode neutral = ControlNode("N", new Vector3(2.2f, 1, 2), Potential.Neutral);
			TakeTester();
			Bring(Side.Right, tester.snappingDetector, line.transform.position);
			Bring(Side.Left, probe.snappingDetector, neutral.transform.position);
			PlayerLoop.Step(2);

			// With the trigger held at 0.9, the tip stays snapped while the hand moves 5 cm up; at
			// 0 it unsnaps, the screen goes grey and the beep stops.
			rig.trigger = 0.9f;
			PlayerLoop.Step();
			rig.Hand(Side.Right).position += new Vector3(0, 0.05f, 0);
			PlayerLoop.Step(2);
			Assert.Same(line, tester.snappedNode);

			rig.trigger = 0;
			PlayerLoop.Step(2);
			Assert.Null(tester.snappedNode);
			Assert.Equal(Color.grey, screen.t230.color);
			Assert.Equal(Color.grey, screen.t12.color);
			Assert.False(Beeping);
		}

		[Fact]
		public void TouchingTipsSelfTestTheTesterWithEveryLamp()
		{
			Build();
			TakeTester();

			// Bringing the probe tip to the tester tip, with no node nearby, starts the self-test:
			// every lamp lights, from red at 1000 to green at 12, and they turn grey again within
			// fifteen frames.
			Bring(Side.Left, probe.tip, tester.tip.position);
			PlayerLoop.Step(2);

			Assert.True(tester.autoTesting);
			Assert.Contains("onAutoTest", World.messages);
			Assert.Equal(Color.red, screen.t1000.color);
			Assert.Equal(Color.green, screen.t12.color);
			PlayerLoop.Step(15);
			Assert.Equal(Color.grey, screen.t1000.color);
		}

		[Fact]
		public void TheTesterIsNotTakenWithAnotherDeviceInHand()
		{
			Build();
			// With a key already in the left hand, the trigger press leaves the tester dropped,
			// the right hand keeps its default device, and the probe stays on the tester.
			rig.user.Grab(Side.Left, new GameObject("Key").AddComponent<DeviceKey>().gameObject);

			TakeTester();

			Assert.Equal(ActiveDDT.State.Dropped, tester.state);
			Assert.Same(rig.right, rig.user.rightDevice);
			Assert.Same(tester.transform, probe.transform.parent);
		}
	}
}
