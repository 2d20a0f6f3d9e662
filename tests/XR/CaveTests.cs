using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.PSMove;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job E: the CAVE user walks with its wand (WandNavigation), the MultiFacer renders the
	/// walls, and the PSMove service is absent.
	/// </summary>
	public class CaveTests
	{
		[Fact]
		public void TheWandStickWalksForward()
		{
			World.Start(XRUser.Cave);
			PlayerLoop.Step(2);

			// The axis is held at 1 for 50 frames. The feet are expected 2 m forward on z, matched
			// to one decimal, with no sideways drift.
			InputState.SetAxis("[XR]Vertical-J1", 1);
			PlayerLoop.Step(50);
			InputState.SetAxis("[XR]Vertical-J1", 0);
			PlayerLoop.Step(2);

			Assert.Equal(2, World.activeUser.footPosition.z, 1);
			Assert.Equal(0, World.activeUser.footPosition.x, 3);
		}

		[Fact]
		public void TheMultiFacerGivesEachWallItsColumnOfTheScreen()
		{
			World.Start(XRUser.Cave);
			PlayerLoop.Step(2);
			var cave = (CaveUser)World.activeUser;

			// With no multifacer.json the preset is CaveCollaborative: five columns, the first one
			// left to the assistant's view.
			var rects = cave.multiFacer.views.ConvertAll(v => v.name + " " + v.GetComponentInChildren<Camera>(true).rect.x.ToString("0.00") + " " + v.GetComponentInChildren<Camera>(true).rect.width.ToString("0.00"));
			// The four walls take the columns from 0.20 to 1.00, each 0.20 wide. They are listed
			// as Front, Left, Right, Bottom, not in screen order.
			Assert.Equal(new[] { "Front 0.40 0.20", "Left 0.20 0.20", "Right 0.60 0.20", "Bottom 0.80 0.20" }, rects);
		}

		[Fact]
		public void CalibratingTakesTheHeadHeightAsThePlayerHeight()
		{
			World.Start(XRUser.Cave);
			PlayerLoop.Step(2);
			var cave = (CaveUser)World.activeUser;

			cave.head.transform.localPosition = new Vector3(0, 1.62f, 0);
			// The height is taken from the head's local y, 1.62.
			cave.CalibratingHeight();

			Assert.Equal(1.62f, cave.height, 3);
		}

		[Fact]
		public void WithoutThePSMoveServiceNoPadIsReadAndTheFailureIsLogged()
		{
			World.Start(XRUser.Cave);
			var errors = new StringWriter();
			TextWriter stderr = Console.Error;
			// Standard error is captured to read the PSMove log and restored in finally, so later
			// tests write to the real stream even if a step throws.
			Console.SetError(errors);
			try
			{
				PlayerLoop.Step(30);
			}
			finally
			{
				Console.SetError(stderr);
			}

			var psmove = ((MonoBehaviour)World.activeUser).GetComponent<PSMoveClient>();
			Assert.NotNull(psmove);
			// With no service, the pad's detail stays null and the failure is logged instead of
			// thrown.
			Assert.Null(psmove.GetDetail(DsPadId.JOYSTICK_1));
			Assert.Contains("[PSMOVE] [EXCEPTION]Update details failed", errors.ToString());
		}
	}
}
