/*
 * Before the first scene loads, disables each Light for which IsPrefab() is false, whose lightmap
 * bake type is Baked, and whose baking output reports isBaked. Lights with any other bake type, or
 * not yet baked, keep their enabled state. The logging helpers are compiled in only when
 * DEBUG_BAKED_LIGHTS_DISABLER is defined.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity
{
  public class BakedLightsDisabler
  {
    private static ILogger _logger;
    public static ILogger logger
    {
      get
      {
        if (_logger == null)
        {
          var logging = Implementator.Get<ILogging>();
          if (logging != null)
            _logger = logging.Get("UnityLogger", "BAKED_LIGHTS_DISABLER");
        }

        return _logger;
      }
    }
    
    [Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
    public static void Log(string format, params object[] paramList)
    {
      logger.Info(format, paramList);
    }

    [Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
    public static void LogWarning(string format, params object[] paramList)
    {
      logger.Warn(format, paramList);
    }

    [Conditional("DEBUG_BAKED_LIGHTS_DISABLER")]
    public static void LogError(string format, params object[] paramList)
    {
      logger.Error(format, paramList);
    }

    public static void DisableBakedLights()
    {
      // FindObjectsOfTypeAll also returns inactive objects and loaded assets, hence the IsPrefab
      // filter below.
      var all = Resources.FindObjectsOfTypeAll<Light>();
      foreach (var light in all)
      {
        if (!light.gameObject.IsPrefab())
        {
          if (light.bakingOutput.lightmapBakeType == LightmapBakeType.Baked)
          {
            if (light.bakingOutput.isBaked == true)
            {
              Log($"Light {light}'s lightmapBakeType is {LightmapBakeType.Baked.ToString()}");
              light.enabled = false;
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Unity calls this once at startup, before the first scene is loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void BeforeSceneLoad()
    {
      DisableBakedLights();
    }
    
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void AfterGameLoad()
    {
    }
  }
}
