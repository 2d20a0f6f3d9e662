// Stand-in for the Unity engine: types named by the code without any member used: UnityEngine.Logger (named by a
// using alias), and the namespaces UnityEngine.Assertions, UnityEngine.Profiling, UnityEngine.Diagnostics and
// UnityEngine.CrashReportHandler (named by using lines).
namespace UnityEngine
{
	public class Logger { }
}

namespace UnityEngine.Assertions
{
	public static class Assert { }
}

namespace UnityEngine.Profiling
{
	public static class Profiler { }
}

namespace UnityEngine.Diagnostics
{
	public static class Utils { }
}

namespace UnityEngine.CrashReportHandler
{
	public static class CrashReportHandler { }
}
