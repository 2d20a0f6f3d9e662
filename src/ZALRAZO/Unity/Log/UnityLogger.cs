/*
 * Writes named, indented log messages to the Unity console, each prefixed with the logger's name
 * in brackets and, for warnings, errors and exceptions, a severity tag. Each message is written
 * only while enabled is true. The indentLevel setter rebuilds a shared prefix string that every
 * later message includes. Exception messages are followed by a second console entry holding the
 * exception itself.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using ZALRAZO.Utils.Log;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.Log
{
    public class UnityLogger : ILogger
    {
        private string header;
        private string _name;
        private bool _enabled = true;

        private int _indent;
        private string indentPrefix = string.Empty;

        public UnityLogger(string name)
        {
            _name = name;
            // Built once here, so every message starts with "[name] ".
            header = $"[{name}] ";
        }

        ~UnityLogger()
        {
        }

        public string name => _name;

        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Each level adds two spaces, so a level of 3 gives a six-space prefix; zero or a negative
        /// level gives an empty prefix.
        /// </summary>
        public int indentLevel
        {
            get { return _indent; }
            set
            {
                _indent = value;
                var str = string.Empty;
                for (int i = 0; i < _indent; ++i)
                {
                    str += "  ";
                }
                indentPrefix = str;
            }
        }

        /// <summary>
        /// Calls made through the ILogger interface land in this empty body and return without
        /// logging. Only direct calls on UnityLogger reach the method below.
        /// </summary>
        void ILogger.Info(string format, params object[] paramList) { }
        /// <summary>
        /// Calls to this method are dropped at compile time unless LOG_INFO is defined where the
        /// call is made. Warn and Error do the same with LOG_WARNING and LOG_ERROR.
        /// </summary>
        [Conditional("LOG_INFO")]
        public void Info(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null)
                    Debug.LogFormat(header + indentPrefix + format, Context.Get(paramList));
                else
                    Debug.LogFormat(Context.Get(paramList), header + indentPrefix + format, paramList);
            }
        }

        void ILogger.Warn(string format, params object[] paramList) { }
        [Conditional("LOG_WARNING")]
        public void Warn(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null)
                    Debug.LogWarning(header + "[WARNING]" + indentPrefix + format, Context.Get(paramList));
                else
                    Debug.LogWarningFormat(Context.Get(paramList), header + "[WARNING]" + indentPrefix + format, paramList);
            }
        }

        void ILogger.Error(string format, params object[] paramList) { }
        [Conditional("LOG_ERROR")]
        public void Error(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null)
                    Debug.LogError(header + "[ERROR]" + indentPrefix + format, Context.Get(paramList));
                else
                    Debug.LogErrorFormat(Context.Get(paramList), header + "[ERROR]" + indentPrefix + format, paramList);
            }
        }

        /// <summary>
        /// Unlike Info, Warn and Error, this interface body forwards to the public method, so
        /// exceptions are logged through either path.
        /// </summary>
        void ILogger.Exception(Exception exception, string format, params object[] paramList)
        {
            Exception(exception, format, paramList);
        }

        /// <summary>
        /// This method has no Conditional attribute, so it runs in every build whenever enabled is
        /// true. Both console entries get the same context from Context.Get(paramList).
        /// </summary>
        public void Exception(Exception exception, string format, params object[] paramList)
        {
            if (enabled)
            {
                Debug.LogErrorFormat(Context.Get(paramList), header + "[EXCEPTION]" + indentPrefix + format, paramList);
                Debug.LogException(exception, Context.Get(paramList));
            }
        }
    }
}
