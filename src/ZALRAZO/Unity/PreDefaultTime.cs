/*
 * Mirrors PostDefaultTime for PreDefaultTime. The static instance property returns the registered
 * component, or else a scene lookup result or a new GameObject, and stops creating objects once
 * application quit has been seen during play.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class PreDefaultTime : DefaultTime
    {
        private static PreDefaultTime _instance;
        [System.NonSerialized] private static bool _applicationQuit;

        #region Singleton

        private static PreDefaultTime GetOrCreateInstance()
        {
            // After quit, this can return null, so callers running during shutdown must handle a
            // missing instance.
            if (_instance != null || applicationQuit) return _instance;

            var instance = FindObjectOfType<PreDefaultTime>();
            if (instance == null)
            {
                var obj = new GameObject(nameof(PreDefaultTime));
                instance = obj.AddComponent<PreDefaultTime>();
                return instance;
            }
            return instance;
        }

        [UsedImplicitly]
        public static bool isInstantiated => _instance != null;

        [UsedImplicitly]
        public static PreDefaultTime instance => GetOrCreateInstance();

        [UsedImplicitly]
        public static bool applicationQuit => (PlayMode.application.isPlaying || PlayMode.application.isAboutToStop) && _applicationQuit;

        #endregion

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void BeforeGameLoad()
        {
            // Runs before the first scene loads, so a flag left set by an earlier run does not
            // block creation.
            _applicationQuit = false;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AfterGameLoad()
        {

        }

        #region Functions

        protected override void InstancePreOnAwake()
        {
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
            // From here on, applicationQuit stays true until play stops or the next run resets the
            // flag.
            _applicationQuit = true;
        }

        protected override void InstancePostOnApplicationQuit()
        {
        }

        #endregion
    }
}
