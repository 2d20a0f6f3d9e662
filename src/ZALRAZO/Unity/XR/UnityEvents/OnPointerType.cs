using System;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.UnityEvents
{
	/// <summary>
	/// Inspector event raised with a pointer event and the device that points.
	/// </summary>
	[Serializable]
	public class OnPointerType : UnityEvent<PointerEvent, IUserDevice>
	{
	}
}
