using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// A fresh scene on the player loop with the program's managers, the messages sent on its bus,
	/// and its prefab pool.
	/// </summary>
	internal static class World
	{
		public static readonly List<string> messages = new List<string>();

		static PrefabPool _pool;
		static GameObject _prefabs;

		public static void New()
		{
			// The previous test's application closes first: XRPlayer keeps its chosen rig in statics
			// until it quits.
			Application.Quit();
			PlayerLoop.Reset();
			PlayerLoop.RunInitializers(typeof(ReplayManager).Assembly);
			ReplayManager.GetOrCreateInstance();
			messages.Clear();
			NotifyManager.GetOrCreateInstance(true).OnMessage += (sender, message, parameters) => messages.Add(message);
			_pool = null;
		}

		/// <summary>
		/// A new prefab of that name in the scene's PrefabPool (asleep under an inactive holder, as
		/// prefabs are).
		/// </summary>
		public static GameObject Prefab(string name)
		{
			if (_pool == null)
			{
				_pool = new GameObject("Pools").AddComponent<PrefabPool>();
				_prefabs = new GameObject("Prefabs");
				_prefabs.SetActive(false);
			}
			var prefab = new GameObject(name);
			prefab.transform.SetParent(_prefabs.transform);
			_pool.items.Add(prefab);
			return prefab;
		}

		/// <summary>
		/// An object with a 10 cm box collider at position (or under parent at that local position).
		/// </summary>
		public static GameObject Box(string name, Vector3 position, Transform parent = null)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.localPosition = position;
			go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
			return go;
		}

		/// <summary>
		/// Sets a serialized private field, as the scene file would.
		/// </summary>
		public static void Set(object component, string field, object value) => Members.Set(component, field, value);
	}

	/// <summary>
	/// A hand controller whose buttons and trigger the test sets.
	/// </summary>
	internal sealed class Controller : IControllerInput
	{
		public Controller(string name) { this.name = name; }
		public bool active { get; set; } = true;
		public string name { get; }
		public int pointerId => 0;
		public IControllerInput opposite => null;
		public ButtonSet buttonDouble { get; } = new ButtonSet();
		public ButtonSet buttonDown { get; } = new ButtonSet();
		public ButtonSet buttonUp { get; } = new ButtonSet();
		public ButtonSet buttonPressed { get; } = new ButtonSet();
		public ButtonSet buttonLongPress { get; } = new ButtonSet();
		public float axisHorizontal => 0;
		public float axisVertical => 0;
		public float axisTrigger { get; set; }
		public float padHorizontal => 0;
		public float padVertical => 0;
		public ZALRAZO.Unity.XR.Swapping.Info axisSwapResult => default(ZALRAZO.Unity.XR.Swapping.Info);
		public bool padAltEnabled { get; set; }
		public bool lockedPadAltSwitch { get; set; }
		public ButtonID overlayButton { get; set; }
		public int joystickID { get; set; }
		public bool lockedButton { get; set; }
		public bool lockedAxis { get; set; }
		public void HapticFeedback(ushort durationMicroSec = 500) { }
	}

	/// <summary>
	/// The rig's input: the two controllers the test presses (the device plug-in's place).
	/// </summary>
	public sealed class RigInput : MonoBehaviour, IUserInput
	{
		internal readonly Controller rightController = new Controller("right"), leftController = new Controller("left");
		public bool locked { get; set; }
		public Mapping mapping { get; set; }
		public IControllerInput right => rightController;
		public IControllerInput left => leftController;
		public IControllerInput Get(Side side) => side == Side.Left ? (IControllerInput)leftController : rightController;
		public ISteamVR_Wrapper steamVR_Wrapper => null;
		public IOVR_Wrapper ovr_Wrapper => null;
		public IPSMove_Wrapper psmove_Wrapper => null;
	}

	/// <summary>
	/// A CAVE user standing at the origin and looking along +z: Head, RightHand and LeftHand with a
	/// DeviceDefault each (pointing up to 2 m), an Inventory, and controllers the test presses.
	/// The devices see the user once the rig has run two frames.
	/// </summary>
	internal sealed class Rig
	{
		public readonly CaveUser user;
		public readonly DeviceDefault right, left;
		readonly RigInput _input;

		Rig(CaveUser user, RigInput input, DeviceDefault right, DeviceDefault left)
		{
			this.user = user;
			_input = input;
			this.right = right;
			this.left = left;
		}

		public static Rig Create()
		{
			var rig = new GameObject("Rig");
			rig.SetActive(false);
			Transform head = new GameObject("Head").transform;
			head.SetParent(rig.transform);
			head.localPosition = new Vector3(0, 1.7f, 0);
			DeviceDefault right = Hand(rig, "RightHand", 0.3f), left = Hand(rig, "LeftHand", -0.3f);
			rig.AddComponent<Inventory>();
			var input = rig.AddComponent<RigInput>();
			var user = rig.AddComponent<CaveUser>();
			user.userPath = Path.Combine(Path.GetTempPath(), "zalrazo-tests", Guid.NewGuid().ToString("N"));
			rig.SetActive(true);
			PlayerLoop.Step(2);
			return new Rig(user, input, right, left);
		}

		static DeviceDefault Hand(GameObject rig, string name, float x)
		{
			var hand = new GameObject(name);
			hand.transform.SetParent(rig.transform);
			hand.transform.localPosition = new Vector3(x, 1.2f, 0);
			var device = new GameObject("Device");
			device.transform.SetParent(hand.transform, false);
			var deviceDefault = device.AddComponent<DeviceDefault>();
			deviceDefault.click.active = true;
			return deviceDefault;
		}

		public Transform Hand(Side side) => user.GetHand(side).transform;

		public Controller Input(Side side) => side == Side.Left ? _input.leftController : _input.rightController;

		/// <summary>
		/// The hand half a metre in front of point (on -z), pointing at it.
		/// </summary>
		public void PointAt(Side side, Vector3 point)
		{
			Hand(side).position = point - new Vector3(0, 0, 0.5f);
			Hand(side).rotation = Quaternion.identity;
		}

		/// <summary>
		/// The hand right before the near face of collider, so that its grab sphere (10 cm) touches it.
		/// </summary>
		public void Touch(Side side, Collider collider)
		{
			Bounds bounds = collider.bounds;
			Hand(side).position = new Vector3(bounds.center.x, bounds.center.y, bounds.min.z - 0.1f - 0.0005f);
			Hand(side).rotation = Quaternion.identity;
		}

		/// <summary>
		/// The right hand points at target and presses button.
		/// </summary>
		public void Press(Component target, ButtonID button)
		{
			PointAt(Side.Right, target.transform.position);
			Press(Side.Right, button);
		}

		/// <summary>
		/// Presses button on the controller of side for one frame, then lets it go the next frame.
		/// </summary>
		public void Press(Side side, ButtonID button)
		{
			Down(side, button);
			Up(side, button);
		}

		public void Down(Side side, ButtonID button)
		{
			Controller controller = Input(side);
			controller.buttonDown.Add(button);
			controller.buttonPressed.Add(button);
			PlayerLoop.Step();
			controller.buttonDown.Clear();
		}

		public void Up(Side side, ButtonID button)
		{
			Controller controller = Input(side);
			controller.buttonPressed.Remove(button);
			controller.buttonUp.Add(button);
			PlayerLoop.Step();
			controller.buttonUp.Clear();
		}

		/// <summary>
		/// A press that device hands to target directly (pointer enter, then interact), for targets
		/// its ray cannot reach: things held in the user's own hands.
		/// </summary>
		public void PressOn(ITargetInteractive target, IUserDevice device, ButtonID button)
		{
			target.OnPointer(PointerEvent.Enter, device);
			Controller controller = Input(device.side);
			controller.buttonDown.Add(button);
			target.OnInteract(device);
			controller.buttonDown.Clear();
			target.OnPointer(PointerEvent.Exit, device);
		}
	}
}
