using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job G: the assistant's (spectator's) view follows the classic user's collaborative view,
	/// and is always on with a CAVE user.
	/// </summary>
	public class AssistantTests
	{
		[Fact]
		public void TheAssistantTakesOverWhileTheUserIsInCollaborativeView()
		{
			var scene = World.Start(XRUser.Classic, assist: true);
			PlayerLoop.Step(2);
			var assistant = scene.assistant.GetComponent<CollaborativeUser>();
			var states = new List<object>();
			// Each ASSIST_VIEW_STATE_CHANGE message adds its first parameter here, so one
			// on-and-off round should leave exactly true and then false.
			NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (message == Message.ASSIST_VIEW_STATE_CHANGE) states.Add(parameters[0]); };
			Assert.False(assistant.active);

			World.activeUser.collaborativeView = true;
			PlayerLoop.Step(2);
			Assert.True(assistant.active);
			Assert.True(assistant.mainCamera.enabled);
			Assert.False(assistant.input.locked);

			World.activeUser.collaborativeView = false;
			PlayerLoop.Step(2);
			Assert.False(assistant.active);
			Assert.False(assistant.mainCamera.enabled);
			Assert.Equal(new object[] { true, false }, states);
		}

		[Fact]
		public void WithACaveUserTheAssistantIsAlwaysOn()
		{
			var scene = World.Start(XRUser.Cave, assist: true);
			PlayerLoop.Step(2);

			Assert.True(scene.assistant.GetComponent<CollaborativeUser>().active);
		}

		[Fact]
		public void TheFirstPersonViewFollowsTheUserHead()
		{
			var scene = World.Start(XRUser.Classic, assist: true);
			PlayerLoop.Step(2);
			var assistant = scene.assistant.GetComponent<CollaborativeUser>();
			World.activeUser.collaborativeView = true;

			// In the userFPS view, with the user walking forward for 50 frames, the camera's z
			// must match the head's z to one decimal place.
			assistant.view = CollaborativeUser.View.userFPS;
			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(50);

			Assert.Equal(World.activeUser.head.transform.position.z, assistant.mainCamera.transform.position.z, 1);
		}

		[Fact]
		public void AScreenshotIsWrittenAtTheEndOfTheFrame()
		{
			var scene = World.Start(XRUser.Classic, assist: true);
			PlayerLoop.Step(2);
			var assistant = scene.assistant.GetComponent<CollaborativeUser>();
			World.activeUser.collaborativeView = true;
			PlayerLoop.Step();
			string folder = World.TempFolder();

			// The file is checked only after two more frames, because it is written at the end of
			// a frame and not during the call.
			assistant.Screenshot(folder, "view");
			PlayerLoop.Step(2);

			Assert.True(File.Exists(Path.Combine(folder, "view.png")));
		}
	}
}
