using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Root of the operator UI (XRPlayer.ui): the screen shown on the desktop, the camera that
	/// renders the UI and its canvas. It follows the users NotifyManager announces, and each time
	/// one of them has loaded its settings it gives that user to the settings panels below it
	/// (UISettings.OnLoadSettings), including the hidden ones.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/UI/UI Root")]
	public class UIRoot : MonoBehaviour
	{
		/// <summary>
		/// The canvas of the UI and the raycaster that lets the mouse reach it.
		/// </summary>
		[Serializable]
		public class CanvasReferences
		{
			public Canvas canvas;
			/// <summary>
			/// The raycaster of the canvas (a GraphicRaycaster in a scene); only switched on and off.
			/// </summary>
			public Behaviour graphicRaycaster;
		}

		public ZALRAZO.Unity.UI.UIScreen screen;
		public Camera renderCamera;
		public CanvasReferences canvas = new CanvasReferences();

		readonly List<IUser> _users = new List<IUser>();

		void OnEnable()
		{
			NotifyManager notifyManager = NotifyManager.GetOrCreateInstance(true);
			if (notifyManager != null)
			{
				notifyManager.OnMessage += OnMessage;
				Follow(notifyManager.activeUser);
				Follow(notifyManager.collaborativeUser);
			}
		}

		void OnDisable()
		{
			if (NotifyManager.isInstantiated)
			{
				NotifyManager.instance.OnMessage -= OnMessage;
			}
			foreach (IUser user in _users)
			{
				if (user != null && !user.Equals(null))
				{
					user.OnLoadSettings -= OnUserLoadSettings;
				}
			}
			_users.Clear();
		}

		void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			if (message == Message.ACTIVE_USER_CHANGE || message == Message.ASSIST_USER_CHANGE)
			{
				if (parameters != null && parameters.Length > 0)
				{
					Follow(parameters[0] as IUser);
				}
			}
		}

		void Follow(IUser user)
		{
			if (user == null || user.Equals(null) || _users.Contains(user))
			{
				return;
			}
			_users.Add(user);
			user.OnLoadSettings += OnUserLoadSettings;
		}

		void OnUserLoadSettings(IUser user, ZALRAZO.Utils.JSON.JSONNode settingsNode, ZALRAZO.Utils.JSON.JSONNode currentAppNode)
		{
			LoadSettings(user);
		}

		/// <summary>
		/// Gives sender to every settings panel of the UI; returns whether one took it.
		/// </summary>
		public bool LoadSettings(object sender)
		{
			bool taken = false;
			foreach (UISettings panel in GetComponentsInChildren<UISettings>(true))
			{
				try
				{
					taken |= panel.OnLoadSettings(sender);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return taken;
		}
	}
}
