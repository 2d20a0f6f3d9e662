/*
 * An item belonging to a user that holds a list of game objects, with adding and removing.
 */
namespace ZALRAZO.Unity.XR
{
	using System.Collections.Generic;
	using UnityEngine;

	public interface IUserInventory : IUserItem, IGameObject
	{
		List<GameObject> items { get; }

		void Add (GameObject item);
		bool Remove (GameObject item);
	}
}
