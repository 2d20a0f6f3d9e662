/*
 * Tests the classic user's pointing, where the mouse position steers the hand device's ray onto a
 * box 1.5 m ahead. Target records each event's name in a shared list, and Sequence collapses runs
 * so that the "Stay" raised on many frames counts once. The tests check the enter, stay and exit
 * order, a single action per click, that a box beyond the click distance raises nothing, and that
 * tapping Tab moves pointing from the right device to the left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job I: the hand's pointing device (DeviceDefault) and a target (TargetDefaultEvent): the
	/// classic user points with the mouse.
	/// </summary>
	public class PointingTests
	{
		/// <summary>
		/// The mouse position whose ray meets the target straight ahead.
		/// </summary>
		static readonly Vector3 Centre = new Vector3(960, 540, 0);

		static TargetDefaultEvent Target(List<string> events)
		{
			// 1.5 m in front of the eyes.
			var target = World.Box("Target", new Vector3(0, 1.8f, 1.5f), Vector3.one, typeof(TargetDefaultEvent)).GetComponent<TargetDefaultEvent>();
			target.OnEnter.AddListener(() => events.Add("Enter"));
			target.OnStay.AddListener(() => events.Add("Stay"));
			target.OnExit.AddListener(() => events.Add("Exit"));
			target.OnActionDown.AddListener(device => events.Add("action"));
			return target;
		}

		/// <summary>
		/// The events, each run of one event counted once.
		/// </summary>
		static string[] Sequence(List<string> events)
		{
			// Only adjacent repeats merge. For example, Enter, Stay, Stay, Exit gives Enter, Stay,
			// Exit, while Enter, Stay, Exit, Enter keeps all four.
			return events.Where((e, i) => i == 0 || events[i - 1] != e).ToArray();
		}

		[Fact]
		public void TheMouseRayEntersStaysInAndExitsATarget()
		{
			World.Start(XRUser.Classic);
			var events = new List<string>();
			var target = Target(events);

			InputState.mousePosition = Centre;
			PlayerLoop.Step(3);
			var device = (DeviceDefault)World.activeUser.rightDevice;
			Assert.Same(target, device.target);
			Assert.Contains(target, device.activeTargets);
			// Moving the mouse towards the bottom edge takes the ray off the box, so the device
			// loses its target and Exit follows.
			InputState.mousePosition = new Vector3(960, 20, 0);
			PlayerLoop.Step(2);

			Assert.Null(device.target);
			Assert.Equal(new[] { "Enter", "Stay", "Exit" }, Sequence(events));
		}

		[Fact]
		public void AClickOnTheTargetInteracts()
		{
			World.Start(XRUser.Classic);
			var events = new List<string>();
			Target(events);
			InputState.mousePosition = Centre;
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(2);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(2);

			// The button is held for two frames but gives exactly one action, so the action fires
			// on the press and not on each held frame.
			Assert.Equal(1, events.FindAll(e => e == "action").Count);
		}

		[Fact]
		public void ATargetBeyondTheClickDistanceIsNotPointed()
		{
			World.Start(XRUser.Classic);
			var events = new List<string>();
			var target = Target(events);
			// At z = 4 the box lies beyond the click distance. The test expects no target and not
			// even Enter.
			target.transform.position = new Vector3(0, 1.8f, 4);
			InputState.mousePosition = Centre;
			PlayerLoop.Step(3);

			Assert.Null(((DeviceDefault)World.activeUser.rightDevice).target);
			Assert.Empty(events);
		}

		[Fact]
		public void OnlyTheDeviceOfAnActiveHandPoints()
		{
			World.Start(XRUser.Classic);
			var events = new List<string>();
			var target = Target(events);
			InputState.mousePosition = Centre;
			PlayerLoop.Step(2);
			// After the tap, the right device exits and the left one enters, which is why the
			// expected sequence starts again with Enter, Stay.
			World.Tap(KeyCode.Tab);
			PlayerLoop.Step(2);

			Assert.Null(((DeviceDefault)World.activeUser.rightDevice).target);
			Assert.Same(target, ((DeviceDefault)World.activeUser.leftDevice).target);
			Assert.Equal(new[] { "Enter", "Stay", "Exit", "Enter", "Stay" }, Sequence(events));
		}
	}
}
