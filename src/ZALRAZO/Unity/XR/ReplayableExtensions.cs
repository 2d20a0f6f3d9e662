/*
 * Builds a log label of the form "(name replayId)" from a component's name and a replayable's id.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR
{
	public static class ReplayableExtensions
	{
		public static string GetName(this MonoBehaviour monoBehaviour, IReplayable replayable)
		{
			return string.Format("({0} {1})", monoBehaviour.GetName(), replayable.replayId);
		}
	}
}
