// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data object outside the scene; CreateInstance
// runs its Awake and OnEnable, Destroy its OnDisable and OnDestroy.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject.");
				return null;
			}
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.FillSerializedNulls(instance);
			PlayerLoop.StartScriptable(instance);
			return instance;
		}

		internal override void DestroyNow() => PlayerLoop.DestroyScriptable(this);
	}
}
