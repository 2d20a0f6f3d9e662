/*
 * Each frame while active, simulates a ballistic arc from this object's forward direction, finds
 * where it lands, and shows a landing marker plus animated segments along the arc. The active
 * setter builds pooled marker objects and resets timing. Update then recomputes the range and
 * samples the arc. Depending on the user's teleportTargetType, it trims the arc at the first
 * blocking collider or clips it at the foot plane. Next it times the reveal of the arc, picks the
 * ok, bad or none marker, and hands the arc to DrawProgress. The work shares _trajectoryPositions,
 * targetPosition, targetNormal, _material and _hit, and needs Start to have found the parent IUser
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Unity;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Teleporter")]
    public partial class Teleporter : MonoBehaviour
    {
        #region Target properties

        /// <summary>
        /// Written each frame by UpdateTargetFloor or UpdateTargetNone and read by Update to place
        /// markers. The normal is Vector3.zero when the arc ends at a wall or at a start overlap.
        /// </summary>
        private Vector3 _targetNormal;
        public Vector3 targetNormal { get { return _targetNormal; } private set { _targetNormal = value; } }
        private Vector3 _targetPosition;
        public Vector3 targetPosition { get { return _targetPosition; } private set { _targetPosition = value; } }

        /// <summary>
        /// The marker diameter matches the user's body, e.g. radius 0.25 gives a uniform scale of
        /// 0.5.
        /// </summary>
        private Vector3 targetScale
        {
            get { return Vector3.one * _user.radius * 2.0f; }
        }

        /// <summary>
        /// Parent of the three markers; created on the first activation and kept inactive until the
        /// end of Update.
        /// </summary>
        private GameObject _targetContainer;

        /// <summary>
        /// Set only when the hit surface's AllowTeleportation returned true; cleared on a refused
        /// surface, a start overlap or deactivation.
        /// </summary>
        IUserTeleportation _target;
        public IUserTeleportation target { get { return _target; } }

        #endregion

        #region Teleporter properties

        /// <summary>
        /// Together with maxWaitTime, this bounds the total time to reveal the whole arc, but only
        /// while diffTime is still below the bound.
        /// </summary>
        public float minWaitTime = 0.2f;
         
        public float maxWaitTime = 0.8f;

        /// <summary>
        /// Per-second rate for the Mathf.Lerp easing of activeTime and adaptiveDuration; 0.5 at 60
        /// fps moves about 0.8% of the gap per frame.
        /// </summary>
        public float damper = 0.5f;

        /// <summary>
        /// Simulation step of the arc; 60 ms gives t = 0.06 s between samples.
        /// </summary>
        [Range(15, 500)]
        public float deltaStepInMs = 60;

        /// <summary>
        /// Launch speed along transform.forward, in units per second; it also sets the arc's length
        /// limit through CalcultateMaximalRange.
        /// </summary>
        [Range(1, 20)]
        public float initialSpeed = 8f;

        /// <summary>
        /// Arc samples from this object's position to the landing point; rebuilt every frame and
        /// then trimmed, so its count varies from frame to frame.
        /// </summary>
        private List<Vector3> _trajectoryPositions = new List<Vector3>();

        /// <summary>
        /// Seconds each segment takes to animate; -1 marks "not yet set" after activation, so the
        /// first frame takes the computed wait directly.
        /// </summary>
        private float adaptiveDuration;

        /// <summary>
        /// Straight-line distance limit from this object for sampling the arc.
        /// </summary>
        private float _maximalRange;

        /// <summary>
        /// Scratch arrays refilled for every segment tested in UpdateTargetFloor.
        /// </summary>
        RaycastHit[] _raycastColliders;
        RaycastHit[] _sphereCastColliders;

        /// <summary>
        /// The last accepted hits, kept only so OnDrawGizmos can show them.
        /// </summary>
        private RaycastHit raycastHit;
        private RaycastHit spherecastHit;

        /// <summary>
        /// The segment tested on the previous loop step; the sphere cast for segment i sweeps
        /// segment i-1 with these.
        /// </summary>
        private Vector3 previousOrigin;
        private Vector3 previousDirection;

        [Header("Progress")]
        public bool displayProgress = true;

        /// <summary>
        /// Multiplied by progressScale, so 1 makes each segment item as wide as the user.
        /// </summary>
        public float progressItemSize = 1.0f;

        /// <summary>
        /// Base time per segment before the min/max wait clamping; 0.35 s with 10 samples would
        /// take 3.5 s for the whole arc.
        /// </summary>
        [Range(0.01f, 5)]
        public float progressSegmentLoopDuration = 0.35f;
        public bool orientProgressItem = true;

        /// <summary>
        /// Passed through to IUserTeleportation.AllowTeleportation, which decides how it limits the
        /// surface slope.
        /// </summary>
        [Header("Use collider settings")]
        [Range(0, 180)]
        public float maximumSlopeAngle = 30f;

        /// <summary>
        /// The user's diameter, used as the base size of each progress item.
        /// </summary>
        private float progressScale
        {
            get { return _user.radius * 2.0f; }
        }

        #endregion

        #region Target

        /// <summary>
        /// Wraps one marker object with a tweened scale-in/scale-out state machine tracked through
        /// VisibilityState.
        /// </summary>
        public class Target : ISequence
        {
            public GameObject gameObject;
            public VisibilityState state;

            public Target() { }

            public Transform transform { get { return gameObject.transform; } }

            /// <summary>
            /// Switches instantly, with no tween, and forces the state to match, so a later Show or
            /// Hide starts from a consistent state.
            /// </summary>
            public void SetActive(bool value)
            {
                gameObject.SetActive(value);
                if (value) state = VisibilityState.Visible; else state = VisibilityState.Hidden;
            }

            public bool activeInHierarchy { get { return gameObject.activeInHierarchy; } }

            private Sequence currentSequence;

            /// <summary>
            /// Showing counts as visible, so Update positions a marker while it is still growing.
            /// </summary>
            public bool visible { get { return state == VisibilityState.Visible || state == VisibilityState.Showing; } }

            /// <summary>
            /// Starts a scale-up only from Hidden or Hiding and returns whether it did. Calling it
            /// every frame is therefore harmless: repeat calls while Showing or Visible do nothing.
            /// </summary>
            public bool Show(Vector3 scale, float duration, float delay = 0)
            {
                bool doIt = false;

                if (this.state == VisibilityState.Hidden ||
                    this.state == VisibilityState.Hiding)
                {
                    // Stops any running hide tween so the two sequences do not fight over the
                    // scale.
                    Kill(false);
                    state = VisibilityState.Showing;

                    var sequence = DOTween.Sequence();
                    sequence.SetDelay(delay);
                    sequence.Append(this.gameObject.transform.DOScale(scale, duration));
                    // Activation waits until the delay has elapsed, so the marker does not appear
                    // at its old scale before the tween begins.
                    sequence.OnStart(() =>
                    {
                        gameObject.SetActive(true);
                    });

                    sequence.OnComplete(() =>
                    {
                        state = VisibilityState.Visible;
                    });

                    currentSequence = sequence;

                    doIt = true;
                }
                return doIt;
            }

            /// <summary>
            /// The mirror of Show: it acts only from Visible or Showing, scales to zero, and
            /// deactivates the object when the tween finishes.
            /// </summary>
            public bool Hide(float duration, float delay = 0)
            {
                bool doIt = false;
                if (this.state == VisibilityState.Visible || this.state == VisibilityState.Showing)
                {
                    Kill(false);
                    state = VisibilityState.Hiding;

                    var sequence = DOTween.Sequence();
                    sequence.SetDelay(delay);
                    sequence.Append(this.gameObject.transform.DOScale(Vector3.zero, duration));
                    sequence.OnStart(() =>
                    {
                    });
                    // Visibility becomes Hidden only once the shrink has completed, so visible
                    // stays true during Hiding.
                    sequence.OnComplete(() =>
                    {
                        state = VisibilityState.Hidden;
                        gameObject.SetActive(false);
                    });

                    currentSequence = sequence;

                    doIt = true;
                }
                return doIt;
            }
            /// <summary>
            /// Stops the current tween; with complete true, the tween jumps to its end first.
            /// </summary>
            public void Kill(bool complete = false)
            {
                if (currentSequence != null)
                    currentSequence.Kill(complete);
            }

            public void Complete(bool withCallbacks = true)
            {
                if (currentSequence != null)
                    currentSequence.Complete(withCallbacks);
            }
        }

        #endregion

        #region Target Instances

        /// <summary>
        /// Each marker is created once on first activation and reused: the ok marker for an allowed
        /// landing, the bad one for a refused landing, the none one while the arc is still being
        /// revealed.
        /// </summary>
        private Target _targetOk;
        private Target _targetBad;
        private Target _targetNone;

        /// <summary>
        /// Animates the ok marker's "Outline" child: a quick Y pop, then an endless pulse.
        /// </summary>
        public class TargetOutlineAnimation : ISequence
        {
            public float duration = 1.0f;

            private Sequence currentSequence;
            private Transform outline;

            public TargetOutlineAnimation(Transform outline)
            {
                this.outline = outline;
            }

            private bool _started;
            public bool started { get { return _started; } private set { _started = value; } }

            /// <summary>
            /// With duration 1, after the delay the outline's Y scale snaps to 0, rises to 4 in
            /// 0.25 s and drops to 1 in about 0.167 s; on completion it starts the pulse.
            /// </summary>
            public void Start(float delay)
            {
                started = true;

                Kill(false);

                var s1 = DOTween.Sequence();
                // The looping pulse replaces the intro as currentSequence, yo-yoing the Y scale
                // between 1 and 0.2 every duration seconds until it is killed.
                s1.OnComplete(() =>
                {
                    Kill(false);
                    var s2 = DOTween.Sequence();
                    s2.Append(outline.transform.DOScaleY(0.2f, duration));
                    s2.SetLoops(-1, LoopType.Yoyo);
                    currentSequence = s2;
                });
                s1.SetDelay(delay);
                // Resets the Y scale at the real start, after the delay, so every restart pops
                // from flat.
                s1.OnStart(() =>
                {
                    outline.transform.localScale = outline.transform.localScale.Y(0f);
                });
                s1.Append(outline.transform.DOScaleY(4f, duration / 4));
                s1.Append(outline.transform.DOScaleY(1f, duration / 6));
            }

            /// <summary>
            /// Clears started so Update restarts the animation the next time an allowed landing
            /// appears.
            /// </summary>
            public void Stop()
            {
                started = false;
                Kill(false);
            }

            public void Kill(bool complete = false)
            {
                if (currentSequence != null)
                    currentSequence.Kill(complete);
            }

            public void Complete(bool withCallbacks = true)
            {
                if (currentSequence != null)
                    currentSequence.Complete(withCallbacks);
            }
        }

        private Teleporter.TargetOutlineAnimation _targetOkAnimation;
        #endregion

        #region Progress

        GameObject _progressContainer;

        Material _material;

        List<GameObject> _progressItems = new List<GameObject>();

        #endregion

        #region Active

        /// <summary>
        /// Result of the last UpdateTargetFloor or UpdateTargetNone call, i.e. whether the current
        /// landing is accepted.
        /// </summary>
        private bool _allowed = true;
        public bool allowed { get { return _allowed; }  protected set { _allowed = value; } }

        /// <summary>
        /// True once the reveal animation has passed the last sample, i.e. the arc has visually
        /// "landed".
        /// </summary>
        private bool _hit = true;
        public bool hit { get { return _hit; } }


        IUser _user;

        /// <summary>
        /// The IUser found here supplies the radius, foot position, head and target type; Update
        /// and the active setter depend on it being found.
        /// </summary>
        void Start()
        {
            this._user = GetComponentInParent<IUser>();
        }

        /// <summary>
        /// activeTime is the reference time for the reveal animation. newActiveTime is the
        /// eased-toward value, captured once per activation. reassignActiveTime records that the
        /// wait was clamped at some point.
        /// </summary>
        private float activeTime;
        private float newActiveTime;
        private bool reassignActiveTime;

        private bool _active;

        /// <summary>
        /// Changing this starts or stops the teleporter and raises OnActiveStateChange; setting the
        /// current value again does nothing.
        /// </summary>
        public bool active
        {
            get { return _active; }
            set
            {
                // _active starts false, so the first change always runs the creation branch, and
                // both containers exist before the shared lines below use them.
                if (value != active)
                {
                    _active = value;

                    if (_active)
                    {
                        // Restarts the reveal timing from now and resets the easing sentinels for
                        // a fresh arc.
                        activeTime = Time.time;
                        adaptiveDuration = -1;
                        newActiveTime = 0;
                        reassignActiveTime = false;
                        _active = true;

                        // Created lazily and parented to this object, so it follows the
                        // teleporter.
                        if (_targetContainer == null)
                        {
                            _targetContainer = new GameObject("TargetContainer");
                            _targetContainer.SetActive(false);
                            _targetContainer.transform.parent = transform;
                        }

                        if (_targetNone == null)
                        {
                            _targetNone = new Target();
                            _targetNone.gameObject = Pool<GameObject>.Get("TargetNone").InstantiateTo(_targetContainer.transform, "None");
                        }

                        if (_targetOk == null)
                        {
                            _targetOk = new Target();
                            _targetOk.gameObject = Pool<GameObject>.Get("TargetOK").InstantiateTo(_targetContainer.transform, "Ok");
                            // The outline animation is optional; without an "Outline" child,
                            // _targetOkAnimation stays null and Update skips it.
                            var outline = _targetOk.gameObject.FindInChildren("Outline");
                            if (outline)
                            {
                                _targetOkAnimation = new TargetOutlineAnimation(outline.transform);
                            }
                        }

                        if (_targetBad == null)
                        {
                            _targetBad = new Target();
                            _targetBad.gameObject = Pool<GameObject>.Get("TargetWrong").InstantiateTo(_targetContainer.transform, "Bad");
                        }

                        if (_progressContainer == null)
                        {
                            _progressContainer = new GameObject("ProgressContainer");
                            _progressContainer.transform.parent = transform;
                        }

                        // Markers begin hidden at zero scale, so the first Show grows them from
                        // nothing.
                        _targetNone.transform.localScale = Vector3.zero;
                        _targetNone.SetActive(false);
                        _targetOk.transform.localScale = Vector3.zero;
                        _targetOk.SetActive(false);
                        _targetBad.transform.localScale = Vector3.zero;
                        _targetBad.SetActive(false);
                    }
                    else
                    {
                        // Clears per-activation state; the pooled markers and containers are kept
                        // for the next activation.
                        activeTime = 0;
                        _trajectoryPositions.Clear();
                        _material = null;
                        _target = null;
                    }

                    // Both containers start hidden after any change; Update re-enables them on the
                    // next active frame.
                    _progressContainer.SetActive(false);
                    _targetContainer.SetActive(false);

                    if (_targetOkAnimation != null && _targetOkAnimation.started)
                    {
                        _targetOkAnimation.Stop();
                    }

                    // Raised after all state changes, so listeners see the new state.
                    if (OnActiveStateChange != null)
                        OnActiveStateChange(this, _active);
                }
            }
        }

        public event BoolObjectEvent OnActiveStateChange;

        /// <summary>
        /// Seconds since activeTime, the clock that drives the reveal and the cycling of progress
        /// items.
        /// </summary>
        private float diffTime { get { return Time.time - activeTime; } }
        #endregion

        void Update()
        {
            //This is the Update method of a MonoBehavior that implements a mechanism to simulate the path of a teleportation projectile over time, 
            //adjust its trajectory if necessary, and display this trajectory visually in the Unity scene.
            //- Calculates the maximal range for the projectile based on the initial speed and also calculates the projectile's trajectory positions according to its initial speed.
            //- Based on the type of target it is aiming at (none or floor), the teleporter updates the target position and checks if teleportation is allowed to the target position.
            //- It then adjusts the waiting time for progress update based on the calculated trajectory. 
            //- The code then updates the progress of the projectile along its trajectory over time.
            //- The code also checks if the projectile hit something along its trajectory and updates the state of the target accordingly.
            //- It finally draws the progress of the teleporter's trajectory visually, updating scale and orientation based on the progress.
            if (_active)
            {
                // The range must be known before sampling, because CalculateTrajectoryPositions
                // stops at _maximalRange.
                CalcultateMaximalRange();

                CalculateTrajectoryPositions(initialSpeed);

                // Each branch trims or replaces _trajectoryPositions, so the sample count used
                // below reflects the final arc. Other target types leave allowed unchanged.
                switch (_user.teleportTargetType)
                {
                    case Teleport.Target.Floor:
                        allowed = UpdateTargetFloor();
                        break;
                    case Teleport.Target.None:
                        allowed = UpdateTargetNone();
                        break;
                }

                // With 0.35 s per segment and 10 samples, newWait is 3.5 s. In the first 0.8 s
                // this exceeds maxWaitTime, so each segment gets 0.08 s and the whole arc reveals
                // in 0.8 s.
                float wait = progressSegmentLoopDuration;
                float newWait = progressSegmentLoopDuration * _trajectoryPositions.Count;
                if (diffTime < maxWaitTime && newWait > maxWaitTime)
                {
                    wait = maxWaitTime / _trajectoryPositions.Count;
                    reassignActiveTime = true;
                }
                else if (diffTime < minWaitTime && newWait < minWaitTime)
                {
                    wait = minWaitTime / _trajectoryPositions.Count;
                    reassignActiveTime = true;
                }
                else if (reassignActiveTime)
                {
                    // Once clamping ends, activeTime eases toward Time.time minus the unclamped
                    // total, captured once, so the reveal clock catches up without a jump.
                    if (newActiveTime == 0)
                    {
                        newActiveTime = Time.time - newWait;
                    }
                    activeTime = Mathf.Lerp(activeTime, newActiveTime, Time.deltaTime * damper);
                    if (activeTime < 0)
                    {
                        activeTime = 0;
                    }
                }

                // The first active frame adopts wait directly; later frames ease toward it, so
                // changes in arc length do not make the animation jump.
                if (adaptiveDuration < 0)
                {
                    adaptiveDuration = wait;
                }
                else
                {
                    adaptiveDuration = Mathf.Lerp(adaptiveDuration, wait, Time.deltaTime * damper);
                }

                // With diffTime 0.5 and adaptiveDuration 0.08: timeProgress 6.25, progressIndex 7,
                // and progress 0.25, the position within the current 0.08 s cycle.
                float progress = (diffTime % adaptiveDuration) / adaptiveDuration;
                float timeProgress = (diffTime) / adaptiveDuration;
                int progressIndex = Mathf.CeilToInt(timeProgress);

                // With 10 samples, _hit turns true once progressIndex reaches 11, i.e. after about
                // 10 segment durations.
                _hit = progressIndex > _trajectoryPositions.Count;

                // The none marker shows only during the reveal and is switched without a tween.
                _targetNone.SetActive(!_hit);

                if (_hit)
                {
                    // A short delay before the ok or bad marker starts to grow or shrink.
                    float delay = 0.05f;

                    if (allowed)
                    {
                        if (_targetOkAnimation != null && !_targetOkAnimation.started)
                        {
                            _targetOkAnimation.Start(delay);
                        }

                        // Show and Hide are called every frame; their state guards make repeats
                        // no-ops, so only a change in allowed starts a new tween.
                        _targetOk.Show(targetScale, 0.2f, delay);
                        _targetBad.Hide(0.2f, delay);
                    }
                    else
                    {
                        _targetOk.Hide(0.2f, delay);
                        _targetBad.Show(targetScale, 0.2f, delay);
                    }

                    if (_targetOk.visible)
                    {
                        _targetOk.transform.position = targetPosition;
                        // Eases the marker's up vector toward the surface normal, at a rate of 20
                        // per second.
                        _targetOk.transform.up = Vector3.Lerp(_targetOk.transform.up, targetNormal, Time.deltaTime * 20);
                    }

                    if (_targetBad.visible)
                    {
                        _targetBad.transform.position = targetPosition;
                        // The refused marker turns to face the user by easing its forward toward
                        // the reverse of the head's forward.
                        _targetBad.transform.forward = Vector3.Lerp(_targetBad.transform.forward, -_user.head.transform.forward, Time.deltaTime * 20);
                    }
                }
                else
                {
                    _targetNone.transform.position = targetPosition;
                    _targetNone.transform.up = targetNormal;
                }

                // Progress items take the material of whichever marker is visible: ok first, then
                // bad, then none. Renderer.material returns that renderer's own material instance.
                if (_targetOk.visible)
                {
                    _material = _targetOk.gameObject.GetComponent<Renderer>().material;
                }
                else if (_targetBad.visible)
                {
                    _material = _targetBad.gameObject.GetComponent<Renderer>().material;
                }
                else if (_targetNone.activeInHierarchy)
                {
                    _material = _targetNone.gameObject.GetComponent<Renderer>().material;
                }

                _progressContainer.SetActive(displayProgress);

                if (displayProgress)
                {
                    DrawProgress(progress, timeProgress, progressIndex);
                }

                _progressContainer.SetActive(true);
                _targetContainer.SetActive(true);
            }
        }

        /// <summary>
        /// Walks the arc segment by segment. A ray per segment looks for a teleport surface;
        /// failing that, a user-sized sphere sweep looks for a wall or a start overlap. The arc is
        /// cut at the first decisive hit. Returns true only when the surface's AllowTeleportation
        /// accepts the landing.
        /// </summary>
        bool UpdateTargetFloor()
        {
            bool allowed = false;
            bool update = false;

            // Defaults used when nothing stops the arc: the last sample with an upward normal, and
            // allowed false.
            targetPosition = _trajectoryPositions[_trajectoryPositions.Count - 1];
            targetNormal = Vector3.up;

            for (int i = 0; i < _trajectoryPositions.Count - 1; i++)
            {
                Vector3 origin = _trajectoryPositions[i];
                Vector3 direction = _trajectoryPositions[i + 1] - _trajectoryPositions[i];
                float distance = direction.magnitude;

                // Every collider along the segment is returned, including triggers, which are
                // filtered out below.
                _raycastColliders = Physics.RaycastAll(origin, direction.normalized, distance);

                foreach (RaycastHit hit in _raycastColliders)
                {
                    IPassThrough passThrough = hit.collider.GetComponent<IPassThrough>();
                    // A pass-through collider is ignored only while it is active; inactive ones
                    // block like any other.
                    if (!hit.collider.isTrigger)
                    {
                        if (passThrough == null || !passThrough.active)
                        {
                            raycastHit = hit;

                            // Blocking colliders without IUserTeleportation record raycastHit but
                            // do not end the search, so later hits in the array are still checked.
                            IUserTeleportation userTeleportation = hit.collider.GetComponent<IUserTeleportation>();
                            if (userTeleportation != null)
                            {
                                allowed = userTeleportation.AllowTeleportation(_user, ref raycastHit, maximumSlopeAngle);
                                targetPosition = raycastHit.point;
                                targetNormal = raycastHit.normal;

                                if (allowed)
                                {
                                    _target = userTeleportation;
                                }
                                else
                                {
                                    _target = null;
                                }

                                update = true;
                            }

                            if (update)
                                break;
                        }
                    }
                }

                // No teleport surface on this segment, so sweep a sphere of the user's radius to
                // catch walls the thin ray could slip past.
                if (!update)
                {
                    Vector3 spherecastOrigin;
                    Vector3 spherecastDirection;
                    float spherecastDistance;

                    // The first segment has no previous one, so the sweep is a near-zero-length
                    // cast at the launch point that only detects overlaps.
                    if (i == 0)
                    {
                        spherecastDirection = direction;
                        spherecastOrigin = origin;
                        spherecastDistance = 0.001f;
                    }
                    else
                    {
                        spherecastOrigin = previousOrigin;
                        spherecastDirection = previousDirection;
                        spherecastDistance = previousDirection.magnitude;

                        // Later sweeps cover the previous segment, started one radius further back
                        // so a wall right at its start is still caught.
                        spherecastOrigin -= _user.radius * spherecastDirection.normalized;
                    }

                    _sphereCastColliders = Physics.SphereCastAll(spherecastOrigin, _user.radius, spherecastDirection.normalized, spherecastDistance);

                    foreach (RaycastHit hit in _sphereCastColliders)
                    {
                        IPassThrough passThrough = hit.collider.GetComponent<IPassThrough>();
                        if (!hit.collider.isTrigger)
                        {
                            if (passThrough == null || !passThrough.active)
                            {
                                // Unity's SphereCastAll reports colliders already overlapping the
                                // start sphere with distance 0 and point zero. The arc then ends
                                // at the sweep origin as a refused landing.
                                if (hit.point == Vector3.zero && hit.distance == 0)
                                {
                                    //teleport failed
                                    targetPosition = spherecastOrigin;
                                    targetNormal = Vector3.zero;
                                    _target = null;
                                    allowed = false;
                                    update = true;
                                }

                                if (!update)
                                {
                                    spherecastHit = hit;

                                    // Only colliders with IUserWall stop the arc here; other solid
                                    // colliders in the sweep are passed over.
                                    IUserWall userWall = hit.collider.GetComponent<IUserWall>();
                                    if (userWall != null)
                                    {
                                        // Places the landing one radius past the contact along the
                                        // sweep, e.g. a contact 1.0 away with radius 0.3 puts it
                                        // 1.3 along the direction.
                                        targetPosition = spherecastOrigin + spherecastDirection.normalized * (hit.distance + _user.radius);
                                        targetNormal = Vector3.zero;
                                        allowed = false;
                                        update = true;
                                    }
                                }

                                if (update)
                                    break;
                            }
                        }
                    }
                }

                // Saved after testing, so the next step sweeps the segment just ray-tested.
                previousOrigin = origin;
                previousDirection = direction;

                if (update)
                {
                    // With 10 samples and a hit at i = 4, samples 0 to 3 are kept and the target
                    // appended, leaving 5 points that end exactly at the landing.
                    _trajectoryPositions.RemoveRange(i, _trajectoryPositions.Count - i);
                    _trajectoryPositions.Add(targetPosition);
                    break;
                }
            }

            return allowed;
        }

        /// <summary>
        /// Used when no surface is targeted: the arc ends on the horizontal plane through the
        /// user's feet. Returns true only when such an intersection point was appended.
        /// </summary>
        bool UpdateTargetNone()
        {
            bool update = false;

            if (this.transform.position.y > _user.footPosition.y)  // user's teleporter (base station) is higher than foot
            {
                if (_trajectoryPositions.Count > 1)
                {
                    Vector3 v = Vector3.zero;
                    // Intersects the last segment with the plane through footPosition whose normal
                    // is the user's up, and appends the result as the landing point.
                    Math3d.PlaneSegmentIntersection(
                        ref v,
                        this._trajectoryPositions[_trajectoryPositions.Count - 2],
                        this._trajectoryPositions[_trajectoryPositions.Count - 1],
                        this._user.transform.up,
                        this._user.footPosition
                    );
                    this.targetPosition = v;
                    this.targetNormal = Vector3.up;
                    this._trajectoryPositions.Add(this.targetPosition);

                    update = true;
                }
            }
            else
            {
                // With the teleporter at or below the feet, the arc collapses to the single foot
                // point, so DrawProgress draws no segments.
                this._trajectoryPositions = new List<Vector3>();
                this._trajectoryPositions.Add(_user.footPosition);
                this.targetPosition = this._user.footPosition;
                this.targetNormal = Vector3.up;
            }

            return update;
        }

        /// <summary>
        /// Uses the ballistic height v²/(2g): 8 m/s gives 64/19.62 ≈ 3.26, doubled to about 6.52. A
        /// teleporter 1.2 away from the feet then yields about 7.72.
        /// </summary>
        private void CalcultateMaximalRange()
        {
            // Calculate the maximum horizontal range for the parabolic teleportation movement.
            float height = (initialSpeed * initialSpeed) / 19.62f; // 2 * 9.81f = 19.62f 
            float maxRange = 2.0f * height;

            // The range also covers the distance between the user's feet and the Teleporter
            _maximalRange = maxRange + Vector3.Distance(this.transform.position, _user.footPosition);
        }

        /// <summary>
        /// Samples the arc with explicit kinematic steps of t seconds from this object's position,
        /// launched along its forward direction.
        /// </summary>
        void CalculateTrajectoryPositions(float initialSpeed)
        {
            float t = deltaStepInMs / 1000f;

            _trajectoryPositions = new List<Vector3>();

            //GET the initial position from the base station and its direction
            Vector3 position = this.transform.position;
            Vector3 velocity = this.transform.forward * initialSpeed;

            // Each added sample lengthens the list and keeps the loop going. The first iteration
            // that adds nothing (out of range or, in None mode, at or below foot height) ends it.
            for (int i = 0; i <= _trajectoryPositions.Count; i++)
            {
                float distance = Vector3.Distance(this.transform.position, position);

                if (distance < _maximalRange)
                {
                    switch (_user.teleportTargetType)
                    {
                        case Teleport.Target.Floor:

                            _trajectoryPositions.Add(position);
                            // Constant-acceleration step: p += v·t + ½g·t², then v += g·t. With t
                            // = 0.06 and g = -9.81, each step drops about 0.0177 plus the vertical
                            // velocity times t.
                            position = position + velocity * t + 0.5f * Physics.gravity * t * t;
                            velocity = velocity + Physics.gravity * t;

                            break;
                        case Teleport.Target.None:

                            if (position.y > _user.footPosition.y)
                            {
                                _trajectoryPositions.Add(position);
                                position = position + velocity * t + 0.5f * Physics.gravity * t * t;
                                velocity = velocity + Physics.gravity * t;
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one pooled item per arc segment. Items before progressIndex are shown, each
        /// sliding along its own segment by progress, so each cycle of adaptiveDuration reveals one
        /// more segment and all visible items move in step.
        /// </summary>
        void DrawProgress(float progress, float timeProgress, int progressIndex)
        {
            // The pool only grows; with 8 samples there are 7 segments, so at least 7 items exist.
            while (_progressItems.Count < (_trajectoryPositions.Count - 1))
            {
                var item = Pool<GameObject>.Get("ProgressRectangle").InstantiateTo(_progressContainer.transform, "Item " + _progressItems.Count);
                item.SetActive(false);
                _progressItems.Add(item);
            }

            if (_trajectoryPositions.Count > 0)
            {
                // Hides items left over from longer arcs of earlier frames.
                for (int i = _trajectoryPositions.Count - 1; i < _progressItems.Count; i++)
                {
                    _progressItems[i].SetActive(false);
                }
            }

            if (!_hit && _trajectoryPositions.Count > 0)
            {
                // During the reveal, the none marker grows with the fraction revealed, e.g.
                // timeProgress 5 of 10 samples gives half of targetScale.
                _targetNone.transform.localScale = Vector3.Lerp(Vector3.zero, targetScale, timeProgress / (float)_trajectoryPositions.Count);
            }

            for (int i = 0; i < (_trajectoryPositions.Count - 1); i++)
            {
                // Segments not yet reached by the reveal stay hidden.
                if (i >= progressIndex)
                {
                    _progressItems[i].SetActive(false);
                }
                else
                {
                    if (!_progressItems[i].activeSelf)
                    {
                        _progressItems[i].SetActive(true);
                    }

                    _progressItems[i].GetComponent<Renderer>().material = _material;

                    Vector3 szScale = Vector3.one * progressItemSize * progressScale;
                    _progressItems[i].transform.localScale = szScale;
                    // All items share the same progress, so they sit at the same fraction of their
                    // own segments.
                    _progressItems[i].transform.position = Vector3.Lerp(_trajectoryPositions[i], _trajectoryPositions[i + 1], progress);

                    if (orientProgressItem)
                    {
                        Vector3 prevToNext = (_trajectoryPositions[i + 1] - _trajectoryPositions[i]);

                        // In the first half of a cycle the heading blends from the previous
                        // segment (weight 0.5 to 1). In the second half it blends toward the next
                        // segment (0 to 0.5). So at each segment joint it points halfway between
                        // the two, with no visible snap.
                        if (progress <= 0.5f)
                        {
                            if (i == 0)
                            {
                                _progressItems[i].transform.forward = prevToNext.normalized;
                                // The first item grows from zero over the first half of each
                                // cycle, so items appear to come out of the launch point.
                                _progressItems[i].transform.localScale = Vector3.Lerp(Vector3.zero, szScale, progress * 2f);
                            }
                            else
                            {
                                Vector3 prev = (_trajectoryPositions[i] - _trajectoryPositions[i - 1]);
                                _progressItems[i].transform.forward = Vector3.Lerp(prev.normalized, prevToNext.normalized, progress + 0.5f);
                            }
                        }
                        else
                        {
                            if (i == (_trajectoryPositions.Count - 2))
                            {
                                _progressItems[i].transform.forward = prevToNext.normalized;
                                // The last item shrinks to zero over the second half of each
                                // cycle, so items appear to vanish into the landing point.
                                _progressItems[i].transform.localScale = Vector3.Lerp(szScale, Vector3.zero, (progress - 0.5f) * 2f);
                            }
                            else
                            {
                                // i + 2 is valid here because i is below Count - 2, the last
                                // segment's index.
                                Vector3 next = (_trajectoryPositions[i + 2] - _trajectoryPositions[i + 1]);
                                _progressItems[i].transform.forward = Vector3.Lerp(prevToNext.normalized, next.normalized, progress - 0.5f);
                            }
                        }
                    }
                    else
                    {
                        // Unoriented items grow and shrink linearly over the whole cycle. With a
                        // single segment, the shrink below overrides the growth.
                        if (i == 0)
                        {
                            _progressItems[i].transform.localScale = Vector3.Lerp(Vector3.zero, szScale, progress);
                        }

                        if (i == (_trajectoryPositions.Count - 2))
                        {
                            _progressItems[i].transform.localScale = Vector3.Lerp(szScale, Vector3.zero, progress);
                        }

                        _progressItems[i].transform.rotation = Quaternion.identity;
                    }
                }
            }
        }

        /// <summary>
        /// In play mode, draws the landing normal in red, the last sphere-cast hit as a faint
        /// sphere, the last ray hit as a small sphere, and each arc sample in blue.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (PlayMode.application.isPlaying && _user != null)
            {

                Color color = Color.red;
                Gizmos.color = color;
                Gizmos.DrawLine(targetPosition, targetPosition + targetNormal);

                color.a = 0.2f;
                float radius = _user.radius;
                Gizmos.color = color;
                //position is Vector3.zero if it hasn't been assigned yet
                Gizmos.DrawSphere(spherecastHit.point, radius);

                color.a = 0.9f;
                Gizmos.color = color;
                Gizmos.DrawSphere(raycastHit.point, radius / 10f);

                color = Color.blue;
                color.a = 0.4f;

                radius = _user.radius;
                Gizmos.color = color;

                // Each sample sphere has the user's radius, showing the space the sweeps test.
                for (int i = 0; i < _trajectoryPositions.Count; i++)
                {
                    Gizmos.DrawSphere(_trajectoryPositions[i], radius);
                }
            }
        }

        #region T3D_Modularity

        /// <summary>
        /// Resolved lazily from the registered ILogging implementation. Without one it stays null
        /// and is looked up again on the next access.
        /// </summary>
        public static Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var impl = Implementator.Get<Utils.Log.ILogging>();
                    if (impl != null)
                    {
                        _logger = impl.Get("UnityLogger", "TELEPORTER");
                    }
                }
                return _logger;
            }
        }
      
        static Utils.Log.ILogger _logger;

        /// <summary>
        /// Calls to these methods are dropped at compile time unless DEBUG_TELEPORTER is defined,
        /// so the logger is only touched in such builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_TELEPORTER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TELEPORTER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TELEPORTER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
