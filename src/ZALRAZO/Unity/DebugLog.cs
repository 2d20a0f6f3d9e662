/*
 * Logs through Unity's console with this component as context, so clicking a message selects its
 * object.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity
{
    public class DebugLog : MonoBehaviour
    {
        /// <summary>
        /// Log compiles in when any of the three symbols is defined, Warn needs WARN or ERROR, and
        /// Error needs ERROR; e.g. DEBUG_LEVEL_WARN enables Log and Warn. ComponentName always
        /// compiles.
        /// </summary>
        [Conditional("DEBUG_LEVEL_LOG")]
        [Conditional("DEBUG_LEVEL_WARN")]
        [Conditional("DEBUG_LEVEL_ERROR")]
        public void Log(string text)
        {
            Debug.Log(text, this);
        }

        [Conditional("DEBUG_LEVEL_WARN")]
        [Conditional("DEBUG_LEVEL_ERROR")]
        public void Warn(string text)
        {
            Debug.LogWarning(text, this);
        }

        [Conditional("DEBUG_LEVEL_ERROR")]
        public void Error(string text)
        {
            Debug.LogError(text, this);
        }

        public void ComponentName(MonoBehaviour monoBehaviour)
        {
            Debug.LogFormat(this, "{0}<{1}>", monoBehaviour.name, monoBehaviour.GetType().Name);
        }
    }
}
