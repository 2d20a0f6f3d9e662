// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory for the run (cleared by PlayerLoop.Reset).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

		public static void SetInt(string key, int value) => s_Values[key] = value;
		public static int GetInt(string key, int defaultValue) => s_Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

		public static void SetString(string key, string value) => s_Values[key] = value;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => s_Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

		public static bool HasKey(string key) => s_Values.ContainsKey(key);
		/// <summary>
		/// Does nothing here, since the values only live in memory; Unity writes them to disk.
		/// </summary>
		public static void Save() { }

		internal static void Clear() => s_Values.Clear();
	}
}
