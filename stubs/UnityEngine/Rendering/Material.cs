// Stand-in for the Unity engine (UnityEngine): Material; it holds its shader, properties, keywords and tags.
// A property never set reads as its default ("_Color" white); HasProperty is true for any property set or "_Color".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		List<string> m_Keywords = new List<string>();
		Dictionary<string, string> m_Tags = new Dictionary<string, string>();

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			m_Keywords = new List<string>(source.m_Keywords);
			m_Tags = new Dictionary<string, string>(source.m_Tags);
			renderQueue = source.renderQueue;
			name = source.name;
		}

		public Shader shader { get => m_Shader; set => m_Shader = value; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

		/// <summary>
		/// Unity answers from the shader's declared properties, so a property the shader has but
		/// nobody has set reads true there and false here, and an unknown name that was set reads
		/// true here.
		/// </summary>
		public bool HasProperty(string name) => name == "_Color" || m_Properties.ContainsKey(name);

		T Get<T>(string name, T defaultValue) => m_Properties.TryGetValue(name, out object v) && v is T t ? t : defaultValue;

		public void SetColor(string name, Color value) => m_Properties[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(Shader.IDToName(nameID), value);
		public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
		public Color GetColor(int nameID) => GetColor(Shader.IDToName(nameID));

		public void SetFloat(string name, float value) => m_Properties[name] = value;
		public float GetFloat(string name) => Get(name, 0f);

		// Unity keeps integer properties as floats.
		public void SetInt(string name, int value) => m_Properties[name] = (float)value;

		public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_ST.scale"] = value;
		public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
		public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_ST.offset"] = value;
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);

		public void EnableKeyword(string keyword)
		{
			if (!m_Keywords.Contains(keyword))
				m_Keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

		public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
		public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, "");
		/// <summary>
		/// Only tags given to SetOverrideTag are found, and searchFallbacks is ignored; Unity also
		/// reads the shader's subshader tags and, with searchFallbacks, those of its fallback
		/// shaders.
		/// </summary>
		public string GetTag(string tag, bool searchFallbacks, string defaultValue) => m_Tags.TryGetValue(tag, out string v) ? v : defaultValue;
	}
}
