using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// What a device draws as gizmos: its grab and click sphere-casts, and labels when selected.
	/// </summary>
	[Serializable]
	public class GizmoSettings
	{
		public bool drawGrab = true;
		public bool drawClick = true;
		public Color grabColor = Color.yellow;
		public Color clickColor = Color.cyan;
		[NonSerialized]
		public bool selected;
	}
}
