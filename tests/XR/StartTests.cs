/*
 * Tests that starting a scene for each user type activates only that user's rig and makes its user
 * the active one, with the expected input mapping. The right device is bound to that user, and the
 * assistant and UI screen stay hidden. With assist, the assistant and screen are shown, and the
 * assistant becomes the collaborative user while the classic user stays active. A player woken
 * without settings asks to quit and never creates NotifyManager.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job A: XRPlayer starts the rig its XRSettings name, the assistant and the UI screen.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// Each row pairs a user type with the user component and input mapping expected on its
		/// rig.
		/// </summary>
		[Theory]
		[InlineData(XRUser.Classic, typeof(ClassicUser), Mapping.KEYBOARD)]
		[InlineData(XRUser.Cave, typeof(CaveUser), Mapping.PLAYSTATION_MOVE)]
		[InlineData(XRUser.Rift, typeof(RiftUser), Mapping.RIFT_TOUCH)]
		[InlineData(XRUser.Vive, typeof(ViveUser), Mapping.VIVE)]
		public void OnlyTheChosenRigStartsAndBecomesTheActiveUser(XRUser user, System.Type userType, Mapping mapping)
		{
			var scene = World.Start(user);
			PlayerLoop.Step(2);

			var rigs = new[] { scene.classic, scene.cave, scene.rift, scene.vive };
			// Comparing the whole filtered array shows that exactly one rig is active and that it
			// is the scene's chosen one.
			Assert.Equal(new[] { scene.rig }, rigs.Where(r => r.activeSelf).ToArray());
			Assert.IsType(userType, World.activeUser);
			Assert.Same(scene.rig, ((MonoBehaviour)World.activeUser).gameObject);
			Assert.Equal(mapping, World.activeUser.input.mapping);
			// The device must point back to the same active user.
			Assert.Same(World.activeUser, World.activeUser.rightDevice.activeUser);
			Assert.False(scene.assistant.activeSelf);
			Assert.False(scene.ui.GetComponent<ZALRAZO.Unity.XR.UI.UIRoot>().screen.gameObject.activeSelf);
		}

		[Fact]
		public void WithAssistTheAssistantAndTheScreenShowAndTheAssistantIsTheCollaborativeUser()
		{
			var scene = World.Start(XRUser.Classic, assist: true);
			PlayerLoop.Step(2);

			Assert.True(scene.assistant.activeSelf);
			Assert.True(scene.ui.GetComponent<ZALRAZO.Unity.XR.UI.UIRoot>().screen.gameObject.activeSelf);
			Assert.Same(scene.assistant.GetComponent<CollaborativeUser>(), NotifyManager.instance.collaborativeUser);
			Assert.IsType<ClassicUser>(World.activeUser);
		}

		[Fact]
		public void WithoutSettingsThePlayerAsksToQuit()
		{
			// The started application is closed and the loop reset, so the player created below
			// wakes with no settings.
			World.Start(XRUser.Classic);
			Application.Quit();
			PlayerLoop.Reset();
			PlayerLoop.RunInitializers(typeof(XRPlayer).Assembly);

			var player = new GameObject("XRPlayer");
			// The component is added while inactive and starts only on activation, when the quit
			// request is expected.
			player.SetActive(false);
			player.AddComponent<XRPlayer>();
			player.SetActive(true);

			Assert.True(PlayerLoop.quitRequested);
			Assert.False(NotifyManager.isInstantiated);
		}
	}
}
