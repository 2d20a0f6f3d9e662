/*
 * Describes a humanoid's height, radius, step height and foot position, plus the game objects for
 * its hands, head and body.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;

	public interface IHuman : IGameObject
	{
		float height { get; }
		float radius { get; }
		float stepHeight { get; }
		Vector3 footPosition { get; }
		GameObject leftHand { get; }
		GameObject rightHand { get; }
		GameObject head { get; }
		GameObject body { get; }
	}
}
