/*
 * Common base that gives the activity classes one shared, lazily fetched logger, plus logging
 * helpers that are compiled in only when DEBUG_ACTIVITY is defined.
 */
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;
using System.Diagnostics;

namespace ZALRAZO.Unity.Activity
{
  public abstract class Base
  {
    private static ILogger _logger;
    public static ZALRAZO.Utils.Log.ILogger logger
    {
      get
      {
        // If no ILogging implementation is registered, the field stays null and the lookup is
        // tried again on the next access.
        if (_logger == null)
        {
          ILogging l = Implementator.Get<ILogging>();
          if (l != null)
          {
            _logger = l.Get("UnityLogger", "ACTIVITY");
          }
        }

        return _logger;
      }
    }

    [Conditional("DEBUG_ACTIVITY")]
    public static void Log(string format, params object[] paramList)
    {
      logger.Info(format, paramList);
    }

    [Conditional("DEBUG_ACTIVITY")]
    public static void LogWarning(string format, params object[] paramList)
    {
      logger.Warn(format, paramList);
    }

    [Conditional("DEBUG_ACTIVITY")]
    public static void LogError(string format, params object[] paramList)
    {
      logger.Error(format, paramList);
    }
  }
}
