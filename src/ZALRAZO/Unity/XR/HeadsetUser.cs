/*
 * Base user for a head-mounted display. On Awake it hands its inspector-assigned left and right
 * VisualRays to UserBase, and each Update stretches every ray to the hit or reach distance
 * reported by the matching device. Input rays start at each tracked controller and fall back to
 * the user's own transform when no controller is assigned. A license change blurs the main camera
 * when restricted and turns the blur off when none. Camera properties map straight onto the
 * assigned Camera and Unity's XRSettings, and the replay hooks record and restore nothing.
 */
namespace ZALRAZO.Unity.XR
{
    using System;
    using UnityEngine;
    using UnityEngine.XR;
    using ZALRAZO.Utils;
    using ImageEffects = UnityStandardAssets.ImageEffects;
    using License = ZALRAZO.License;

    /// <summary>
    /// Base class to define a user that can use a virtual reality device like HMD
    /// </summary>
    public abstract class HeadsetUser : UserBase
    {
        #region Inspector fields

        #region mainCamera
        
        public Camera camera;

        #endregion

        #region cameraRig

        public GameObject cameraRig;

        #endregion

        #region visualRay
        
        public VisualRay right = new VisualRay(Side.Right);
        
        public VisualRay left = new VisualRay(Side.Left);
        #endregion

        #endregion

        private ImageEffects.BlurOptimized blur;
        #region Constructors

        protected HeadsetUser()
        {

        }

        #endregion
        #region MonoBehaviour Methods
        protected override void Awake()
        {
            base.Awake();
            base.right = right;
            base.left = left;
        }

        protected override void Start()
        {
            base.Start();
            // Goes through the collaborativeView setter, which sets XRSettings.showDeviceView to
            // false, so the headset image is not mirrored to the main window.
            collaborativeView = true;
        }

        protected override License.LicenseState applicationLicenseState {
            get {
                return base.applicationLicenseState;
            }
            set {
                // Only a real change does any work. The blur component is created once on the main
                // camera with size 0. Restricted enables it and tweens blurSize from 0 to 6 over 5
                // seconds, none disables it, and any other state leaves it as it is.
                if (base.applicationLicenseState != value) {
                    base.applicationLicenseState = value;
                    if (this.blur==null) {
                        this.blur = this.mainCamera.gameObject.GetComponentOrAdd<ImageEffects.BlurOptimized>();
                        this.blur.downsample = 0;
                        this.blur.blurSize = 0;
                        this.blur.blurIterations = 1;
                        this.blur.blurShader = Pool<Shader>.Get("Hidden/ZALRAZO/FastBlur");
                    }
                    switch (value) {
                        case License.LicenseState.restricted:
                            this.blur.enabled = true;
                            DG.Tweening.DOVirtual.Float(0,6,5,tweenValue => {
                                blur.blurSize = tweenValue;
                            });
                            break;
                        case License.LicenseState.none:
                            this.blur.enabled = false;
                            break;
                    }
                }
                
            }
        }
        
        protected override void Update()
        {
            base.Update();
            UpdateWand(right);
            UpdateWand(left);
        }
        
        /// <summary>
        /// Sets the ray object's z scale to half the reach: the hit distance when the device has a
        /// hit collider, otherwise the device's maximum distance. Example: a hit at 8 units gives a
        /// scale of 4. An infinite distance is still infinite after halving, so it is clamped to
        /// float.MaxValue.
        /// </summary>
        private void UpdateWand(VisualRay visualRay)
        {
            IUserDevice device = GetDevice(visualRay.side);
            if (device.activeHit.collider) {
                visualRay.ray.transform.localScale = new Vector3(1,1, device.activeHit.distance/2f);
            }
            else {
                float distance = device.distance / 2.0f;
                if (distance == Mathf.Infinity)
                {
                    distance = float.MaxValue;
                }
                visualRay.ray.transform.localScale = new Vector3 (1, 1, distance);
            }
        }
        #endregion
        #region IUserScene implementation
        /// <summary>
        /// Turns the whole rig around the body's position instead of around the rig origin.
        /// </summary>
        public override void Rotate(Vector3 axis, float angle)
        {
            transform.RotateAround(body.transform.position, axis, angle);
        }
        #endregion

