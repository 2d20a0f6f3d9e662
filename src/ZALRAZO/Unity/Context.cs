/*
 * Returns the first argument that is a UnityEngine.Object. Returns null when the list is null or
 * empty, or when no argument matches; later matches are ignored.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
  public static class Context
  {
    public static Object Get(params object[] paramList)
    {
      Object context = null;
      if (paramList != null)
      {
        for (int index = 0; index < paramList.Length; index++)
        {
          if (paramList[index] is Object)
          {
            context = paramList[index] as Object;
            break;
          }
        }
      }

      return context;
    }
  }
}
