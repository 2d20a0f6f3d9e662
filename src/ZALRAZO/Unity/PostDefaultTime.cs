/*
 * Keeps one PostDefaultTime component reachable through the static instance property, which finds
 * one in the scene or creates a GameObject for it on first access. The component registers itself
 * in InstancePreOnAwake and unregisters in InstancePreOnDestroy. A quit flag, set on application
 * quit and cleared before the first scene load, stops new objects being created during shutdown.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class PostDefaultTime : DefaultTime
    {
        private static PostDefaultTime _instance;

        // Problem: OnDestroy is called when scripts recompile during editor play mode.
        // Does not recompile during runtime, so OnApplicationQuit will only be called once during runtime.
        // Solution:
        //			- OnDestroy -> used for editor mode niceties
        //			- OnApplicationQuit -> used for modifications during runtime (even in editor play mode)
        [System.NonSerialized] private static bool _applicationQuit;

        #region Singleton

        private static PostDefaultTime GetOrCreateInstance()
        {
            // Once applicationQuit is true, this returns _instance even when it is null, so
            // nothing new is created.
            if (_instance != null || applicationQuit) return _instance;

            // The found or created component is returned but not stored here, because _instance is
            // assigned only in InstancePreOnAwake.
            var instance = FindObjectOfType<PostDefaultTime>();
            if (instance == null)
            {
                var obj = new GameObject(nameof(PostDefaultTime));
                instance = obj.AddComponent<PostDefaultTime>();
                return instance;
            }
            return instance;
        }

        [UsedImplicitly]
        public static bool isInstantiated => _instance != null;

        [UsedImplicitly]
        public static PostDefaultTime instance => GetOrCreateInstance();

        [UsedImplicitly]
        public static bool applicationQuit => (PlayMode.application.isPlaying || PlayMode.application.isAboutToStop) && _applicationQuit;

        #endregion

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void BeforeGameLoad()
        {
            _applicationQuit = false;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AfterGameLoad()
        {

        }

        #region Functions

        protected override void InstancePreOnAwake()
        {
            // A second component finds the slot taken and leaves _instance pointing at the first
            // one.
            if (_instance == null || _instance.gameObject.IsDestroyed())
            {
                _instance = this;
            }
        }

        protected override void InstancePreOnDestroy()
        {
            // Only the registered component clears the field, so destroying a duplicate keeps the
            // original reachable.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        protected override void InstancePreOnApplicationQuit()
        {
            _applicationQuit = true;
        }

        protected override void InstancePostOnApplicationQuit()
        {
        }

        #endregion
    }
}
