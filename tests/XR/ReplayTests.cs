/*
 * Tests that ReplayManager plays back a recorded run. The recorded click is raised again with no
 * extra one from a held live button, an object's local scale survives a scaled parent, and a
 * recording restarted from zero replays nothing. Tick reads the manager's private tick so that
 * listeners can stamp each action with the frame being recorded or replayed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job N: ReplayManager records every frame's input and device targets, and replays them.
	/// </summary>
	public class ReplayTests
	{
		/// <summary>
		/// The tick of the recording being made, or of the frame being replayed.
		/// </summary>
		static long Tick()
		{
			// The field is private, so it is read by name through reflection.
			return Members.Get<long>(ReplayManager.instance, "_tick");
		}

		static List<string> ClickATarget()
		{
			World.Start(XRUser.Classic);
			var actions = new List<string>();
			var target = World.Box("Target", new Vector3(0, 1.8f, 1.5f), Vector3.one, typeof(TargetDefaultEvent)).GetComponent<TargetDefaultEvent>();
			// The tick is baked into the string, so a replayed action equals the recorded one only
			// if it fires at the same tick.
			target.OnActionDown.AddListener(device => actions.Add("action at tick " + Tick()));
			InputState.mousePosition = new Vector3(960, 540, 0);
			PlayerLoop.Step(2);
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step();
			InputState.mousePosition = new Vector3(960, 20, 0);
			PlayerLoop.Step(3);
			return actions;
		}

		[Fact]
		public void TheReplayPlaysTheRecordedClickAgainWithoutInput()
		{
			var actions = ClickATarget();
			Assert.Single(actions);
			long recorded = Tick();

			ReplayManager.instance.state = ReplayManager.State.Replaying;
			InputState.SetMouseButton(0, true);
			// Replays as many frames as were recorded while the live button is held down.
			PlayerLoop.Step((int)recorded);

			// Exactly two equal entries: the replay raised the click at its recorded tick, and the
			// held button raised nothing more.
			Assert.Equal(new[] { actions[0], actions[0] }, actions);
		}

		[Fact]
		public void AnObjectUnderAScaledParentIsReplayedAtItsSize()
		{
			World.Start(XRUser.Classic);
			var parent = new GameObject("Parent");
			// The parent doubles the world scale. The replay must restore the local scale of 1,
			// not the world scale of 2.
			parent.transform.localScale = new Vector3(2, 2, 2);
			var item = new GameObject("Item", typeof(ReplayTransform));
			item.transform.SetParent(parent.transform, false);
			PlayerLoop.Step(5);

			ReplayManager.instance.state = ReplayManager.State.Replaying;
			PlayerLoop.Step(3);

			Assert.Equal(Vector3.one, item.transform.localScale);
		}

		[Fact]
		public void ARecordingRestartedFromZeroReplaysNothing()
		{
			var actions = ClickATarget();
			long recorded = Tick();

			ReplayManager.instance.RestartRecordFromZero(true, false);
			ReplayManager.instance.state = ReplayManager.State.Replaying;
			PlayerLoop.Step((int)recorded);

			// Only the action from recording remains, so the restart dropped the recorded click.
			Assert.Single(actions);
		}
	}
}
