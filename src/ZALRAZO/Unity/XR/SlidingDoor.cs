/*
 * A TranslatorMover with its own menu entry and no added behavior.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Target/Door (Sliding) [ITargetDefault]")]
	public class SlidingDoor : TranslatorMover
	{

	}

}
