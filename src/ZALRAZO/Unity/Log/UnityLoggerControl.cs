/*
 * Disables a fixed set of logging channels on the "UnityLogger" logger. Unity calls
 * RuntimeInitialize before the first scene loads, and it sets each channel listed in
 * disabledChannels to disabled through the registered ILogging implementation.
 */
using System;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Unity.Log
{
    public class UnityLoggerControl
    {
        /// <summary>
        /// Every name here is turned off at startup; adding or removing a name changes which
        /// channels stay silent.
        /// </summary>
        private static readonly String[] disabledChannels =
        {
            "XR", "NOTIFYMANAGER", "CAVE", "USER", "USER_INPUT", "USER_GROUNDED", "USER_TRANSLATE",
            "NAVIGATION", "LADDER", "REPLAY", "REPLAYMANAGER", "REPLAYMANAGER_UPDATE", "REPLAYMANAGER_DATA",
            "SERIALIZER", "SERIALIZATION", "DEFAULT_TIME", "PLAYMODE", "PLAYBACK", "POOL", "DEVICE",
            "TARGET", "SELECT_DEVICE", "TOOL", "TOOLBOX", "MOVER", "TELEPORTER", "HIGHLIGHT", "ACTIVITY",
            "UI", "UI_DIALOG", "UI_MESSAGE", "INPUT", "WR", "DTO", "REPORT", "CAD", "CAD_WINDOW",
            "THREAD", "LICENSE", "LICENSE_CORE", "BUILD", "BUILD_POSTPROCESSOR", "FQNM", "PACKAGE",
            "CLEANER", "TREEVIEW", "SNAPPING", "TABLET", "BAKED_LIGHTS_DISABLER", "EXTERNAL_PROCESS",
            "AVATAR", "AUDIO", "CLICKDELAY", "ASSEMBLY_MANAGER", "JSON", "EXECUTE_BEHAVIOUR", "LOGIC"
        };

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RuntimeInitialize()
        {
            UnityEngine.Debug.LogFormat("★ Initializing UnityLogger using DEBUG defines from Runtime");
            Initialize();
        }

        private static void Initialize()
        {
            foreach (var channel in disabledChannels)
            {
                // The ILogging implementation is looked up again for each channel, and every
                // listed name on the "UnityLogger" logger gets enabled = false.
                Implementator.Get<ILogging>().Get("UnityLogger", channel).enabled = false;
            }
        }
    }
}
