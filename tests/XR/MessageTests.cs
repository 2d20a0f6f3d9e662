/*
 * Checks NotifyManager as a message bus: which user it holds as active while rigs are enabled and
 * disabled, and when that user's settings load. It checks on which frame, and in which pass,
 * immediate and delayed messages arrive. It also checks how StopMessage ends the delivery of a
 * single message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job M: the message bus (NotifyManager): the users it follows, immediate and delayed messages.
	/// </summary>
	public class MessageTests
	{
		/// <summary>
		/// Sends, in the Update of frame sendFrame, one message per delay given.
		/// </summary>
		class Sender : MonoBehaviour
		{
			/// <summary>
			/// The frame number, as Time.frameCount counts it, on which the messages are sent.
			/// </summary>
			public int sendFrame;
			/// <summary>
			/// Each delay is also sent as the message's first parameter, so a listener can tell the
			/// messages apart.
			/// </summary>
			public int[] delays;

			void Update()
			{
				if (Time.frameCount == sendFrame)
				{
					foreach (int delay in delays)
					{
						NotifyManager.SendDelayedMessage(this, "test", delay, delay);
					}
				}
			}
		}

		[Fact]
		public void AUserBecomesTheActiveUserWhenItsRigIsEnabledAndLoadsItsSettingsInTheNextLateUpdate()
		{
			var scene = World.Start(XRUser.Classic);
			var loaded = new List<int>();
			var vive = scene.vive.GetComponent<ViveUser>();
			PlayerLoop.Step(2);

			scene.classic.SetActive(false);
			// Disabling the only active rig must leave no active user.
			Assert.Null(NotifyManager.instance.activeUser);

			scene.vive.SetActive(true);
			vive.OnLoadSettings += (user, settings, app) => loaded.Add(Time.frameCount);
			Assert.Same(vive, NotifyManager.instance.activeUser);
			Assert.Empty(loaded);
			PlayerLoop.Step(2);

			// Loading waits for the LateUpdate of frame 3; it does not happen when the rig is
			// enabled.
			Assert.Equal(new[] { 3 }, loaded);
		}

		[Fact]
		public void AUserThatIsNotTheActiveOneLeavingChangesNothing()
		{
			var scene = World.Start(XRUser.Classic);
			PlayerLoop.Step(2);

			scene.rift.SetActive(true);
			scene.classic.SetActive(false);

			// Rift is enabled before Classic is disabled, so Rift must remain the active user.
			Assert.Same(scene.rift.GetComponent<RiftUser>(), NotifyManager.instance.activeUser);
		}

		[Fact]
		public void DelayedMessagesArriveInTheirUpdateOrLateUpdate()
		{
			World.Start(XRUser.Classic);
			var received = new List<string>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) =>
			{
				if (message == "test") received.Add(string.Format("{0}@{1}", parameters[0], Time.frameCount));
			};
			var sender = new GameObject("Sender").AddComponent<Sender>();
			sender.sendFrame = 3;
			sender.delays = new[] { Message.NEXT_UPDATE, Message.LATE_UPDATE, Message.NEXT_LATE_UPDATE, 1000, Message.IMMEDIATE };

			PlayerLoop.Step(3);
			// All are sent in frame 3. IMMEDIATE (0) arrives at once and LATE_UPDATE (-2) in that
			// frame's LateUpdate, while NEXT_UPDATE (-1) and NEXT_LATE_UPDATE (-3) arrive in frame
			// 4.
			Assert.Equal(new[] { "0@3", "-2@3" }, received);
			PlayerLoop.Step(1);
			Assert.Equal(new[] { "0@3", "-2@3", "-1@4", "-3@4" }, received);
			PlayerLoop.Step(48);
			Assert.Equal(4, received.Count);
			PlayerLoop.Step(1);
			// The 1000 delay arrives in frame 53, 50 frames after it was sent, which matches
			// frames of 20 ms each.
			Assert.Equal("1000@53", received[4]);
		}

		[Fact]
		public void StopMessageKeepsTheMessageFromTheLaterListeners()
		{
			World.Start(XRUser.Classic);
			var heard = new List<string>();
			NotifyManager.instance.OnMessage += (sender, message, parameters) => { heard.Add("first " + message); NotifyManager.StopMessage(sender); };
			NotifyManager.instance.OnMessage += (sender, message, parameters) => heard.Add("second " + message);

			NotifyManager.SendMessage(null, "one");
			NotifyManager.SendMessage(null, "two");

			// Stopping inside the first listener keeps each message from the second listener, and
			// it stops only that one message, since "two" still reaches the first listener.
			Assert.Equal(new[] { "first one", "first two" }, heard);
		}
	}
}
