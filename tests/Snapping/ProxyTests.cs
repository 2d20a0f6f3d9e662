/*
 * Checks colliders that stand in for another object. A SnappingProxy child of a movable cube takes
 * pointing and a click on the cube's behalf. A ColorableMono child of a ControlButton passes
 * pointing and clicks on to the button. The highlight is seen through the shader name on the
 * renderer's material. Handle() builds such a collider one local unit in front of its parent, with
 * the given components.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J12: colliders that forward the hand's pointing to another target: the proxies of a
	/// movable object and the colorables.
	/// </summary>
	public class ProxyTests
	{
		/// <summary>
		/// The shader name the tests expect on a highlighted renderer.
		/// </summary>
		const string Highlighted = "Highlight/DiffuseOutline";

		static string Shader(GameObject go)
		{
			return go.GetComponent<MeshRenderer>().material.shader.name;
		}

		/// <summary>
		/// A collider child of parent, in front of it (towards the user).
		/// </summary>
		static GameObject Handle(GameObject parent, params System.Type[] types)
		{
			GameObject handle = new GameObject("Handle");
			handle.transform.SetParent(parent.transform, false);
			// The offset scales with the parent, so for the 0.2 cube the handle sits 0.2 nearer in
			// world z.
			handle.transform.localPosition = new Vector3(0, 0, -1);
			handle.AddComponent<BoxCollider>();
			foreach (System.Type type in types)
				handle.AddComponent(type);
			return handle;
		}

		[Fact]
		public void J12_PointingAndClickingAProxyGrabsItsMovableObject()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0.3f, 1.5f, 1.5f));
			GameObject handle = Handle(box, typeof(SnappingProxy));
			PlayerLoop.Step(2);

			Rig.Aim(handle.transform.position);
			PlayerLoop.Step(2);
			// The pointing device's target is the proxy, yet the highlight shows on the cube.
			Assert.Same(handle.GetComponent<SnappingProxy>(), ((DeviceDefault)Rig.device).target);
			Assert.Equal(Highlighted, Shader(box));
			Rig.Click();

			DeviceSnapping device = Assert.IsType<DeviceSnapping>(Rig.user.rightDevice);
			Assert.Same(box.GetComponent<MovingObject>(), device.selectedTarget);
			// The grab disables the proxy's collider as well.
			Assert.False(handle.GetComponent<Collider>().enabled);
		}

		[Fact]
		public void AColorableForwardsPointingAndClicksToItsDefaultTarget()
		{
			Rig.Start();
			GameObject go = new GameObject("Button", typeof(BoxCollider), typeof(ReplayBehaviour));
			go.transform.position = new Vector3(-0.5f, 1.4f, 2);
			go.transform.localScale = Vector3.one * 0.2f;
			ControlButton button = go.AddComponent<ControlButton>();
			GameObject cover = new GameObject("Cover", typeof(MeshFilter), typeof(MeshRenderer));
			cover.GetComponent<MeshRenderer>().sharedMaterial = new Material(UnityEngine.Shader.Find("Standard"));
			cover.transform.SetParent(go.transform, false);
			GameObject handle = new GameObject("Colorable");
			handle.transform.SetParent(go.transform, false);
			handle.transform.localPosition = new Vector3(0, 0, -1);
			handle.AddComponent<BoxCollider>();
			// The handle is inactive while ColorableMono is added and its defaultProxyObject set.
			// Since Unity defers Awake on an inactive object, the component first wakes with its
			// target already assigned.
			handle.SetActive(false);
			handle.AddComponent<ColorableMono>().defaultProxyObject = go.transform;
			handle.SetActive(true);
			PlayerLoop.Step(2);

			Rig.Aim(handle.transform.position);
			PlayerLoop.Step(2);
			Assert.Equal(Highlighted, Shader(cover));
			Rig.Click();

			// The click on the colorable reached the button and turned its state on.
			Assert.True(button.state);
		}

		[Fact]
		public void AProxyWithoutATargetRemovesItself()
		{
			Rig.Start();
			GameObject lonely = new GameObject("Lonely");
			// lonely has no MovingObject, so the proxy has nothing to stand in for.
			GameObject handle = Handle(lonely, typeof(SnappingProxy));

			PlayerLoop.Step(2);

			// Only the SnappingProxy component is removed; the collider stays.
			Assert.Null(handle.GetComponent<SnappingProxy>());
			Assert.NotNull(handle.GetComponent<Collider>());
		}
	}
}
