/*
 * Empty obsolete alias of DeviceTablet; using it compiles with a warning.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
	[System.Obsolete("Please use DeviceTablet instead of TabletDevice")]
	public class TabletDevice: DeviceTablet
	{
		
	}
}
