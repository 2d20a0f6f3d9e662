/*
 * Drives a FinalIK full-body biped avatar from the active user supplied by NotifyManager. Start
 * caches the user, the IK component and the Animator, and pins the head effector under the user's
 * head. Update places the avatar root under the user's body and runs head and hand tracking
 * through noise-reduction and range checks. It then sets body, head and hand effector weights by
 * user kind: CaveUser, ViveUser or other. LateUpdate turns the user's frame-to-frame velocity into
 * the Forward, Right and Up animator parameters.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Avatar : MonoBehaviour
    {
        /// <summary>
        /// Holds the user's velocity projected on the user's own forward, right and up axes, in
        /// metres per second; LateUpdate writes it and pushes it to the Animator.
        /// </summary>
        public struct AnimState
        {
            public float forward;
            public float right;
            public float up;
        }

        public AnimState animState = new AnimState();

        public bool debug;
        public bool active = true;

        // Gameobjects
        public FBBIKHeadEffector headEffector;
        public Transform modelHead;
        
        /// <summary>
        /// These filters take the raw head and hand transforms each frame while applyBand is on,
        /// and their distance output feeds the matching range checks below.
        /// </summary>
        [Header("Transform Noise Reduction")]
        public TransformNoiseReduction nrHead;
        public TransformNoiseReduction nrLeftHand;
        public TransformNoiseReduction nrRightHand;

        /// <summary>
        /// A false value here zeroes the weight of the matching effector; for the head, it zeroes
        /// every effector.
        /// </summary>
        [Header("Range")]
        public BoolOverload bandDistHead;
        public BoolOverload bandDistRightHand;
        public BoolOverload bandDistLeftHand;

        private FullBodyBipedIK _IK;
        private IHuman _human;
        private Animator _animator;

        public FullBodyBipedIK IK
        {
            get
            {
                return _IK;
            }
        }

        public IHuman user
        {
            get
            {
                return _human;
            }
        }

        /// <summary>
        /// Height of the body effector above the avatar root, in metres, before the crouch
        /// correction in Update.
        /// </summary>
        public float modelMiddleHeight = 0.9f; //m
        /// <summary>
        /// A hand farther than this from the head, in metres, gets zero effector weight.
        /// </summary>
        public float handToHeadMaxDistance = 1f;

        /// <summary>
        /// Each factor is 0 or 1 and multiplies into the effector weights, and both hand weights
        /// are also multiplied by the body factor.
        /// </summary>
        private float bodyEffectorWeightFactor;
        private float leftHandEffectorWeightFactor;
        private float rightHandEffectorWeightFactor;

        public bool applyBand = true;

        private void Start()
        {
            // If there is no active user, _IK stays null and Update does nothing; the head
            // effector reparenting below is skipped as well.
            _human = NotifyManager.instance.activeUser;

            if (_human == null)
            {
                Debug.LogWarning("No active User");
            }
            else
            {
                _IK = GetComponent<FullBodyBipedIK>();
                // Starts with the body effector fully weighted, and Update overrides this every
                // frame.
                _IK.solver.bodyEffector.positionWeight = 1f;
            }

            // LateUpdate uses this Animator without a null check once a user exists.
            _animator = GetComponent<Animator>();

            if (headEffector && _human != null)
            {
                // Parenting the head effector to the tracked head with zero local offset makes it
                // follow the head without a per-frame copy.
                headEffector.transform.parent = _human.head.transform;
                headEffector.transform.localPosition = Vector3.zero;
                headEffector.transform.localRotation = Quaternion.identity;
            }
        }

        private Vector3 bodyEffectorPos = Vector3.zero;

        private void Update()
        {
            if (!active)
                return;

            if (_human != null && _IK != null)
            {
                // Lowers the body position by the user's height; e.g. a body at y 1.7 with height
                // 1.7 puts the root at y 0.
                bodyEffectorPos = _human.body.transform.position;
                bodyEffectorPos.y -= _human.height;
                transform.position = (bodyEffectorPos);

                // Filters and range checks update only while applyBand is set, and when it is off
                // their values are not read below, so stale state has no effect.
                if (applyBand)
                {
                    //zone helper
                    nrHead.Update(_human.head.transform, false);
                    nrRightHand.Update(_human.rightHand.transform, false);
                    nrLeftHand.Update(_human.leftHand.transform, false);

                    bandDistHead.Update(nrHead.distance);
                    bandDistRightHand.Update(nrRightHand.distance);
                    bandDistLeftHand.Update(nrLeftHand.distance);
                }

                // When the head leaves its range, the body factor drops to 0, which also zeroes
                // the head and both hand effectors because they all multiply by it.
                if (applyBand && bandDistHead.value == false)
                {
                    bodyEffectorWeightFactor = 0f;
                }
                else
                {
                    bodyEffectorWeightFactor = 1f;
                }

                // A hand factor is zero when its range check fails or the raw hand is more than
                // handToHeadMaxDistance from the head; e.g. 1.2 m with the default 1 m gives 0.
                if (applyBand && bandDistRightHand.value == false)
                {
                    rightHandEffectorWeightFactor = 0f;
                }
                else if (Vector3.Distance(_human.rightHand.transform.position, _human.head.transform.position) > handToHeadMaxDistance)
                {
                    rightHandEffectorWeightFactor = 0f;
                }
                else
                {
                    rightHandEffectorWeightFactor = 1f;
                }

                if (applyBand && bandDistLeftHand.value == false)
                {
                    leftHandEffectorWeightFactor = 0f;
                }
                else if (Vector3.Distance(_human.leftHand.transform.position, _human.head.transform.position) > handToHeadMaxDistance)
                {
                    leftHandEffectorWeightFactor = 0f;
                }
                else
                {
                    leftHandEffectorWeightFactor = 1f;
                }

                //BodyEffector
                bodyEffectorPos.y += this.modelMiddleHeight;
                // transform.position.y was just set from this vector, so this reduces to root +
                // modelMiddleHeight - (body.y - head.y); e.g. body 1.7, head 1.6, height 1.7 and
                // 0.9 gives 0.8, so a lower head lowers the body effector.
                bodyEffectorPos.y -= _human.height + this.transform.position.y - _human.head.transform.position.y;
                _IK.solver.bodyEffector.position = bodyEffectorPos;
                _IK.solver.bodyEffector.positionWeight = 1f * bodyEffectorWeightFactor;

                if (headEffector)
                {
                    // The head effector shares the body factor, so it drops out together with the
                    // body.
                    headEffector.positionWeight = 1f * bodyEffectorWeightFactor;
                    headEffector.rotationWeight = 1f * bodyEffectorWeightFactor;
                }

                //IK version lors de la detection des controllers
                if (_human is CaveUser)
                {
                    //Right
                    _IK.solver.rightHandEffector.position = _human.rightHand.transform.position;
                    _IK.solver.leftHandEffector.position = _human.leftHand.transform.position;
                    // Hand rotation comes from an optional child named HandIK; without that child,
                    // the effector keeps the rotation it already had.
                    var ikRight = _human.rightHand.transform.Find("HandIK");
                    if (ikRight)
                    {
                        _IK.solver.rightHandEffector.rotation = ikRight.rotation;
                    }
                    var ikLeft = _human.leftHand.transform.Find("HandIK");
                    if (ikLeft)
                    {
                        _IK.solver.leftHandEffector.rotation = ikLeft.rotation;
                    }

                    //appliquer les offsets définit ici
                    _IK.solver.rightHandEffector.positionWeight = 1f * bodyEffectorWeightFactor * rightHandEffectorWeightFactor;
                    _IK.solver.rightHandEffector.rotationWeight = 1f * bodyEffectorWeightFactor * rightHandEffectorWeightFactor;

                    _IK.solver.leftHandEffector.positionWeight = 1f * bodyEffectorWeightFactor * leftHandEffectorWeightFactor;
                    _IK.solver.leftHandEffector.rotationWeight = 1f * bodyEffectorWeightFactor * leftHandEffectorWeightFactor;

                    // With no hand target, the arm's limb mapping weight drops to 0.25, so the
                    // solved arm pose is applied at a quarter strength; with any weight above zero
                    // it is 1.
                    if (_IK.solver.rightHandEffector.positionWeight <= 0f)
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.RightArm).weight = 0.25f;
                    }
                    else
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.RightArm).weight = 1f;
                    }

                    if (_IK.solver.leftHandEffector.positionWeight <= 0f)
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.LeftArm).weight = 0.25f;
                    }
                    else
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.LeftArm).weight = 1f;
                    }

                }
                else if (_human is ViveUser)
                {
                    // Vive hands get positions only, and a controller whose tracked object is
                    // inactive forces that hand's factor to zero on top of the range checks.
                    ViveUser vive = _human as ViveUser;
                    _IK.solver.rightHandEffector.position = _human.rightHand.transform.position;
                    _IK.solver.leftHandEffector.position = _human.leftHand.transform.position;

                    if (vive.right.trackedController.activeSelf == false)
                    {
                        rightHandEffectorWeightFactor = 0f;
                    }

                    if (vive.left.trackedController.activeSelf == false)
                    {
                        leftHandEffectorWeightFactor = 0f;
                    }

                    //appliquer les offsets définit ici
                    _IK.solver.rightHandEffector.positionWeight = 1f * bodyEffectorWeightFactor * rightHandEffectorWeightFactor;
                    _IK.solver.rightHandEffector.rotationWeight = 1f * bodyEffectorWeightFactor * rightHandEffectorWeightFactor;

                    _IK.solver.leftHandEffector.positionWeight = 1f * bodyEffectorWeightFactor * leftHandEffectorWeightFactor;
                    _IK.solver.leftHandEffector.rotationWeight = 1f * bodyEffectorWeightFactor * leftHandEffectorWeightFactor;

                    if (_IK.solver.rightHandEffector.positionWeight <= 0f)
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.RightArm).weight = 0.25f;
                    }
                    else
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.RightArm).weight = 1f;
                    }

                    if (_IK.solver.leftHandEffector.positionWeight <= 0f)
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.LeftArm).weight = 0.25f;
                    }
                    else
                    {
                        _IK.solver.GetLimbMapping(FullBodyBipedChain.LeftArm).weight = 1f;
                    }
                }
                else
                {
                    // Other user kinds drive only the right hand, and the range factors are not
                    // used here. Its weight eases toward 0.9 while any direct child of the hand is
                    // active, else toward 0. Each frame it covers Time.deltaTime * 10 of the gap,
                    // about a sixth at 60 fps.
                    float target = 0f;
                    _IK.solver.rightHandEffector.position = _human.rightHand.transform.position;

                    foreach (Transform hand in _human.rightHand.transform)
                    {
                        if (hand.gameObject.activeInHierarchy)
                        {
                            target = 0.9f;
                            break;
                        }
                    }

                    _IK.solver.rightHandEffector.positionWeight = Mathf.Lerp(_IK.solver.rightHandEffector.positionWeight, target, Time.deltaTime * 10f);
                }

                //IK version pour debug only
                if (debug)
                {
                    // This runs after the per-kind branches, so its full weights override whatever
                    // they set; only ClassicUser also copies the hand poses here.
                    if (_human is ClassicUser)
                    {
                        _IK.solver.rightHandEffector.position = _human.rightHand.transform.position;
                        _IK.solver.rightHandEffector.rotation = _human.rightHand.transform.rotation;
                        _IK.solver.leftHandEffector.position = _human.leftHand.transform.position;
                        _IK.solver.leftHandEffector.rotation = _human.leftHand.transform.rotation;
                    }

                    _IK.solver.rightHandEffector.positionWeight = 1f;
                    _IK.solver.rightHandEffector.rotationWeight = 1f;

                    _IK.solver.leftHandEffector.positionWeight = 1f;
                    _IK.solver.leftHandEffector.rotationWeight = 1f;
                }

                // Aligns the avatar's facing with the user's body each frame.
                transform.forward = _human.body.transform.forward;
            }
        }

        /// <summary>
        /// Holds the user's position from the previous frame; it starts at the zero vector, so the
        /// first LateUpdate measures from the origin.
        /// </summary>
        private Vector3 previousPosition;
        private Vector3 _direction;

        private void LateUpdate()
        {
            if (!active || _human == null)
                return;

            // An unchanged position gives zero velocity directly; otherwise the difference is
            // divided by Time.deltaTime, e.g. 0.05 m moved in 0.02 s gives 2.5 m/s.
            if (_human.transform.position.Equals(previousPosition))
            {
                _direction = Vector3.zero;
            }
            else
            {
                _direction = (_human.transform.position - previousPosition) / Time.deltaTime;
                Debug.DrawRay(_human.transform.position, _direction, Color.blue);
            }

            previousPosition = _human.transform.position;

            animState.forward = Vector3.Dot(_direction, _human.transform.forward);
            animState.right = Vector3.Dot(_direction, _human.transform.right);

            // Vertical motion is suppressed while the user, cast to UserBase here, is flying with
            // locked navigation.
            if ((_human as UserBase).flying && (_human as UserBase).activeNavigation.locked)
            {
                animState.up = 0f;
            }
            else
            {
                animState.up = Vector3.Dot(_direction, _human.transform.up);
            }

            // These names must match float parameters in the Animator controller.
            _animator.SetFloat("Forward", animState.forward);
            _animator.SetFloat("Right", animState.right);
            _animator.SetFloat("Up", animState.up);
        }
    }
}
