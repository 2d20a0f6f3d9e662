// Stand-in for the Unity engine (UnityEngine): LayerMask, the names of the layers (Unity's built-in ones).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers; the others are named in a project's settings, which this stand-in has none of.
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static string LayerToName(int layer) =>
			layer >= 0 && layer < s_Names.Length && s_Names[layer] != null ? s_Names[layer] : "";

		public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
	}
}
