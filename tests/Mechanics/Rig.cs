using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// The application started as the host starts it, with the CAVE user (the scene that
	/// host/Scene.cs builds, through the XR tests' World), the messages sent on its bus, and a
	/// prefab pool for the part's prefabs.
	/// </summary>
	internal static class World
	{
		public static readonly List<string> messages = new List<string>();

		static PrefabPool _pool;
		static GameObject _prefabs;

		/// <summary>
		/// Starts the application; the scene holds the objects that scene makes, loaded before the
		/// player wakes.
		/// </summary>
		public static void New(Action scene = null)
		{
			XR.World.Start(XRUser.Cave, objects: scene);
			messages.Clear();
			NotifyManager.instance.OnMessage += (sender, message, parameters) => messages.Add(message);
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
	/// The CAVE user of the application: its wands point along the hands (Head, RightHand and
	/// LeftHand, each with the scene's DeviceDefault), and their buttons are the joystick buttons
	/// that UserInput reads for the PSMove wands (both wands on joystick 1).
	/// </summary>
	internal sealed class Rig
	{
		public readonly CaveUser user;
		public readonly DeviceDefault right, left;

		Rig(CaveUser user)
		{
			this.user = user;
			right = (DeviceDefault)user.rightDevice;
			left = (DeviceDefault)user.leftDevice;
		}

		/// <summary>
		/// The user of the application that World.New started, once its devices see it (two
		/// frames).
		/// </summary>
		public static Rig Create()
		{
			PlayerLoop.Step(2);
			return new Rig((CaveUser)NotifyManager.instance.activeUser);
		}

		public Transform Hand(Side side) => user.GetHand(side).transform;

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
		/// The hand of side points at target and presses button.
		/// </summary>
		public void Press(Component target, ButtonID button, Side side = Side.Right)
		{
			PointAt(side, target.transform.position);
			Press(side, button);
		}

		/// <summary>
		/// Presses button, then lets it go. Each runs two frames: the input that UserInput reads in
		/// a frame reaches the devices in the next one.
		/// </summary>
		public void Press(Side side, ButtonID button)
		{
			Down(side, button);
			Up(side, button);
		}

		public void Down(Side side, ButtonID button, int frames = 2)
		{
			Set(side, button, true);
			PlayerLoop.Step(frames);
		}

		public void Up(Side side, ButtonID button)
		{
			Set(side, button, false);
			PlayerLoop.Step(2);
		}

		/// <summary>
		/// The wands' analog trigger.
		/// </summary>
		public float trigger
		{
			set { InputState.SetAxis("[XR]TriggerL-J1", value); }
		}

		/// <summary>
		/// The joystick button of the wand of side that UserInput maps to button (the analog
		/// trigger for Trigger).
		/// </summary>
		static void Set(Side side, ButtonID button, bool down)
		{
			int number;
			switch (button)
			{
				case ButtonID.BUTTON_01: number = 3; break;
				case ButtonID.BUTTON_02: number = 0; break;
				case ButtonID.BUTTON_05 when side == Side.Left: number = 1; break;
				case ButtonID.BUTTON_11: number = 8; break;
				case ButtonID.Trigger:
					InputState.SetAxis("[XR]TriggerL-J1", down ? 1 : 0);
					return;
				default: throw new System.ArgumentException(button + " is on no button of the " + side + " wand");
			}
			InputState.SetKey("joystick 1 button " + number, down);
		}
	}
}
