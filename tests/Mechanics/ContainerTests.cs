/*
 * Tests for tools with their containers, driven by a rig's right hand pressing triggers or by
 * direct calls. A tool picks its container on the first step. Trigger 1 stores it, opens a toolbox
 * or takes a tool out, and trigger 2 removes a tool or lets go of a held one. The tests count the
 * "added" and "removed" messages in World.messages. A safety box holds equipment in a slot and
 * swaps its material and a worn object while it is equipped. The flags on the toolbox and the tool
 * change which of these moves are allowed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D3 and D9: tools stored in a toolbox, equipment put in a safety box and worn, as the user's
	/// pointing hand does it.
	/// </summary>
	public class ContainerTests
	{
		/// <summary>
		/// Where every tool is created; a tool that settles is checked against it to show it
		/// returned to where it started.
		/// </summary>
		private static readonly Vector3 ToolPlace = new Vector3(1, 0.8f, 1);

		private static Tool NewTool(string name, Tool.Type type)
		{
			var tool = World.Box(name, ToolPlace).AddComponent<Tool>();
			tool.type = type;
			return tool;
		}

		private static int Count(string message)
		{
			return World.messages.Count(m => m == message);
		}

		[Fact]
		public void ADeviceIsStoredSettledFromTheOpenToolboxTakenOutAndPutBack()
		{
			World.New();
			Rig rig = Rig.Create();
			var toolbox = World.Box("Toolbox", new Vector3(0, 0.5f, 1)).AddComponent<Toolbox>();
			Tool tool = NewTool("Wrench", Tool.Type.Device);
			// One step lets the tool find its container.
			PlayerLoop.Step();
			Assert.Same(toolbox, tool.container);

			// Stored in the closed box, the tool hangs under "Anchor" under "MainAnchor" and
			// reaches the box's position within 30 steps.
			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Stored, tool.state);
			Assert.Equal(1, Count("added"));
			Assert.Equal("Anchor", tool.transform.parent.name);
			Assert.Equal("MainAnchor", tool.transform.parent.parent.name);
			PlayerLoop.Step(30);
			Assert.True(Vector3.Distance(toolbox.transform.position, tool.transform.position) < 1e-3f);

			// Opening takes 60 steps; once open, the stored tool sits more than 1.9 m from the
			// box.
			rig.Press(toolbox, ButtonID.TRIGGER_1);
			Assert.Equal(Toolbox.State.Opening, toolbox.state);
			PlayerLoop.Step(60);
			Assert.Equal(Toolbox.State.Open, toolbox.state);
			Assert.True(Vector3.Distance(toolbox.transform.position, tool.transform.position) > 1.9f);

			// Trigger 2 removes it; after 100 steps it is settled, unparented and back at
			// ToolPlace.
			rig.Press(tool, ButtonID.TRIGGER_2);
			Assert.Equal(1, Count("removed"));
			PlayerLoop.Step(100);
			Assert.Equal(Tool.State.Settled, tool.state);
			Assert.Null(tool.transform.parent);
			Assert.True(Vector3.Distance(ToolPlace, tool.transform.position) < 1e-3f);

			// Stored again, it pops up out of the open box, where the user takes it.
			rig.Press(tool, ButtonID.TRIGGER_1);
			// Stored again in the open box, it is taken by the next press straight into the right
			// hand: the second "removed".
			PlayerLoop.Step(80);
			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Handled, tool.state);
			Assert.Equal(2, Count("removed"));
			Assert.Same(rig.Hand(Side.Right), tool.transform.parent);

			// Letting go stores it again. The "added" count is 3: the first store, the second
			// store and this one.
			rig.Press(Side.Right, ButtonID.TRIGGER_2);
			Assert.Equal(Tool.State.Stored, tool.state);
			Assert.Equal(3, Count("added"));
			PlayerLoop.Step(80);

			// Closing brings the stored tool back to the box's position.
			rig.Press(toolbox, ButtonID.TRIGGER_1);
			Assert.Equal(Toolbox.State.Closing, toolbox.state);
			PlayerLoop.Step(60);
			Assert.Equal(Toolbox.State.Closed, toolbox.state);
			Assert.True(Vector3.Distance(toolbox.transform.position, tool.transform.position) < 1e-3f);
		}

		[Fact]
		public void AToolTakenFromTheClosedToolboxLeavesItClosedWithTheOthersInside()
		{
			World.New();
			var toolbox = World.Box("Toolbox", new Vector3(0, 0.5f, 1)).AddComponent<Toolbox>();
			Tool wrench = NewTool("Wrench", Tool.Type.Device), pliers = NewTool("Pliers", Tool.Type.Device);
			PlayerLoop.Step();
			// Both tools are stored directly; taking the wrench out leaves the box closed and the
			// pliers still at its position.
			Assert.True(wrench.Store() && pliers.Store());
			PlayerLoop.Step(60);

			Assert.True(wrench.Settle());
			PlayerLoop.Step(60);

			Assert.Equal(Toolbox.State.Closed, toolbox.state);
			Assert.True(Vector3.Distance(toolbox.transform.position, pliers.transform.position) < 1e-3f);
		}

		[Fact]
		public void EquipmentGoesToItsSlotIsWornInTheInventoryAndTakenOff()
		{
			World.New();
			Rig rig = Rig.Create();
			// The pool supplies the "matActive" material that equipped equipment shows.
			var active = new Material(Shader.Find("Standard")) { name = "matActive" };
			new GameObject("Materials").AddComponent<MaterialPool>().items.Add(active);
			var box = World.Box("SafetyBox", new Vector3(0, 0.5f, 1)).AddComponent<SafetyBox>();
			var slot = new GameObject("Slot").AddComponent<SafetyBoxSlot>();
			slot.transform.SetParent(box.transform, false);
			slot.transform.localPosition = new Vector3(0, 0.2f, 0);
			Tool helmet = NewTool("Helmet", Tool.Type.Equipement);
			helmet.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			var renderer = helmet.gameObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "yellow" } };
			var worn = new GameObject("Helmet worn");
			worn.transform.SetParent(rig.user.head.transform, false);
			helmet.gameObject.AddComponent<ReplaceAnimation>().replacer = worn;
			// The slot is given the helmet, so storing puts the helmet under this slot.
			slot.reference = helmet.gameObject;
			PlayerLoop.Step();
			Assert.Same(box, helmet.container);
			// The helmet's own material, to check it is restored after takeoff.
			Material own = renderer.sharedMaterials[0];

			rig.Press(helmet, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Stored, helmet.state);
			Assert.Same(slot.transform, helmet.transform.parent);
			PlayerLoop.Step(60);
			Assert.True(helmet.transform.localPosition.magnitude < 1e-3f);

			// Equipping adds the helmet to the inventory, swaps its material and puts a
			// "Helmet(Animation)" copy in the right hand. After 230 steps the worn object is shown
			// and the helmet is hidden.
			rig.Press(helmet, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Equipped, helmet.state);
			Assert.Contains(helmet.gameObject, rig.user.inventory.items);
			Assert.Same(active, renderer.sharedMaterials[0]);
			Assert.Contains(rig.Hand(Side.Right).Cast<Transform>(), t => t.name == "Helmet(Animation)");
			PlayerLoop.Step(230);
			Assert.True(worn.activeSelf);
			Assert.False(helmet.gameObject.activeSelf);

			// Takeoff reverses every one of those changes. After 160 steps no animation copy is
			// left in the hand or in the helmet's parent. A second Takeoff returns false.
			Assert.True(helmet.Takeoff(Side.Right, rig.user));
			Assert.Equal(Tool.State.Stored, helmet.state);
			Assert.DoesNotContain(helmet.gameObject, rig.user.inventory.items);
			Assert.Same(own, renderer.sharedMaterials[0]);
			Assert.False(worn.activeSelf);
			Assert.True(helmet.gameObject.activeSelf);
			PlayerLoop.Step(160);
			Assert.DoesNotContain(rig.Hand(Side.Right).Cast<Transform>(), t => t.name == "Helmet(Animation)");
			Assert.DoesNotContain(helmet.transform.parent.Cast<Transform>(), t => t.name == "Helmet(Animation)");

			Assert.False(helmet.Takeoff(Side.Right, rig.user));
		}

		[Fact]
		public void EquipmentWithNothingRenderedIsWornAtOnce()
		{
			World.New();
			Rig rig = Rig.Create();
			Tool gloves = NewTool("Gloves", Tool.Type.Equipement);
			var worn = new GameObject("Gloves worn");
			gloves.gameObject.AddComponent<ReplaceAnimation>().replacer = worn;
			PlayerLoop.Step();

			// With no renderer, equipping completes in the same call, without waiting.
			Assert.True(gloves.Equip(Side.Right, rig.user));

			Assert.Equal(Tool.State.Equipped, gloves.state);
			Assert.True(worn.activeSelf);
			Assert.False(gloves.gameObject.activeSelf);
		}

		[Fact]
		public void EachToolTakesTheNearestEnabledContainerOfItsKind()
		{
			World.New();
			// The nearer toolbox is disabled, so the device takes the far one at z 4, not the
			// nearer safety box of the other kind. The raised equipment takes the safety box.
			World.Box("Near", new Vector3(1, 0.8f, 1.5f)).AddComponent<Toolbox>().enabled = false;
			var far = World.Box("Far", new Vector3(1, 0.8f, 4)).AddComponent<Toolbox>();
			var box = World.Box("SafetyBox", new Vector3(1, 0.8f, 2)).AddComponent<SafetyBox>();
			Tool device = NewTool("Wrench", Tool.Type.Device);
			Tool equipment = NewTool("Gloves", Tool.Type.Equipement);
			equipment.transform.position = new Vector3(1, 1.5f, 1);
			PlayerLoop.Step();

			Assert.Same(far, device.container);
			Assert.Same(box, equipment.container);
		}

		[Fact]
		public void AToolIsNotStoredWithoutAContainerOrOneClosedToFillingAndNotTakenFromOneClosedToEmptying()
		{
			World.New();
			Rig rig = Rig.Create();
			Tool tool = NewTool("Wrench", Tool.Type.Device);
			PlayerLoop.Step();
			// Without a container the press leaves the tool settled.
			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.Null(tool.container);
			Assert.Equal(Tool.State.Settled, tool.state);

			var toolbox = World.Box("Toolbox", new Vector3(0, 0.5f, 1)).AddComponent<Toolbox>();
			toolbox.allowFilling = false;
			PlayerLoop.Step();
			// The container is set by hand because the toolbox appears after the tool's first
			// step. With filling off, storing is refused and Remove returns false.
			tool.container = toolbox;
			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Settled, tool.state);
			Assert.False(toolbox.Remove(tool));

			toolbox.allowFilling = true;
			// With emptying off, the tool stores, and a second Add of it returns false. Once the
			// box is open, neither trigger takes it out, so there is one "added" and no "removed".
			toolbox.allowEmptying = false;
			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.False(toolbox.Add(tool));
			rig.Press(toolbox, ButtonID.TRIGGER_1);
			PlayerLoop.Step(60);
			rig.Press(tool, ButtonID.TRIGGER_1);
			rig.Press(tool, ButtonID.TRIGGER_2);
			Assert.Equal(Tool.State.Stored, tool.state);
			Assert.NotSame(rig.Hand(Side.Right), tool.transform.parent);
			Assert.Equal(1, Count("added"));
			Assert.Equal(0, Count("removed"));
		}

		[Fact]
		public void AToolBypassingItsContainerIsGrabbedAtOnceAndGlidesBackWhenLetGo()
		{
			World.New();
			Rig rig = Rig.Create();
			World.Box("Toolbox", new Vector3(0, 0.5f, 1)).AddComponent<Toolbox>();
			Tool tool = NewTool("Wrench", Tool.Type.Device);
			// Bypassing the container, trigger 1 puts the tool straight in the hand. Let go, it
			// glides back to ToolPlace within 60 steps and is never added.
			tool.bypassContainer = true;
			PlayerLoop.Step();

			rig.Press(tool, ButtonID.TRIGGER_1);
			Assert.Equal(Tool.State.Handled, tool.state);
			Assert.Same(rig.Hand(Side.Right), tool.transform.parent);
			rig.Press(Side.Right, ButtonID.TRIGGER_2);
			PlayerLoop.Step(60);

			Assert.Equal(Tool.State.Settled, tool.state);
			Assert.True(Vector3.Distance(ToolPlace, tool.transform.position) < 1e-3f);
			Assert.Equal(0, Count("added"));
		}

		[Fact]
		public void AToolWhoseGrabIsRefusedCanStillBeTakenInHand()
		{
			World.New();
			Rig rig = Rig.Create();
			Tool tool = NewTool("Wrench", Tool.Type.Device);
			tool.bypassContainer = true;
			PlayerLoop.Step();

			// No hand of the user is on side Any, so the user gives no device back.
			tool.Grab(Side.Any, rig.user);
			// The refused grab leaves it settled, and the next press still takes it.
			Assert.Equal(Tool.State.Settled, tool.state);
			rig.Press(tool, ButtonID.TRIGGER_1);

			Assert.Equal(Tool.State.Handled, tool.state);
			Assert.Same(rig.Hand(Side.Right), tool.transform.parent);
		}

		[Fact]
		public void EquipmentWithoutASlotIsStoredWhereItLies()
		{
			World.New();
			Rig rig = Rig.Create();
			var box = World.Box("SafetyBox", new Vector3(0, 0.5f, 1)).AddComponent<SafetyBox>();
			// The slot has no reference, so the gloves are stored but stay unparented at
			// ToolPlace.
			new GameObject("Slot").AddComponent<SafetyBoxSlot>().transform.SetParent(box.transform);
			Tool gloves = NewTool("Gloves", Tool.Type.Equipement);
			PlayerLoop.Step();

			rig.Press(gloves, ButtonID.TRIGGER_1);
			PlayerLoop.Step(60);

			Assert.Equal(Tool.State.Stored, gloves.state);
			Assert.Null(gloves.transform.parent);
			Assert.Equal(ToolPlace, gloves.transform.position);
		}

		/// <summary>
		/// Taking a device out of the toolbox turns its collider off while it is held; letting it go
		/// stores it again, and it must still be reachable to be taken out once more.
		/// </summary>
		[Fact]
		public void AToolPutBackByLettingGoCanBeTakenOutAgain()
		{
			World.New();
			Rig rig = Rig.Create();
			var toolbox = World.Box("Toolbox", new Vector3(0, 0.5f, 1)).AddComponent<Toolbox>();
			Tool tool = NewTool("Wrench", Tool.Type.Device);
			PlayerLoop.Step();
			// Store, open, take out, let go and wait: the tool is stored again.
			rig.Press(tool, ButtonID.TRIGGER_1);
			rig.Press(toolbox, ButtonID.TRIGGER_1);
			PlayerLoop.Step(60);
			rig.Press(tool, ButtonID.TRIGGER_1);
			rig.Press(Side.Right, ButtonID.TRIGGER_2);
			PlayerLoop.Step(80);
			Assert.Equal(Tool.State.Stored, tool.state);

			rig.Press(tool, ButtonID.TRIGGER_1);

			Assert.Equal(Tool.State.Handled, tool.state);
		}
	}
}
