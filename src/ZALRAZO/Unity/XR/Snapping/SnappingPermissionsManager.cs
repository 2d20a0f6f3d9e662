/*
 * Translates snapping permissions between names, int ids and a global index in which
 * settings.defaultPermissions come first and customPermissions follow. The settings asset is
 * assigned lazily, and only in the editor outside play mode. There a public static
 * GetOrCreatePermissionSettings, found by reflection on a type whose full name contains
 * SnappingPermissionsManagerEditor, is invoked; elsewhere nothing is assigned and settings stays
 * null. SnappingOptions adds this component when missing and calls OnValidate to trigger that
 * assignment.
 */
using ZALRAZO.Unity;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Handles permission
    /// </summary>
    [AddComponentMenu("ZALRAZO/Snapping/SnappingPermissionsManager")]
    [Serializable]
    public class SnappingPermissionsManager : MonoBehaviour
    {
        public const string __EXTENSION = "perm";

        [SerializeField]
        private SnappingPermissionSettings _settings;

        /// <summary>
        /// Reading it retries the assignment while the field is null, so every lookup below depends
        /// on a settings asset being available.
        /// </summary>
        public SnappingPermissionSettings settings
        {
            get
            {
                if(_settings == null)
                {
                    AssignPermissionSettings();
                }
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// Cached after a successful search, so the assembly scan runs only until the method is
        /// found.
        /// </summary>
        private MethodInfo getOrCreatePermissionSettingsMethod = null;

        private SnappingPermissionSettings CreatePermissionSettings()
        {
            SnappingPermissionSettings sett = null;

            // In play mode or a built player the method returns null.
            if (PlayMode.isEditor && !PlayMode.application.isPlaying)
            {
                if (getOrCreatePermissionSettingsMethod == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        foreach (Type type in assembly.GetTypes())
                        {
                            // Matches by substring of the full name, so a namespaced editor type
                            // is found.
                            if (type.FullName.Contains("SnappingPermissionsManagerEditor"))
                            {
                                getOrCreatePermissionSettingsMethod = type.GetMethod("GetOrCreatePermissionSettings", BindingFlags.Static | BindingFlags.Public);

                                if (getOrCreatePermissionSettingsMethod != null)
                                    break;
                            }
                        }
                    }
                }


                if (getOrCreatePermissionSettingsMethod != null)
                {
                    Debug.LogFormat("{0}", "SnappingPermissionsManagerEditor.GetOrCreatePlayerSettings");
                    // The method takes no arguments and must return a SnappingPermissionSettings,
                    // or the cast throws.
                    sett = (SnappingPermissionSettings)getOrCreatePermissionSettingsMethod.Invoke(null, new object[0]);
                }
                else
                    Debug.LogWarning("SnappingPermissionsManagerEditor.GetOrCreatePermissionSettings not found in ANY assembly !");
            }

            return sett;
        }

        public void OnValidate()
        {
            if (_settings == null)
            {
                AssignPermissionSettings();
            }
        }

        [ContextMenu("Create or assign default SnappingPermissionSettings")]
        private void AssignPermissionSettings()
        {
            _settings = CreatePermissionSettings();
        }

        /// <summary>
        /// Returns the global index: guid 0 always maps to 0, defaults are searched before customs,
        /// a custom match is offset by the default count, and -1 means no match. Example: with 3
        /// defaults, a guid at customPermissions[1] gives 4.
        /// </summary>
        public int GetIndexFromGuid(int guid)
        {
            int index = -1;
            if (guid == 0)
            {
                index = 0;
            }
            else
            {
                for (int i = 0; i < settings.defaultPermissions.Length; i++)
                {
                    if (settings.defaultPermissions[i].guid == guid)
                    {
                        index = i;
                        break;
                    }
                }

                if (index == -1)
                {
                    for (int i = 0; i < settings.customPermissions.Length; i++)
                    {
                        if (settings.customPermissions[i].guid == guid)
                        {
                            index = i + settings.defaultPermissions.Length;
                            break;
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Inverse of GetIndexFromGuid: indices below the default count read defaults, and the rest
        /// read customPermissions at index minus that count, so with 3 defaults index 4 gives
        /// customPermissions[1]. Indices outside both arrays throw IndexOutOfRangeException.
        /// </summary>
        public int GetGuidFromIndex(int globalIndex)
        {
            int guid = -1;

            if (globalIndex < settings.defaultPermissions.Length)
            {
                guid = settings.defaultPermissions[globalIndex].guid;
            }
            else
            {
                guid = settings.customPermissions[globalIndex - settings.defaultPermissions.Length].guid;
            }

            return guid;
        }

        /// <summary>
        /// Returns "none" when no permission has the guid. The same string is the not-found flag,
        /// so a default named "none" still lets the custom search run, and a custom match replaces
        /// it.
        /// </summary>
        public string GetNameFromGuid(int guid)
        {
            string name = "none";

            for (int i = 0; i < settings.defaultPermissions.Length; i++)
            {
                if (settings.defaultPermissions[i].guid == guid)
                {
                    name = settings.defaultPermissions[i].name;
                    break;
                }
            }

            if (name == "none")
            {
                for (int i = 0; i < settings.customPermissions.Length; i++)
                {
                    if (settings.customPermissions[i].guid == guid)
                    {
                        name = settings.customPermissions[i].name;
                        break;
                    }
                }
            }

            return name;
        }

        /// <summary>
        /// Exact, case-sensitive name match; the first match wins, defaults before customs, and -1
        /// means not found.
        /// </summary>
        public int GetGuidFromName(string name)
        {
            int guid = -1;

            for (int i = 0; i < settings.defaultPermissions.Length; i++)
            {
                if (settings.defaultPermissions[i].name == name)
                {
                    guid = settings.defaultPermissions[i].guid;
                    break;
                }
            }

            if(guid == -1)
            {
                for (int i = 0; i < settings.customPermissions.Length; i++)
                {
                    if (settings.customPermissions[i].name == name)
                    {
                        guid = settings.customPermissions[i].guid;
                        break;
                    }
                }
            }

            return guid;
        }


        public string[] GetAllPermissionNames()
        {
            // Names are in global index order, so names[i] belongs to GetGuidFromIndex(i).
            string[] names = new string[settings.defaultPermissions.Length + settings.customPermissions.Length];
            int index = settings.defaultPermissions.Length;
            for (int i = 0; i < index; i++)
            {
                names[i] = settings.defaultPermissions[i].name;
            }

            for (int i = 0; i < settings.customPermissions.Length; i++)
            {
                names[index + i] = settings.customPermissions[i].name;
            }

            return names;
        }


        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // Resolved on first read; stays null and is retried while no ILogging
                // implementation is registered.
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "Snapping");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Logs a message
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void Log(string format, params object[] paramList)
        {
            // Compiled out with its arguments unless DEBUG_SNAPPING is defined at the call site.
            logger.Info(format, paramList);
        }

        /// <summary>
        /// Logs a warning
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        /// <summary>
        /// Logs an error
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_SNAPPING")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
