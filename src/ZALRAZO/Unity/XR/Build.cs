/*
 * Holds the settings for a build on a scene component: which scene paths to include, where the
 * output goes, and a set of player options, all serialized so they can be edited on the component.
 * GetOutputPath turns an Output choice, a target name and manifest data into a folder path, and
 * GetOutputDisplayNames calls it once for each choice to produce labels. A lazily created logger
 * backs three logging helpers, and calls to those helpers are compiled in only when DEBUG_BUILD is
 * defined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Log;
using UnityEngine;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Build")]
    public class Build : MonoBehaviour
    {        
        /// <summary>
        /// Marker entry for the scenes list. Its leading dollar sign keeps it apart from any real
        /// asset path, and the default list places it after the intro scene.
        /// </summary>
        public const string UNITY_ACTIVE_SCENE = "$UNITY_ACTIVE_SCENE";

        public enum Output
        {
            BuildDirectory,
            ApplicationDirectory,
        }

        [Serializable]
        public class Options
        {
            [SerializeField]
            public bool Development = false;

            [SerializeField]
            public bool AllowDebugging = false;

            [SerializeField]
            public bool ConnectWithProfiler = false;

            [SerializeField]
            public bool ConnectToHost = false;

            [SerializeField]
            public bool BuildScriptsOnly = false;

            [SerializeField]
            public bool Il2CPP = false;
        }

        /// <summary>
        /// Order is kept as listed, so by default the intro scene comes first and the marker
        /// second.
        /// </summary>
        public List<string> scenes = new List<string> {"Assets/Plugins/ZALRAZO/Assets/_Corporate/Scenes/Intro.unity", UNITY_ACTIVE_SCENE};

        public Output output;

        [SerializeField]
        public Options options = new Options();

        /// <summary>
        /// Unknown enum values fall through the switch and return an empty string. BuildDirectory
        /// gives buildPath/target/productName. ApplicationDirectory gives
        /// appRootPath/target/"applicationName date", with today's local date in year.month.day
        /// form, so the same inputs give a different path on a different day.
        /// </summary>
        public static string GetOutputPath(Output output, string target, Manifest.Data manifestData) {
            string outputPath = string.Empty;
            switch (output)
            {
                case Output.BuildDirectory:
                    outputPath = PathEx.CombinePaths(XREnvironment.buildPath, target, manifestData.productName);
                    break;
                case Output.ApplicationDirectory:
                    outputPath = Path.Combine(XREnvironment.appRootPath, target);
                    var appName = string.Format("{0} {1:yyyy.MM.dd}", manifestData.applicationName, DateTime.Now);
                    outputPath = Path.Combine(outputPath, appName);
                    break;
            }

            return outputPath;
        }

        /// <summary>
        /// The array order matches the Output enum values, so index i holds the path for (Output)i.
        /// </summary>
        public string[] GetOutputDisplayNames(string target, Manifest.Data manifestData)
        {
            return new[] {
                GetOutputPath(Output.BuildDirectory, target, manifestData),
                GetOutputPath(Output.ApplicationDirectory, target, manifestData)
            };
        }

        static ILogger _logger;

        /// <summary>
        /// Created on first access from the registered ILogging implementation. If none is
        /// registered yet, this returns null and tries again on the next access.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if(_logger == null) {
                    var logging = Implementator.Get<ILogging>();
                    if(logging != null) {
                        _logger = logging.Get("UnityLogger", "BUILD");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Because of Conditional, the whole call, including evaluation of its arguments, is
        /// dropped unless DEBUG_BUILD is defined where the call is compiled.
        /// </summary>
        [Conditional("DEBUG_BUILD")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_BUILD")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_BUILD")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
