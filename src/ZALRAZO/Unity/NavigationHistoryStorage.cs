/*
 * Keeps a single NavigationHistoryStorage component, created on first access to instance, which
 * holds a list of Unity objects on a hidden GameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity {
	public class NavigationHistoryStorage : MonoBehaviour {
		static NavigationHistoryStorage _instance;
		[SerializeField]
		public List<UnityEngine.Object> list = new List<UnityEngine.Object> (100);
		static HideFlags HIDE_FLAGS = HideFlags.DontSave | HideFlags.HideInHierarchy;

		static void InitTemporaryMemory () {
			if (_instance != null) {
				return;
			}
			// An existing node with this name is reused, and the component is added if it lacks
			// one, so an object already in the scene is not duplicated.
			GameObject node = GameObject.Find ("~NavigationHistoryStorage");
			if (node == null) {
				node = new GameObject ("~NavigationHistoryStorage");
				_instance = node.AddComponent<NavigationHistoryStorage> ();
			} else {
				_instance = node.GetComponent<NavigationHistoryStorage> ();
				if (_instance == null) {
					_instance = node.AddComponent<NavigationHistoryStorage> ();
				}
			}
			// DontSave keeps the node out of saved scenes, and HideInHierarchy hides it in the
			// editor.
			node.hideFlags = HIDE_FLAGS;
		}
		public static NavigationHistoryStorage instance {
			get {
				InitTemporaryMemory ();
				return _instance;
			}
		}
	}
}
