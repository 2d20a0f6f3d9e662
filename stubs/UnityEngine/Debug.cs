// Stand-in for the Unity engine (UnityEngine): Debug; logs go to the console (errors and exceptions to stderr),
// drawing is a no-op.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message);
		/// <summary>
		/// Here and in every overload with a context, the context object is ignored, so the output
		/// never refers to it; Unity passes it on with the log entry.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

		public static void LogException(Exception exception) => Write(LogType.Exception, exception);
		public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			switch (type)
			{
				case LogType.Log:
					Console.Out.WriteLine(text);
					break;
				case LogType.Warning:
					Console.Out.WriteLine("Warning: " + text);
					break;
				case LogType.Error:
					Console.Error.WriteLine("Error: " + text);
					break;
				default:
					Console.Error.WriteLine("Exception: " + text);
					break;
			}
		}
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}
}
