/*
 * Tests the scene helper components by building each one as a scene would: objects created in
 * code, fields set, and the component woken by activation or a PlayerLoop step. Several helpers
 * act at start, so the tests check what holds both before and after the first step. Poses are
 * compared with Loop.Near or Quaternion.Angle, because rotation arithmetic leaves small float
 * errors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 004's scene helpers: components a scene puts on its objects.
	/// </summary>
	public class SceneHelperTests
	{
		/// <summary>
		/// SetParent with false keeps the local values. Position and rotation are then set in world
		/// space, so the numbers given are world values whatever the parent is.
		/// </summary>
		static Transform Placed(string name, Vector3 position, Vector3 euler, Transform parent = null)
		{
			Transform t = new GameObject(name).transform;
			t.SetParent(parent, false);
			t.position = position;
			t.rotation = Quaternion.Euler(euler);
			return t;
		}

		[Fact]
		public void CopyTransformMakesTheTargetFollowTheSourceEachFrame()
		{
			Loop.Fresh();
			Transform source = Placed("Source", new Vector3(1, 2, 3), new Vector3(0, 90, 0));
			source.localScale = new Vector3(2, 2, 2);
			// The target sits under a parent that is moved to (5, 0, 0) and turned 45 degrees, so
			// the copy must produce the world pose rather than copy local values.
			Transform target = Placed("Target", Vector3.zero, Vector3.zero, Placed("Parent", new Vector3(5, 0, 0), new Vector3(0, 45, 0)));
			CopyTransform copy = new GameObject("Copy").AddComponent<CopyTransform>();
			copy.source = source;
			copy.target = target;
			// The first step starts the component. The source then moves, and the second step
			// shows the target follows it every frame, not only at start.
			PlayerLoop.Step();
			source.position = new Vector3(4, 5, 6);
			PlayerLoop.Step();

			Assert.True(Loop.Near(new Vector3(4, 5, 6), target.position));
			Assert.True(Quaternion.Angle(source.rotation, target.rotation) < 0.01f);
			Assert.Equal(new Vector3(2, 2, 2), target.localScale);
		}

		[Fact]
		public void CopyTransformCopiesOnlyTheAxesAskedAndAManualOneOnlyWhenCalled()
		{
			Loop.Fresh();
			Transform source = Placed("Source", new Vector3(1, 2, 3), new Vector3(0, 90, 0));
			Transform target = Placed("Target", new Vector3(0, 7, 0), new Vector3(0, 0, 30));
			CopyTransform copy = new GameObject("Copy").AddComponent<CopyTransform>();
			copy.source = source;
			copy.target = target;
			copy.positionY = false;
			copy.rotationZ = false;
			copy.scale = false;
			// In manual mode the loop copies nothing, so after two steps the target is still at
			// (0, 7, 0).
			copy.update = CopyTransform.UpdateRoutine.ManualUpdate;
			PlayerLoop.Step(2);
			Assert.Equal(new Vector3(0, 7, 0), target.position);

			copy.ManualUpdate();

			// X and Z come from the source's (1, 2, 3) while Y keeps its 7. For rotation, Y takes
			// the source's 90 while Z keeps its 30.
			Assert.True(Loop.Near(new Vector3(1, 7, 3), target.position));
			Assert.Equal(90f, target.eulerAngles.y, 2);
			Assert.Equal(30f, target.eulerAngles.z, 2);
		}

		[Fact]
		public void ParentToMovesTheObjectUnderItsParentAtStartKeepingItsLocalPoseNextToTheSibling()
		{
			Loop.Fresh();
			Transform shelf = Placed("Shelf", new Vector3(10, 0, 0), Vector3.zero);
			Transform first = Placed("First", Vector3.zero, Vector3.zero, shelf);
			Placed("Second", Vector3.zero, Vector3.zero, shelf);
			// Box is built asleep under Floor. It is still under Floor after SetActive, which
			// shows ParentTo acts on the first step and not on activation.
			GameObject box = Loop.Asleep("Box", Placed("Floor", new Vector3(0, 1, 0), Vector3.zero));
			box.transform.localPosition = new Vector3(1, 2, 3);
			box.transform.localScale = new Vector3(2, 2, 2);
			ParentTo parentTo = box.AddComponent<ParentTo>();
			parentTo.attach = shelf.gameObject;
			parentTo.sibling = first.gameObject;
			box.SetActive(true);
			Assert.Equal("Floor", box.transform.parent.name);

			PlayerLoop.Step();

			Assert.Same(shelf, box.transform.parent);
			// The local pose is kept even though the parent changes from Floor at (0, 1, 0) to
			// Shelf at (10, 0, 0).
			Assert.Equal(new Vector3(1, 2, 3), box.transform.localPosition);
			Assert.Equal(new Vector3(2, 2, 2), box.transform.localScale);
			// The box is placed directly after the named sibling, ahead of the later child.
			Assert.Equal(new[] { "First", "Box", "Second" }, shelf.Cast<Transform>().Select(t => t.name));
		}

		[Fact]
		public void DistributeTransformSpreadsTheActiveChildrenEvenlyBetweenItsMarks()
		{
			Loop.Fresh();
			Transform row = Placed("Row", new Vector3(0, 1, 0), Vector3.zero);
			DistributeTransform distribute = row.gameObject.AddComponent<DistributeTransform>();
			// Sorting by name orders the children A, B, C, although they were created in the order
			// C, A, B.
			distribute.sortByName = true;
			Placed("C", new Vector3(9, 9, 9), Vector3.zero, row);
			Placed("A", new Vector3(3, 3, 3), new Vector3(0, 40, 0), row);
			Placed("B", Vector3.zero, Vector3.zero, row);
			// An inactive child is skipped and keeps its place.
			Transform hidden = Placed("Hidden", new Vector3(7, 7, 7), Vector3.zero, row);
			hidden.gameObject.SetActive(false);
			// The "[" and "]" children mark the ends at local x = -1 and x = 2. Three active
			// children across that span of 3 are spaced 1.5 apart, giving A at -1, B at 0.5 and C
			// at 2.
			Placed("[", Vector3.zero, Vector3.zero, row).localPosition = new Vector3(-1, 0, 0);
			Placed("]", Vector3.zero, Vector3.zero, row).localPosition = new Vector3(2, 0, 0);

			distribute.Arrange();

			Assert.True(Loop.Near(new Vector3(-1, 0, 0), row.Find("A").localPosition));
			Assert.True(Loop.Near(new Vector3(0.5f, 0, 0), row.Find("B").localPosition));
			Assert.True(Loop.Near(new Vector3(2, 0, 0), row.Find("C").localPosition));
			// A's 40-degree turn is reset to identity.
			Assert.Equal(Quaternion.identity, row.Find("A").localRotation);
			Assert.True(Loop.Near(new Vector3(1.5f, 0, 0), distribute.distanceBetween));
			Assert.Equal(new Vector3(7, 7, 7), hidden.position);
			Assert.Equal("[", row.GetChild(0).name);
			Assert.Equal("]", row.GetChild(row.childCount - 1).name);
		}

		[Fact]
		public void CopycatCopiesAHierarchyAndItsMeshesAndInPlayRemovesItsCopyAtStart()
		{
			Loop.Fresh();
			Mesh mesh = new Mesh { name = "Wheel" };
			// The copies must share the same mesh and material objects (checked with Assert.Same),
			// not duplicates of them.
			Material paint = new Material(Shader.Find("Standard")) { name = "Paint" };
			GameObject reference = new GameObject("Car", typeof(MeshFilter), typeof(MeshRenderer));
			reference.GetComponent<MeshFilter>().sharedMesh = mesh;
			reference.GetComponent<MeshRenderer>().sharedMaterial = paint;
			Transform wheel = Placed("Wheel", Vector3.zero, new Vector3(0, 0, 90), reference.transform);
			wheel.localPosition = new Vector3(1, 0, 2);
			wheel.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			GameObject copy = Loop.Asleep("Copy");
			Copycat copycat = copy.AddComponent<Copycat>();
			copycat.reference = reference;

			// The copy is made while the target is inactive, before play starts for it.
			copycat.CopyGameObjectFromTo(reference, copy);

			Transform copiedWheel = copy.transform.Find("Wheel");
			Assert.Equal(new Vector3(1, 0, 2), copiedWheel.localPosition);
			Assert.True(Quaternion.Angle(wheel.localRotation, copiedWheel.localRotation) < 0.01f);
			Assert.Same(mesh, copy.GetComponent<MeshFilter>().sharedMesh);
			Assert.Same(paint, copy.GetComponent<MeshRenderer>().sharedMaterial);
			Assert.Same(mesh, copiedWheel.GetComponent<MeshFilter>().sharedMesh);

			// In play, waking the copy and stepping once removes its copied children and mesh
			// components, while the reference keeps its single child.
			copy.SetActive(true);
			PlayerLoop.Step();

			Assert.Equal(0, copy.transform.childCount);
			Assert.Null(copy.GetComponent<MeshFilter>());
			Assert.Null(copy.GetComponent<MeshRenderer>());
			Assert.Equal(1, reference.transform.childCount);
		}

		[Fact]
		public void AnimationTogglePushesItsValueToTheAnimatorVariable()
		{
			Loop.Fresh();
			GameObject door = new GameObject("Door");
			AnimationToggle toggle = door.AddComponent<AnimationToggle>();
			// With no animator set, Toggle only flips the value from false to true and raises no
			// error.
			toggle.Toggle();
			Assert.True(toggle.value);
			toggle.animator = door.AddComponent<Animator>();
			toggle.variable = "isOpen";

			// Set and Toggle each write the bool parameter named by variable. The check on
			// "isActive" shows that no other parameter is set.
			toggle.Set(false);
			Assert.False(Loop.Parameter<bool>(toggle.animator, "isOpen"));
			toggle.Toggle();
			Assert.True(Loop.Parameter<bool>(toggle.animator, "isOpen"));
			Assert.False(Loop.HasParameter(toggle.animator, "isActive"));
		}

		[Fact]
		public void DefaultColliderAddsABoxOfAtLeastItsSizeOnlyWhenTheObjectHasNoCollider()
		{
			Loop.Fresh();
			GameObject bare = Loop.Asleep("Bare");
			bare.AddComponent<DefaultCollider>().minSize = 2;
			GameObject ball = Loop.Asleep("Ball");
			ball.AddComponent<SphereCollider>();
			ball.AddComponent<DefaultCollider>();

			bare.SetActive(true);
			ball.SetActive(true);

			// The bare object gets a single BoxCollider of size 2 on every axis. The ball already
			// has a collider, so it keeps just its SphereCollider.
			Assert.Equal(new Vector3(2, 2, 2), Assert.Single(bare.GetComponents<Collider>()).GetComponent<BoxCollider>().size);
			Assert.IsType<SphereCollider>(Assert.Single(ball.GetComponents<Collider>()));
			// Removing the box and waking the object again adds no new box, so the collider is
			// added only on the first wake.
			Object.DestroyImmediate(bare.GetComponent<BoxCollider>());
			bare.SetActive(false);
			bare.SetActive(true);
			Assert.Empty(bare.GetComponents<Collider>());
		}

		[Fact]
		public void NavigationHistoryStorageKeepsOneHiddenUnsavedNode()
		{
			Loop.Fresh();

			// Reading instance creates the node on first use.
			NavigationHistoryStorage storage = NavigationHistoryStorage.instance;

			Assert.Equal("~NavigationHistoryStorage", storage.name);
			Assert.Equal(HideFlags.DontSave | HideFlags.HideInHierarchy, storage.gameObject.hideFlags);
			Assert.Same(storage, NavigationHistoryStorage.instance);
			Assert.Single(Object.FindObjectsOfType<NavigationHistoryStorage>());
			Assert.Empty(storage.list);

			// After a loop reset, an object created with that name is adopted as the instance
			// instead of a new one being made.
			PlayerLoop.Reset();
			GameObject placed = new GameObject("~NavigationHistoryStorage");
			Assert.Same(placed, NavigationHistoryStorage.instance.gameObject);
		}

		[Fact]
		public void DebugKeyShowsTheStateOfTheKeyItNames()
		{
			Loop.Fresh();
			DebugKey debug = new GameObject("Debug").AddComponent<DebugKey>();
			// The object's name, "space", tells the component which key to read.
			debug.name = "space";
			var states = new List<string>();
			System.Action frame = () =>
			{
				PlayerLoop.Step();
				states.Add((debug.valueDownRead ? "down " : "") + (debug.valueRead ? "held " : "") + (debug.valueUpRead ? "up" : "") + "|");
			};

			InputState.SetKey(KeyCode.Space, true);
			frame();
			frame();
			InputState.SetKey(KeyCode.Space, false);
			frame();
			frame();

			// The first frame of the press shows down and held, the next only held. The release
			// frame shows up, and the frame after it shows nothing.
			Assert.Equal(new[] { "down held |", "held |", "up|", "|" }, states);
		}
	}
}
