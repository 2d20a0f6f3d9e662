// Stand-in for the Unity engine (UnityEngine): Shader; Find gives a blank shader of that name, PropertyToID a
// stable id per property name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader() { }

		public static Shader Find(string name)
		{
			if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
				s_Shaders[name] = shader = new Shader { name = name, m_IsAsset = true };
			return shader;
		}

		public static int PropertyToID(string name)
		{
			if (!s_PropertyIds.TryGetValue(name, out int id))
				s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
			return id;
		}

		internal static string IDToName(int id)
		{
			foreach (KeyValuePair<string, int> pair in s_PropertyIds)
				if (pair.Value == id)
					return pair.Key;
			return null;
		}
	}
}
