/*
 * Keeps one ControllerData for the active user and drives its blinking each frame. The component
 * lives on a single object, which is created on first access if no scene object has registered
 * itself in Awake. Init must be called once the active user is known: it builds the ControllerData
 * that matches the user's rig as a child and makes it the active one. Until then, Update does
 * nothing.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Highlight;
using Highlight = ZALRAZO.Unity.XR.Highlight;
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ControllerDataInstances : MonoBehaviour
    {
        private static ControllerDataInstances _instance = null;

        private bool _initDone;

        private ControllerData _activeControllerData;
        private ControllerData _viveControllerData;
        private ControllerData _riftControllerData;
        private ControllerData _caveControllerData;
        private ControllerData _classicControllerData;

        public Highlight.Color inputHighlightColor = Highlight.Color.cyan;

        public static ControllerDataInstances instance
        {
            get
            {
                return GetOrCreateInstance();
            }
        }

        public static ControllerDataInstances GetOrCreateInstance()
        {
            if (_instance == null)
            {
                ControllerDataInstances result;
                result = new GameObject("__DYNAMIC_ControllerDataInstances", typeof(ControllerDataInstances)).GetComponent<ControllerDataInstances>();
                _instance = result;

                return result;
            }
            else
            {
                return _instance;
            }
        }

        public ControllerData activeControllerData { get { return _activeControllerData; } }

        /// <summary>
        /// When another instance is already registered, the earlier instance's object is destroyed,
        /// not this one.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(_instance.gameObject);
            }
        }

        void OnDestroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Runs only once. Later calls keep the existing ControllerData even if the active user has
        /// changed.
        /// </summary>
        public void Init()
        {
            if (!_initDone)
            {
                UpdateControllerData();
                _initDone = true;
            }
        }

        void Update()
        {
            if (activeControllerData != null)
            {
                activeControllerData.UpdateBlink();
            }
        }

        /// <summary>
        /// Color and userType are set before Init because Init reads userType to find the parts and
        /// color to register the teleporter parts.
        /// </summary>
        private ControllerData CreateController(string name, ControllerData.UserType type)
        {
            ControllerData controllerData = new GameObject(name, typeof(ControllerData)).GetComponent<ControllerData>();
            controllerData.color = inputHighlightColor;
            controllerData.userType = type;
            controllerData.transform.SetParent(transform);
            controllerData.Init(NotifyManager.instance.activeUser);
            
            return controllerData;
        }

        /// <summary>
        /// Checks the user's rig in the order cave, vive, rift, classic. A user that is none of
        /// these leaves no active ControllerData.
        /// </summary>
        private void UpdateControllerData()
        {
            if (NotifyManager.instance.activeUser is CaveUser)
            {
                _caveControllerData = CreateController("CaveControllerData", ControllerData.UserType.cave);
                _activeControllerData = _caveControllerData;
            }
            else if (NotifyManager.instance.activeUser is ViveUser)
            {
                _viveControllerData = CreateController("ViveControllerData", ControllerData.UserType.vive);
                _activeControllerData = _viveControllerData;
            }
            else if (NotifyManager.instance.activeUser is RiftUser)
            {
                _riftControllerData = CreateController("RiftControllerData", ControllerData.UserType.rift);
                _activeControllerData = _riftControllerData;
            }
            else if (NotifyManager.instance.activeUser is ClassicUser)
            {
                _classicControllerData = CreateController("ClassicControllerData", ControllerData.UserType.classic);
                _activeControllerData = _classicControllerData;
            }
        }
    }
}
