// Stand-in for the Unity engine (UnityEngine): Resources. There are no asset files: Load gives a blank placeholder
// asset of the asked type named after the path (the same one for the same path and type), outside every scene;
// FindObjectsOfTypeAll gives every live object of a type, inactive ones and assets included.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_Live.OfType<T>().ToArray();
		public static Object[] FindObjectsOfTypeAll(Type type) => Object.TypedArray(type, Object.s_Live.Where(type.IsInstanceOfType));

		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (!s_Loaded.TryGetValue(key, out Object asset) || asset == null)
				s_Loaded[key] = asset = Placeholder(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
			return asset;
		}

		static Object Placeholder(string name, Type type)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = new GameObject(name, typeof(Transform)) { m_IsAsset = true };
				prefab.transform.m_IsAsset = true;
				return type == typeof(GameObject) || type == typeof(Transform) ? prefab : (Object)prefab.AddComponentInternal(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
				so.name = name;
				so.m_IsAsset = true;
				StandIn.PlayerLoop.StartScriptable(so);
				return so;
			}
			Object blank;
			if (type == typeof(Texture2D) || type == typeof(Texture))
				blank = new Texture2D(1, 1);
			else if (type == typeof(Sprite))
				blank = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			else if (type == typeof(AudioClip))
				blank = AudioClip.Create(name, 0, 1, 44100, false);
			else if (type == typeof(Material))
				blank = new Material(Shader.Find("Standard"));
			else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				blank = (Object)Activator.CreateInstance(type, true);
			else
			{
				blank = (Object)FormatterServices.GetUninitializedObject(type);
				blank.Register();
			}
			blank.name = name;
			blank.m_IsAsset = true;
			return blank;
		}
	}
}
