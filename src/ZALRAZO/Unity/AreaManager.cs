/*
 * Looks up CubicArea entries on a scene component by name, by stored hash, or by a point they
 * contain. Start indexes the serialized areas array into two dictionaries, and the first entry
 * wins on a duplicate name or hash. Before Start, the name lookup falls back to a linear scan. The
 * hash lookup and AddArea need Start to have run. Logging goes through a lazily fetched logger.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using Object = System.Object;

namespace ZALRAZO.Unity
{
  public class AreaManager : MonoBehaviour
  {
    /// <summary>
    /// The compiler removes calls to Log and LogError unless DEBUG_ACTIVITY is defined.
    /// </summary>
    [ConditionalAttribute("DEBUG_ACTIVITY")]
    protected static void Log(string format, params object[] paramList)
    {
      logger.Info(format, paramList);
    }

    [ConditionalAttribute("DEBUG_ACTIVITY")]
    public static void LogError(string format, params object[] paramList)
    {
      logger.Error(format, paramList);
    }

    private static ILogger _logger;
    public static ILogger logger
    {
      // The logger is fetched on first use. If no ILogging is registered, it stays null and is
      // requested again on the next access.
      get
      {
        if (_logger == null)
        {
          var logging = Implementator.Get<ILogging>();
          if (logging != null)
            _logger = logging.Get("UnityLogger", "ACTIVITY");
        }

        return _logger;
      }
    }

    public string managerName;
    public bool includeInEvaluation = true;
    public CubicArea[] areas;
    private Dictionary<string, CubicArea> _cachedAreas;
    private Dictionary<int, CubicArea> _cachedAreasHashes;

    private void Start()
    {
      _cachedAreas = new Dictionary<string, CubicArea>();
      _cachedAreasHashes = new Dictionary<int, CubicArea>();
      for (int index = 0; index < areas.Length; index++)
      {
        if (!_cachedAreas.ContainsKey(areas[index].name))
          _cachedAreas.Add(areas[index].name, areas[index]);
        if (!_cachedAreasHashes.ContainsKey(areas[index].hash))
          _cachedAreasHashes.Add(areas[index].hash, areas[index]);
      }
    }

    public CubicArea GetArea(string name)
    {
      CubicArea area = null;
      if (_cachedAreas != null)
        _cachedAreas.TryGetValue(name, out area);
      else
      {
        // Without the cache, the scan does not break, so among duplicate names it returns the last
        // one.
        for (int index = 0; index < areas.Length; index++)
        {
          if (areas[index].name == name)
            area = areas[index];
        }
      }

      return area;
    }

    public CubicArea GetArea(int hash)
    {
      CubicArea area = null;
      _cachedAreasHashes.TryGetValue(hash, out area);
      return area;
    }

    /// <summary>
    /// Returns the first containing area in array order, or null when no area contains the point.
    /// </summary>
    public CubicArea GetFirstInside(Vector3 point)
    {
      CubicArea area = null;
      for (int index = 0; index < areas.Length; index++)
      {
        if (areas[index].isInside(point))
        {
          area = areas[index];
          break;
        }
      }

      return area;
    }

    /// <summary>
    /// The result is a read-only wrapper over a new list, which is empty when no area matches.
    /// </summary>
    public IEnumerable<CubicArea> GetAllInside(Vector3 point)
    {
      var areasFound = new List<CubicArea>();
      for (int index = 0; index < areas.Length; index++)
      {
        if (areas[index].isInside(point))
          areasFound.Add(areas[index]);
      }

      return areasFound.AsReadOnly();
    }

    public void AddArea(CubicArea area)
    {
      // A clashing name is replaced with a fresh GUID string so the dictionary Add below cannot
      // throw. The array is copied into one that is a slot longer, with the new area last, and the
      // area is indexed by name in _cachedAreas.
      if (_cachedAreas.ContainsKey(area.name))
        area.name = Guid.NewGuid().ToString();
      CubicArea[] cubicAreaArray = new CubicArea[areas.Length + 1];
      for (int index = 0; index < areas.Length; ++index)
        cubicAreaArray[index] = areas[index];
      cubicAreaArray[areas.Length] = area;
      areas = cubicAreaArray;
      _cachedAreas.Add(area.name, area);
    }
  }
}
