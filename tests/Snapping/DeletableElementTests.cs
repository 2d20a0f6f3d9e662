/*
 * Drives a DeletableElement through the player loop by aiming the classic user's mouse at it and
 * holding mouse button 0 for counted frames. It then checks the hold indicator, the element's
 * collider, whether the object is destroyed and how often OnDelete fired. Element() builds the box
 * and wires a counter to OnDelete, and Progress reads the right hand's ClickDelay from its shared
 * instance.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J11: an element deleted by pointing at it with the trigger held for a second.
	/// </summary>
	public class DeletableElementTests
	{
		/// <summary>
		/// The point where the box is built and where the mouse is aimed, so every test points at
		/// the box's centre.
		/// </summary>
		static readonly Vector3 Place = new Vector3(-0.3f, 1.3f, 1.8f);

		/// <summary>
		/// Builds a 0.3 box carrying a DeletableElement at Place and counts OnDelete calls in a
		/// one-slot array. The array is handed out through out because a lambda cannot capture an
		/// out parameter, while it can capture the array the caller then reads.
		/// </summary>
		static DeletableElement Element(out int[] deleted)
		{
			var element = World.Box("Deletable", Place, Vector3.one * 0.3f, typeof(DeletableElement)).GetComponent<DeletableElement>();
			var count = new int[1];
			element.OnDelete.AddListener(tr => count[0]++);
			deleted = count;
			return element;
		}

		/// <summary>
		/// The tests read its gameObject.activeSelf to tell whether the hold indicator is showing.
		/// </summary>
		static ClickDelay Progress
		{
			get { return ClickDelayInstances.instance.GetClickDelay(Rig.user, Side.Right); }
		}

		[Fact]
		public void J11_HoldingTheTriggerOnAnElementForASecondDeletesIt()
		{
			Rig.Start();
			int[] deleted;
			DeletableElement element = Element(out deleted);
			// A frame step follows building and another follows aiming, so the box and the pointer
			// are updated before the button goes down.
			PlayerLoop.Step(2);
			Rig.Aim(Place);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(30);
			// After 30 of the 60 held frames the hold indicator is already showing.
			Assert.True(Progress.gameObject.activeSelf);
			PlayerLoop.Step(30);
			InputState.SetMouseButton(0, false);
			// Right after the 60 frames and the release, the collider is off while the element
			// still exists.
			Assert.False(element.GetComponent<Collider>().enabled);
			// Unity overloads == so that a destroyed object compares equal to null, which is what
			// the check after these 80 frames relies on.
			PlayerLoop.Step(80);

			Assert.True(element == null);
			Assert.Equal(1, deleted[0]);
		}

		[Fact]
		public void AnElementOfAnInactiveContextIsDeletedOnce()
		{
			Rig.Start();
			int[] deleted;
			DeletableElement element = Element(out deleted);
			// Sets the private _linkedContext by reflection to a fresh ContextualProps on a new
			// GameObject; OnDelete must still fire exactly once.
			typeof(DeletableElement).GetField("_linkedContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(element, new GameObject("Context").AddComponent<ContextualProps>());
			PlayerLoop.Step(2);
			Rig.Aim(Place);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(60);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(80);

			Assert.True(element == null);
			Assert.Equal(1, deleted[0]);
		}

		[Fact]
		public void LettingGoOfTheTriggerEarlyStartsTheSecondAgain()
		{
			Rig.Start();
			int[] deleted;
			DeletableElement element = Element(out deleted);
			PlayerLoop.Step(2);
			Rig.Aim(Place);
			PlayerLoop.Step(2);

			InputState.SetMouseButton(0, true);
			// The two holds of 35 frames add up to 70, more than the 60 that delete in the first
			// test. The release between them restarts the timing, so neither hold is long enough.
			PlayerLoop.Step(35);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(2);
			// Two frames after letting go, the hold indicator is hidden.
			Assert.False(Progress.gameObject.activeSelf);
			InputState.SetMouseButton(0, true);
			PlayerLoop.Step(35);
			InputState.SetMouseButton(0, false);
			PlayerLoop.Step(80);

			// The element survives with its collider on and no OnDelete call.
			Assert.True(element != null);
			Assert.True(element.GetComponent<Collider>().enabled);
			Assert.Equal(0, deleted[0]);
		}
	}
}
