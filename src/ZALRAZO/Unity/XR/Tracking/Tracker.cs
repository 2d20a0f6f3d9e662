/*
 * Wraps a native tracking library's cdecl exports: Connect passes an address and a managed
 * callback, Disconnect passes the address, and Update drives the library's update at most once per
 * frame. Position and Rotation are plain float structs whose field order defines their marshalled
 * layout.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tracking
{
	/// <summary>
	/// Tracker wrapping function of external tracking module
	/// </summary>
    public static class Tracker
    {

		public struct Position{
			public float x;
			public float y; 
			public float z;
		}

		public struct Rotation{
			public float x;
			public float y; 
			public float z;
			public float w;
		}

		const string modulepath = "Tracking";


		[DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerConnect")]
		public static extern int Connect(string address, [MarshalAs(UnmanagedType.FunctionPtr)] TrackingCallback fp);

		[DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerDisconnect")]
		public static extern int Disconnect(string address);

		[DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerCount")]
		public static extern int Count();

		[DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TrackerUpdate")]
		static extern void TrackerUpdate();

		[DllImport(modulepath, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AssignLogCallback")]
		public static extern void AssignLogCallback([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback fp);

		/// <summary>
		/// Shared by every caller; starts at 0.
		/// </summary>
		static int lastUpdateFrameCount;

		public static void Update(){

			// Several Tracking components may call this each frame: on frame 42 the first runs
			// TrackerUpdate and stores 42, and later calls see 42 > 42 as false.
			if (Time.frameCount > lastUpdateFrameCount) {
				TrackerUpdate();
				lastUpdateFrameCount = Time.frameCount;
			}
		}
    }
}
