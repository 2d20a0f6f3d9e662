using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Hand device of the two-pole tester: one sits on the tester (ActiveDDT, held right) and one
	/// on the probe (PassiveDDT, held left); IUser.Grab returns it when they are picked up. It
	/// points at nothing (ActiveDDT/PassiveDDT measure by the tips' distance to the nodes); its
	/// Release button lets go of its half, and the halves then let go of each other.
	/// </summary>
	[AddComponentMenu("ZALRAZO/Devices/Two-pole tester (DeviceDDT)")]
	public class DeviceDDT : DeviceBase, IReplayable
	{
		#region DEVICE
		protected override void ClearTargets()
		{
		}

		/// <summary>
		/// No target type: the tester interacts with no target.
		/// </summary>
		public override List<Type> targetTypes
		{
			get
			{
				if (_targetTypes == null)
				{
					_targetTypes = new List<Type>();
				}
				return _targetTypes;
			}
		}

		public override Highlight.Color highlightColor
		{
			get { return Highlight.Color.Primary; }
			set { }
		}
		#endregion

		#region MONOBEHAVIOUR
		void Reset()
		{
			GenerateReplayId();
		}

		void Start()
		{
			ReplayManager.GetOrCreateInstance().Register(this);
		}
		#endregion

		#region replay
		private class FrameData
		{
			public override bool Equals(object obj)
			{
				return obj is FrameData;
			}

			public override int GetHashCode()
			{
				return 13;
			}
		}

		private ReplayData<FrameData> data = new ReplayData<FrameData>();

		public void ReplayAwake() { }
		public void ReplayPreUpdate() { }
		public void ReplayUpdateRecording() { }
		public void ReplayUpdateReplaying() { }

		public void ReplayUpdate()
		{
			if (activeUser != null && !activeUser.locked && input != null && input.buttonDown.Contains(ButtonID.Release))
			{
				activeUser.Release(gameObject, true);
			}
		}

		public void ReplayPostUpdate() { }

		public void SaveData(long tick, long subtick)
		{
			data.SaveFrame(tick, subtick, new FrameData());
		}

		public void LoadData(long tick, long subtick, float ratio)
		{
			data.LoadFrame(tick, subtick, ratio);
		}

		public IReplayData replayData { get { return data; } set { data = value as ReplayData<FrameData>; } }
		public string replayId { get { return _replayId; } set { _replayId = value; } }
		#endregion
	}
}
