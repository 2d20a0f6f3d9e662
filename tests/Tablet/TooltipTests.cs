using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job B11: the tablet settings give each hand a tooltip (made from the pool's "Tooltip"),
	/// which shows a text at a place; as the tablet manager they turn the screen of the scene's
	/// tablet off at start.
	/// </summary>
	public class TooltipTests
	{
		static Tooltip Of(TabletSettings settings, Side side)
		{
			return (Tooltip)settings.GetTooltip(side);
		}

		[Fact]
		public void B11_EachHandHasItsTooltipThatShowsATextAtAPlace()
		{
			TabletScene.Start();
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
			PlayerLoop.Step();
			Vector3 place = new Vector3(0.5f, 1.2f, 1);

			settings.SetTooltipText("Mètre ruban", place, Side.Right);

			Tooltip right = Of(settings, Side.Right);
			Assert.Equal("__DYNAMIC_Tablet_TooltipRIGHT", right.name);
			Assert.Same(settings.transform, right.transform.parent);
			Assert.Equal("Mètre ruban", right.text);
			Assert.True(right.shown);
			Assert.Equal(place, right.anchor.position);
			Assert.False(Of(settings, Side.Left).shown);
			settings.HideTooltips();
			Assert.False(right.shown);
		}

		[Fact]
		public void ATextOfOneCharacterDoesNotShowTheTooltip()
		{
			TabletScene.Start();
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
			PlayerLoop.Step();

			settings.SetTooltipText("x", Side.Left);

			Assert.Equal("x", Of(settings, Side.Left).text);
			Assert.False(Of(settings, Side.Left).shown);
		}

		[Fact]
		public void TheTabletManagerTurnsTheScreenOfItsTabletOff()
		{
			TabletScene.Start();
			var tablet = new TabletScene(new Vector3(0, 1, 1));
			tablet.behaviour.locking.lockOnRelease = false;
			var settings = new GameObject("TabletSettings", typeof(TabletSettings)).GetComponent<TabletSettings>();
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

			Assert.False(TabletSettings.instance.isTabletManager);
			Assert.True(tablet.canvas.active);
			new GameObject("Second", typeof(TabletSettings));
			Assert.Null(GameObject.Find("Second"));
		}
	}
}
