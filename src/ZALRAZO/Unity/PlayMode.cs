/*
 * Tracks play state for the editor and for the running application as two StateItem objects that
 * raise a change event, and records the main thread id. Initialize runs before the first scene
 * loads, taking the current thread as the main one and marking the application as playing;
 * EditorFinalize records the thread id again and marks the application stopped. PlayModeChanged
 * subscribes to the editor item only, and nothing in this class sets that item's state. Quit also
 * leaves play mode in the editor. Logging goes through a lazily fetched logger and is compiled in
 * only when DEBUG_PLAYMODE is defined.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using Thread = System.Threading.Thread;

namespace ZALRAZO.Unity
{
    public static class PlayMode
    {
        public enum State
        {
            Stopped, 
            Playing, 
            Paused, 
            /// <summary>
            /// AboutToStop, AboutToPlay and AboutToPlayAsPaused are only stored and compared here;
            /// no code in this class assigns them.
            /// </summary>
            AboutToStop, 
            AboutToPlay, 
            AboutToPlayAsPaused
        }
        
        /// <summary>
        /// Holds one named State. Setting state to a different value raises StateChanged with the
        /// old and new values, while Init assigns without raising anything.
        /// </summary>
        public class StateItem
        {
            private string _name;
            private State _state;

            public StateItem(string name)
            {
                _name = name;
            }
            
            public void Init(State initState)
            {
                _state = initState;
            }

            public State state
            {
                get { return _state; } 
                set
                {
                    // The event fires before the field is assigned, so a handler that reads state
                    // still sees the old value. Assigning the same value raises nothing.
                    if(_state != value)
                    {
                        OnStateChanged(_state, value);
                        _state = value;                        
                    }
                }
            }

            public event Action<State, State> StateChanged;

            private void OnStateChanged(State currentState, State changedState)
            {
                if(StateChanged != null)
                {
                    StateChanged(currentState, changedState);   
                }
            }
            
            public bool isStopped
            {
                get
                {
                    return state == State.Stopped;
                }
            }

            public bool isPlaying
            {
                get
                {
                    return state == State.Playing;
                }
            }

            public bool isPaused
            {
                get
                {
                    return state == State.Paused;
                }
            }

            public bool isAboutToStop
            {
                get
                {
                    return state == State.AboutToStop;
                }
            }

            public bool AboutToPlay
            {
                get
                {
                    return state == State.AboutToPlay;
                }
            }

            public bool AboutToPlayAsPaused
            {
                get
                {
                    return state == State.AboutToPlayAsPaused;
                }
            }
        }
        
        [NonSerialized]
        private static bool _isEditor = false;
        [NonSerialized]
        private static int _mainThreadId = 0;
        
        [NonSerialized]
        private static StateItem _editor = new StateItem("Editor");
        [NonSerialized]
        private static StateItem _application = new StateItem("Application");
        
        static MethodInfo unityEditorApplicationSetIsPlaying = null;

        /// <summary>
        /// Application.isEditor is read once here and cached.
        /// </summary>
        static PlayMode()
        {
            _isEditor = Application.isEditor;            
        }

        public static bool isEditor
        {
            get
            {
                return _isEditor;
            }
        }

        public static int mainThreadId
        {
            get
            {
                return _mainThreadId;
            }
        }

        /// <summary>
        /// Compares against whichever id was last recorded; before any recording the stored value
        /// is 0.
        /// </summary>
        public static bool isMainThread
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId == _mainThreadId;
            }
        }

        public static StateItem editor
        {
            get
            {
                return _editor;
            }
        }

        public static StateItem application
        {
            get
            {
                return _application;
            }
        }

        public static event Action<State, State> PlayModeChanged
        {
            add
            {
                editor.StateChanged += value;
            }
            
            remove
            {
                editor.StateChanged -= value;
            }
        }

        /// <summary>
        /// BeforeSceneLoad runs this on the main thread before the first scene loads, which is why
        /// the current thread id is recorded as the main one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize()
        {
            InitMainThreadID();
            if(Application.isPlaying)
            {
                _application.state = State.Playing;
            }
        }
        
        public static void InitMainThreadID()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        
        public static void EditorFinalize()
        {
            InitMainThreadID();
            application.state = State.Stopped;
        }
        
        public static void Quit()
        {
            // Only in the editor, and only until a setter is found, assemblies whose names start
            // with UnityEditor are scanned. The search looks for a type whose full name contains
            // EditorApplication and that has a public static isPlaying property; its setter is
            // cached for later calls.
            if(isEditor && unityEditorApplicationSetIsPlaying == null)
            {
                var assemblys = AppDomain.CurrentDomain.GetAssemblies();
                foreach(var assembly in assemblys)
                {
                    if(assembly.FullName.StartsWith("UnityEditor"))
                    {
                        foreach(var type in assembly.GetTypes())
                        {
                            if(type.FullName.Contains("EditorApplication"))
                            {
                                var isPlayingProperty = type
                                    .GetProperty("isPlaying", BindingFlags.Static | BindingFlags.Public);
                                if(isPlayingProperty != null)
                                {
                                    unityEditorApplicationSetIsPlaying = isPlayingProperty.GetSetMethod();
                                }
                                // Stops scanning this assembly's types once a setter has been
                                // found.
                                if(unityEditorApplicationSetIsPlaying != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Application.Quit ends a built player; in the editor, setting isPlaying to false
            // through the cached setter ends play mode.
            Application.Quit();
            if(unityEditorApplicationSetIsPlaying != null)
            {
                unityEditorApplicationSetIsPlaying.Invoke(null, new object[]{ false });
            }
        }
        
        static ZALRAZO.Utils.Log.ILogger _logger;
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // The logger comes from whatever ILogging Implementator.Get returns and is then
                // cached. If none is available it stays null, and the lookup is retried on the
                // next access.
                if(_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if(logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "PLAYMODE");
                    }
                }
                
                return _logger;
            }
        }
        
        /// <summary>
        /// Conditional removes calls to these methods, including evaluation of their arguments,
        /// unless DEBUG_PLAYMODE is defined where the call is compiled.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")] 
        public static void Log(string format, params object[] paramList)
        {
            PlayMode.logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")] 
        public static void LogWarning(string format, params object[] paramList)
        {
            PlayMode.logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PLAYMODE")] 
        public static void LogError(string format, params object[] paramList)
        {
            PlayMode.logger.Error(format, paramList);
        }
    }
}
