// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene and SceneManager. A scene is a name and the root
// objects in it; LoadScene is done by UnityEngine.StandIn.PlayerLoop at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1,
	}

	[Serializable]
	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public string name => SceneManager.Record(m_Handle)?.name;
		public bool IsValid() => SceneManager.Record(m_Handle) != null;

		public GameObject[] GetRootGameObjects()
		{
			int h = m_Handle;
			return Object.s_Live.OfType<GameObject>()
				.Where(go => !go.m_IsAsset && go.transform.parent == null && go.m_Scene == h).ToArray();
		}

		public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		internal class SceneRecord
		{
			public string name;
		}

		internal const int dontDestroyOnLoadHandle = -1;
		static readonly Dictionary<int, SceneRecord> s_Scenes = new Dictionary<int, SceneRecord>();
		static int s_NextHandle;
		internal static int activeHandle;
		// A LoadScene asked during the frame, done at its end.
		internal static string s_PendingScene;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() => Reset("Main");

		internal static SceneRecord Record(int handle) => s_Scenes.TryGetValue(handle, out SceneRecord r) ? r : null;

		public static Scene GetActiveScene() => new Scene(activeHandle);

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => s_PendingScene = sceneName;

		// A fresh start: one scene with this name, active.
		internal static void Reset(string sceneName)
		{
			s_Scenes.Clear();
			s_Scenes[dontDestroyOnLoadHandle] = new SceneRecord { name = "DontDestroyOnLoad" };
			s_NextHandle = 0;
			activeHandle = NewScene(sceneName);
			s_PendingScene = null;
		}

		internal static int NewScene(string sceneName)
		{
			int handle = ++s_NextHandle;
			s_Scenes[handle] = new SceneRecord { name = sceneName };
			return handle;
		}

		internal static void Unload(int handle) => s_Scenes.Remove(handle);

		internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
	}
}
