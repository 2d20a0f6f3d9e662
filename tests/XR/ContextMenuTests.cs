using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job Q (utilities): a context menu under a button opens on a left click of the button and
	/// closes on a click elsewhere.
	/// </summary>
	public class ContextMenuTests
	{
		[Fact]
		public void AClickOnTheButtonOpensItsMenuAndAClickElsewhereClosesIt()
		{
			var scene = World.Start(XRUser.Classic, assist: true);
			var button = new GameObject("File", typeof(RectTransform), typeof(Button), typeof(EventTrigger));
			button.transform.SetParent(scene.ui.transform, false);
			var menu = new GameObject("FileMenu", typeof(RectTransform), typeof(CanvasGroup), typeof(UIContextMenu));
			menu.transform.SetParent(button.transform, false);
			PlayerLoop.Step(2);
			Assert.False(menu.activeSelf);

			UIInput.Click(button);
			PlayerLoop.Step(30);
			Assert.Same(menu.GetComponent<UIContextMenu>(), UIContextMenu.focusedMenu);
			Assert.True(menu.activeSelf);
			Assert.True(menu.GetComponent<CanvasGroup>().alpha > 0.5f);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step();
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(60);

			Assert.Null(UIContextMenu.focusedMenu);
			Assert.False(menu.activeSelf);
		}
	}
}