        #region IUserRays implementation

        /// <summary>
        /// Starts the ray at the tracked controller for the side when one is assigned, otherwise at
        /// this user's transform; the pass argument is not used.
        /// </summary>
        public override Ray GetRay(Side side=Side.Right, RaycastPass pass = RaycastPass.Standard)
        {
            Transform gun = transform;
            switch (side) {
                case Side.Left:
                    if (left.trackedController) {
                        gun = left.trackedController.transform;
                    }
                    break;
                case Side.Right:
                    if (right.trackedController) {
                        gun = right.trackedController.transform;
                    }
                    break;
            }
            var ray = new Ray(gun.position, gun.forward);

            return ray;
        }
        #endregion
        #region IUser implementation

        public override Vector3 footPosition
        {
            get
            {
                // Takes the horizontal position from the head and the y from the rig's y minus the
                // user height. Example: a rig y of 1.7 and a height of 1.7 give a foot y of 0.
                Vector3 position = new Vector3(head.transform.position.x, transform.position.y - height, head.transform.position.z);
                return position;
            }
        }

        public override Quaternion orientation
        {
            get
            {
                return mainCamera.transform.rotation;
            }
        }

        public override Camera mainCamera => camera;


        public override float viewMaxDistance
        {
            get
            {
                return mainCamera.farClipPlane;
            }

            set
            {
                mainCamera.farClipPlane = value;
            }
        }

        /// <summary>
        /// True means the device view is not shown on the main window. It reads and writes the
        /// global XRSettings flag, not a per-instance value.
        /// </summary>
        public override bool collaborativeView
        {
            get
            {
                return !UnityEngine.XR.XRSettings.showDeviceView;
            }

            set
            {
                UnityEngine.XR.XRSettings.showDeviceView = !value;
            }
        }
        
        #endregion
        #region IReplay

        /// <summary>
        /// Saving and loading do nothing here; replayData always returns null and ignores
        /// assignments.
        /// </summary>
        public override void SaveData(long tick, long subtick)
        {
            
        }

        public override void LoadData(long tick, long subtick, float ratio)
        {
            
        }

        public override IReplayData replayData
        {
            get { return null; }
            set { }
        }

        #endregion
        #region structures

        /// <summary>
        /// Holds the inspector-assigned objects for one hand; the side is fixed at construction.
        /// </summary>
        [Serializable]
        public class VisualRay : IVisualRay
        {
            #region Property backings
            Side _side;

            bool _rayVisible = true;

            bool _controllerVisible = true;

            #endregion

            #region Inspector
            
            /// <summary>
            /// GameObject that has the position of the Vive Hand Controller
            /// </summary>
            public GameObject trackedController;

            /// <summary>
            /// GameObject with the Vive Hand Controller Prefab
            /// </summary>
            public GameObject meshController;

            /// <summary>
            /// Ray that fires from the controller
            /// </summary>
            public GameObject ray;
            
            #endregion

            public VisualRay(Side side) {
                _side = side;
            }
            
            /// <summary>
            /// Side property of the hand controller
            /// </summary>
            public Side side
            {
                get
                {
                    return _side;
                }
            }

            /// <summary>
            /// Tells if the ray is visible or not
            /// </summary>
            public bool rayVisible
            {
                get
                {
                    return _rayVisible;
                }

                set
                {
                    // Both visibility setters apply the value only when their GameObject is
                    // assigned. If the object is assigned later, this class does not push the
                    // stored value to it.
                    _rayVisible = value;
                    
                    // update
                    if (ray) {
                        ray.SetActive(_rayVisible);
                    }
                }
            }
            
            
            /// <summary>
            /// Tells if the controller is visible or not
            /// </summary>
            public bool controllerVisible
            {
                get
                {
                    return _controllerVisible;
                }

                set
                {
                    _controllerVisible = value;
                    
                    // update
                    if (meshController) {
                        meshController.SetActive(_controllerVisible);
                    }
                }
            }
        }

        #endregion
    }
}
