/*
 * Declares a navigation mode: its type, horizontal and vertical inputs, a lock, translate and
 * rotate speeds. It writes and reads its settings in JSON, against both the settings node and the
 * current application's node.
 */
namespace ZALRAZO.Unity.XR
{
	using System;
	using UnityEngine;

	public interface IUserNavigation : IGameObject
	{
		Navigation.Type navigationType { get; set; }
		float horizontal { get; }
		float vertical { get; }

		bool locked { get; set; }

		float translateSpeed { get; }
		float rotateSpeed { get; }

		void WriteSettings (Utils.JSON.JSONNode settingsNode, Utils.JSON.JSONNode currentAppNode);
		void ReadSettings (Utils.JSON.JSONNode settingsNode, Utils.JSON.JSONNode currentAppNode);
	}
}
