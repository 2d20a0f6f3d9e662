// Stand-in for the Unity engine (UnityEngine): UnityException, the engine's own error.
using System;

namespace UnityEngine
{
	[Serializable]
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
