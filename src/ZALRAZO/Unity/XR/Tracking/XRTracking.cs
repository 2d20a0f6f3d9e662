/*
 * Declares stdcall delegate types so managed methods can be handed to native code as callbacks:
 * one takes a tracker position and rotation and returns an int, the other takes log text.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZALRAZO.Unity;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.Tracking
{
    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
    public delegate int TrackingCallback(Tracker.Position position, Tracker.Rotation rotation);

    [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
    public delegate void LogCallback(string text);
}
