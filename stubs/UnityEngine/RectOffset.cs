// Stand-in for the Unity engine (UnityEngine): RectOffset, a layout's padding; only passed from layout to layout.
using System;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset { }
}
