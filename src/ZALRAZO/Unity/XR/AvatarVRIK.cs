/*
 * Drives a FinalIK VRIK avatar from the active user. Start builds a separate VRIK@name object with
 * Head, RightHand and LeftHand children. The IK setter makes these the solver's head and arm
 * targets and clears the leg targets. The user arrives through an active_user_change message or by
 * polling NotifyManager in Update. Each frame, Update copies head and hand poses onto those
 * targets, preferring child transforms named IK. It also moves the avatar under the user and sets
 * each arm weight to 0 or 1 from noise filtering and a hand-to-head range.
 */
using RootMotion.FinalIK;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System.Diagnostics;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{

    public class AvatarVRIK : MonoBehaviour
    {
        public Transform referenceHeadTop;
        public Transform referenceHead;
        public Transform referenceBottom;

        private float _modelTotalHeight;
        private float _modelNeckToHeadHeight;

        private Transform localRoot;
        private Transform localHead;
        private Transform localLeftHand;
        private Transform localRightHand;

        private Transform headIK;
        private Transform leftHandIK;
        private Transform rightHandIK;

        private IHuman _human;
        private VRIK _IK;
        public IHuman human
        {
            // This setter acts only when the user actually changes, and setting null just clears
            // _human while keeping the earlier IK children and heights. It is called only from
            // OnMessage and Update, both after Start, so the local targets exist when IK is
            // assigned.
            private set
            {
                if (_human != value)
                {
                    _human = value;
                    if (_human != null)
                    {
                        IK = GetComponent<VRIK>();

                        headIK = human.head.transform.Find("IK");
                        rightHandIK = human.rightHand.transform.Find("IK");
                        leftHandIK = human.leftHand.transform.Find("IK");

                        // Measures the model from its reference points; e.g. a head top at y 1.8
                        // and a bottom at 0 give 1.8, and a head at 1.6 gives 0.2 for
                        // _modelNeckToHeadHeight.
                        _modelTotalHeight = Mathf.Abs(referenceHeadTop.position.y - referenceBottom.position.y);
                        _modelNeckToHeadHeight = Mathf.Abs(referenceHeadTop.position.y - referenceHead.position.y);
                    }
                }
            }

            get
            {
                return _human;
            }

        }

        public VRIK IK
        {
            get
            {
                return _IK;
            }

            // Each assignment rebinds the solver's head and arm targets to the local transforms
            // and clears both leg targets.
            set
            {
                _IK = value;
                if (_IK)
                {
                    _IK.solver.spine.headTarget = localHead;
                    _IK.solver.leftArm.target  = localLeftHand;
                    _IK.solver.rightArm.target = localRightHand;
                    _IK.solver.leftLeg.target = null;
                    _IK.solver.rightLeg.target = null;
                }
            }
        }

        [Header("Transform Noise Reduction")]
        public bool enableNr = true;
        public TransformNoiseReduction nrRightHand;
        public TransformNoiseReduction nrLeftHand;

        /// <summary>
        /// The settings for VRIK calibration.
        /// </summary>
        [Header("Transform Noise calibration")]
        [Tooltip("The settings for VRIK calibration.")]
        public VRIKCalibrator.Settings settings;

        public float handToHeadMaxDistance = 1f;

        /// <summary>
        /// Shared by every instance and filled lazily by the logger property.
        /// </summary>
        private static ZALRAZO.Utils.Log.ILogger _logger;

        void Start()
        {
            // The root is not parented to the avatar, so moving the avatar does not move the
            // targets; Update sets their world poses each frame.
            GameObject goRoot = new GameObject("VRIK@" + name);
            localRoot = goRoot.transform;
            localRoot.position = transform.position;


            GameObject goHead = new GameObject("Head");
            localHead = goHead.transform;
            localHead.parent = goRoot.transform; //1

            GameObject goRightHand = new GameObject("RightHand");
            localRightHand = goRightHand.transform;
            localRightHand.parent = goRoot.transform; //2

            GameObject goLeftHand = new GameObject("LeftHand");
            localLeftHand = goLeftHand.transform;
            localLeftHand.parent = goRoot.transform; //2


            // Subscribes here and unsubscribes in OnDestroy, whose check skips the unsubscribe
            // when NotifyManager is already gone.
            NotifyManager.instance.OnMessage += OnMessage;
        }

        void OnDestroy()
        {
            if (NotifyManager.instance)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                case "active_user_change":
                    if (sender is NotifyManager)
                    {
                        human = NotifyManager.instance.activeUser;
                    }
                    break;
                default:
                    break;
            }

            // A teleport message sent from the current user's own object snaps the avatar under
            // the user, and the solver is then reset from that new position.
            if (sender != null && human != null && sender.gameObject == human.gameObject && message == "user_teleport_peri")
            {
                SetPosition(human);
                IK.solver.Reset();
            }
        }

        private void SetPosition(IHuman human)
        {
            Vector3 position = human.transform.position;
            // Lowers the avatar by the user's height; e.g. a user at y 1.7 with height 1.7 puts
            // the avatar at y 0.
            position.y = (human.transform.position.y - human.height);
            transform.position = position;
        }

        void Update()
        {
            if (human == null)
            {
                // Polls for a user until one exists, but only once NotifyManager is instantiated.
                if (NotifyManager.isInstantiated)
                {
                    human = NotifyManager.instance.activeUser;
                }
            }

            if (human != null)
            {
                // The head target follows the head's IK child if one was found, otherwise the head
                // itself.
                if (headIK == null)
                {
                    localHead.position = human.head.transform.position;
                    localHead.rotation = human.head.transform.rotation;
                }
                else
                {
                    localHead.position = headIK.position;
                    localHead.rotation = headIK.rotation;
                }

                SetPosition(human);

                // The right hand looks along -right and the left along +right, both with the
                // hand's forward as up, which mirrors the two sides.
                UpdateArm(localRightHand, rightHandIK, human.rightHand.transform, -human.rightHand.transform.right, human.rightHand.transform.forward, nrRightHand, IK.solver.rightArm);
                UpdateArm(localLeftHand, leftHandIK, human.leftHand.transform, human.leftHand.transform.right, human.leftHand.transform.forward, nrLeftHand, IK.solver.leftArm);

            }
        }

        private void UpdateArm(Transform local, Transform referenceIK, Transform humanHand, Vector3 lookRotationForward, Vector3 lookRotationUp, TransformNoiseReduction nr, IKSolverVR.Arm armSolver)
        {
            if (referenceIK == null)
            {
                local.position = humanHand.position;
                local.rotation = Quaternion.LookRotation(lookRotationForward, lookRotationUp);
            }
            else
            {
                local.position = referenceIK.position;
                local.rotation = referenceIK.rotation;
            }

            // The weight is binary. It is 1 only when the filter's distanceOverload is true and
            // the filtered hand lies within handToHeadMaxDistance of the head, or whenever
            // enableNr is off; e.g. a filtered hand 1.3 m away gives 0.
            float target = 0f;

            // The filter keeps updating even when enableNr is off, so its state stays current.
            nr.Update(humanHand, false);

            if (nr.distanceOverload.value || enableNr == false)
            {
                if (Vector3.Distance(nr.position.value, _human.head.transform.position) <= handToHeadMaxDistance || enableNr == false)
                {
                    target = 1f;
                }
            }

            armSolver.positionWeight = target;
            armSolver.rotationWeight = target;
        }

        [ContextMenu("Calibrate")]
        void Calibrate()
        {
            Transform headTracker = human.head.transform;
            Transform bodyTracker = null;
            Transform leftHandTracker = human.leftHand.transform;
            Transform rightHandTracker = human.rightHand.transform;
            Transform leftFootTracker = null;
            Transform rightFootTracker = null;

            IK.solver.spine.positionWeight = 0f;
            IK.solver.spine.rotationWeight = 0f;
            IK.solver.spine.pelvisRotationWeight = 0f;
            IK.solver.spine.pelvisPositionWeight = 0f;
            IK.solver.rightArm.positionWeight = 0f;
            IK.solver.rightArm.rotationWeight = 0f;
            IK.solver.leftArm.positionWeight = 0f;
            IK.solver.leftArm.rotationWeight = 0f;
            IK.solver.rightLeg.positionWeight = 0f;
            IK.solver.rightLeg.rotationWeight = 0f;
            IK.solver.leftLeg.positionWeight = 0f;
            IK.solver.leftLeg.rotationWeight = 0f;

            IK.UpdateSolverExternal();

            VRIKCalibrator.Calibrate (IK, settings, headTracker, bodyTracker, leftHandTracker, rightHandTracker, leftFootTracker, rightFootTracker);
        }

        void OnDrawGizmos()
        {
            // localHead exists only after Start, so these gizmos draw in play mode; the hand
            // spheres show filtered positions, not raw ones.
            if (localHead)
            {
                Color color = Color.magenta;
                color.a = 0.8f;
                Gizmos.color = color;
                Gizmos.DrawSphere(localHead.transform.position, 0.1f);
                Gizmos.DrawSphere(nrRightHand.position.value, 0.05f);
                Gizmos.DrawSphere(nrLeftHand.position.value, 0.05f);
            }
        }

        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Looked up on first use; if no ILogging implementation is registered it stays
                // null, and the lookup repeats on the next access.
                if (_logger == null)
                {
                    ILogging loggerEngine = Implementator.Get<ILogging>();
                    if (loggerEngine != null)
                    {
                        _logger = loggerEngine.Get("UnityLogger", "AVATAR");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these helpers are removed at compile time unless DEBUG_AVATAR is defined.
        /// </summary>
        [Conditional("DEBUG_AVATAR")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_AVATAR")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_AVATAR")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }

}
