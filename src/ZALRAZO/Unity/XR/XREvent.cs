/*
 * Records, for each controller input, the last click time and hand side in a dictionary keyed by
 * the device's input. Writes add an entry the first time and then update the same ClickEventData
 * object in place. Reads fall back to a time of -1 or to the device's current side when no entry
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public static class ClickEventDataExtensions
	{
		public static void SetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, float time)
		{
			// The first event from an input adds an entry; later events overwrite its time and
			// side.
			if (!dic.ContainsKey(userDevice.input))
			{
				dic.Add(userDevice.input, new ClickEventData(time, userDevice.side));
			}
			else
			{
				dic[userDevice.input].time = time;
				dic[userDevice.input].side = userDevice.side;
			}
		}

		public static void SetGrabEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
		{
			if (!dic.ContainsKey(userDevice.input))
			{
				// A time of -1 marks that no click time has been recorded yet.
				dic.Add(userDevice.input, new ClickEventData(-1, userDevice.side));
			}
			else
			{
				dic[userDevice.input].side = userDevice.side;
			}
		}

		public static float GetClickEventTime(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
		{
			ClickEventData data = new ClickEventData(-1, userDevice.side);
			if (dic.TryGetValue(userDevice.input, out data))
			{
				return data.time;
			}
			return -1;
		}

		/// <summary>
		/// Returns false, and gives back the device's current side, when the input has no entry.
		/// </summary>
		public static bool GetClickEventSide(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice, out Side side)
		{
			bool success = false;
			ClickEventData data = new ClickEventData(-1, userDevice.side);
			if (dic.TryGetValue(userDevice.input, out data))
			{
				side = data.side;
				success = true;
			}
			else
			{
				side = userDevice.side;
			}

			return success;
		}

		public static ClickEventData GetClickEvent(this Dictionary<IControllerInput, ClickEventData> dic, IUserDevice userDevice)
		{
			ClickEventData data = new ClickEventData(-1, userDevice.side);
			// When the input has no entry, TryGetValue sets data to null, so callers get null
			// rather than a default object.
			dic.TryGetValue(userDevice.input, out data);
			return data;
		}
	}

	public class ClickEventData
	{
		public Side side;
		/// <summary>
		/// -1 means no time has been recorded.
		/// </summary>
		public float time = -1;

		public ClickEventData(float time, Side side)
		{
			this.time = time;
			this.side = side;
		}
	}
}
