/*
 * Tests the tooltips given by TabletSettings, one per hand, each placed at a point and hidden on
 * demand. A one-character text is stored but not shown. A pointed Tool shows its trimmed message
 * in a bubble above it that fades in and out. Settings given a tablet switch its screen off; with
 * no settings in the scene, the tablet gets settings that are not a manager and leave the screen
 * on. A second TabletSettings is removed as soon as it is made.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B11: the tablet settings give each hand a tooltip (made from the "Tooltip" of the
	/// application's pool), which shows a text at a place; as the tablet manager they turn the
	/// screen of the scene's tablet off at start. A pointed item shows its message in its tooltip.
	/// </summary>
	public class TooltipTests
	{
		/// <summary>
		/// GetTooltip returns another type, so it is cast to Tooltip to read its text, its anchor
		/// and its enabled flag.
		/// </summary>
		static Tooltip Of(TabletSettings settings, Side side)
		{
			return (Tooltip)settings.GetTooltip(side);
		}

		[Fact]
		public void B11_EachHandHasItsTooltipThatShowsATextAtAPlace()
		{
			TabletScene.Start();
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
			// One frame lets the settings start and make a tooltip for each hand.
			PlayerLoop.Step();
			Vector3 place = new Vector3(0.5f, 1.2f, 1);

			settings.SetTooltipText("Mètre ruban", place, Side.Right);

			Tooltip right = Of(settings, Side.Right);
			// The tooltip's name ends with the hand's side in capitals, and the tooltip is a child
			// of the settings.
			Assert.Equal("__DYNAMIC_Tablet_TooltipRIGHT", right.name);
			Assert.Same(settings.transform, right.transform.parent);
			Assert.Equal("Mètre ruban", right.text);
			Assert.True(right.enabled);
			Assert.Equal(place, right.anchor.position);
			// Only the hand that was named shows its tooltip; the left one stays off.
			Assert.False(Of(settings, Side.Left).enabled);
			settings.HideTooltips();
			Assert.False(right.enabled);
		}

		[Fact]
		public void PointingAtAToolShowsItsMessageInABubbleOverItThatFadesIn()
		{
			World.Start(XRUser.Classic);
			GameObject go = World.Box("Pince", new Vector3(0.3f, 1.5f, 2), Vector3.one * 0.2f, typeof(ReplayBehaviour));
			go.GetComponent<ReplayBehaviour>()._replayId = "_tool_pince";
			Tool tool = go.AddComponent<Tool>();
			// The message has spaces at both ends; the label shows it trimmed.
			tool.message = " Pince coupante ";
			PlayerLoop.Step();
			var bubble = (Tooltip)tool.tooltip;
			Assert.False(bubble.enabled);

			TabletScene.Aim(go.transform.position);
			Assert.Equal("Pince coupante", bubble.label.text);
			Assert.True(bubble.enabled);
			// The bubble sits at the pointed object's position plus its own offset.
			Assert.Equal(go.transform.position + bubble.offset, bubble.transform.position);
			float alpha = bubble.GetComponent<CanvasGroup>().alpha;
			// Just after the aim the bubble is partly faded in; 20 more frames bring its alpha to
			// 1.
			Assert.InRange(alpha, 0.01f, 0.99f);
			PlayerLoop.Step(20);
			Assert.Equal(1, bubble.GetComponent<CanvasGroup>().alpha);

			// Aiming at empty space for 20 frames hides the bubble and fades its alpha to 0.
			TabletScene.Aim(new Vector3(-2, 1.5f, 2), 20);
			Assert.False(bubble.enabled);
			Assert.Equal(0, bubble.GetComponent<CanvasGroup>().alpha);
		}

		[Fact]
		public void ATextOfOneCharacterDoesNotShowTheTooltip()
		{
			TabletScene.Start();
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
			PlayerLoop.Step();

			// A single character is kept as the text, but the tooltip stays disabled.
			settings.SetTooltipText("x", Side.Left);

			Assert.Equal("x", Of(settings, Side.Left).text);
			Assert.False(Of(settings, Side.Left).enabled);
		}

		[Fact]
		public void TheTabletManagerTurnsTheScreenOfItsTabletOff()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			tablet.behaviour.locking.lockOnRelease = false;
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
			// Giving the settings a tablet makes them its manager; after one frame the screen and
			// its collider are off.
			settings.tablet = tablet.device;
			PlayerLoop.Step();

			Assert.False(tablet.canvas.active);
			Assert.False(tablet.canvas.boxCollider.enabled);
		}

		[Fact]
		public void ATabletWithoutSettingsMakesSettingsThatLeaveItsScreenOn()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			tablet.behaviour.locking.lockOnRelease = false;
			PlayerLoop.Step();

			// No settings existed, so after a frame an instance exists that is not the manager,
			// and the screen stays on.
			Assert.False(TabletSettings.instance.isTabletManager);
			Assert.True(tablet.canvas.active);
			// A second TabletSettings is gone at once: Find no longer returns its object.
			new GameObject("Second", typeof(TabletSettings));
			Assert.Null(GameObject.Find("Second"));
		}
	}
}
