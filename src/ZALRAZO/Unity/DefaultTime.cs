using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Base of the time singletons (<see cref="PreDefaultTime"/>, <see cref="PostDefaultTime"/>):
    /// the frame time sampled once per Update, readable from anywhere, and whether the application
    /// has the focus. The derived classes keep their singleton through the hooks.
    /// </summary>
    public abstract class DefaultTime : MonoBehaviour
    {
        private float _time;
        private bool _applicationFocus = true;

        /// <summary>
        /// The time singleton (the <see cref="PreDefaultTime"/> one).
        /// </summary>
        public static DefaultTime instance => PreDefaultTime.instance;

        /// <summary>
        /// Time.time as sampled at this component's last Update (Time.time before the first one).
        /// </summary>
        public float time => _time;

        public bool applicationFocus => _applicationFocus;

        protected abstract void InstancePreOnAwake();

        protected abstract void InstancePreOnDestroy();

        protected abstract void InstancePreOnApplicationQuit();

        protected abstract void InstancePostOnApplicationQuit();

        protected virtual void Awake()
        {
            InstancePreOnAwake();
            _time = Time.time;
        }

        protected virtual void Update()
        {
            _time = Time.time;
        }

        protected virtual void OnApplicationFocus(bool hasFocus)
        {
            _applicationFocus = hasFocus;
        }

        protected virtual void OnDestroy()
        {
            InstancePreOnDestroy();
        }

        protected virtual void OnApplicationQuit()
        {
            InstancePreOnApplicationQuit();
            InstancePostOnApplicationQuit();
        }
    }
}
