/*
 * Marks a target on the NavMesh and draws a path of small spheres from the active user's feet to
 * it, with a blinking outline on the mark and an arrow near the user's head. DrawLine places the
 * target and turns the mark on, and Hide turns it off. While active, Update runs the outline
 * tweens, advances a looping progress value that slides the spheres toward the target, redraws the
 * path, switches the fade state by the user's distance, and places the arrow. The fade and blink
 * states are changed both by Update and by tween completion callbacks. Spheres are pooled in a
 * list that grows as needed and hidden, not destroyed, when unused.
 */
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using System.Collections.Generic;
using System;

namespace ZALRAZO.Unity.XR
{
    public class NavigationMark : MonoBehaviour, IGameObject
    {
        /// <summary>
        /// Min and Max are resting states that start one tween toward the other bound; MinToMax and
        /// MaxToMin mean a tween is running; Pause stops blinking until a fade-in completes.
        /// </summary>
        private enum BlinkState
        {
            Pause,
            Min,
            MinToMax,
            Max,
            MaxToMin
        }

        /// <summary>
        /// FadeIn and FadeOut are requests that UpdateHalo takes up by moving to FadingIn or
        /// FadingOut; the tween callbacks then set Visible or Invisible.
        /// </summary>
        private enum FadeState
        {
            FadeIn,
            FadingIn,
            Visible,
            FadeOut,
            FadingOut,
            Invisible
        }

        [Serializable]
        public class Range
        {
            /// <summary>
            /// Alpha bounds that the outline blink tweens move between.
            /// </summary>
            public float min, max;
        }

        /// <summary>
        /// Wraps one path sphere and its first child, used as a halo.
        /// </summary>
        private class ProgressObject
        {
            /// <summary>
            /// At or below this halo height, setting scale hides the halo.
            /// </summary>
            public const float __HIDE_HALO_SCALE = 0.1f;

            public Transform sphere = null;
            public Transform halo = null;
            private Renderer _sphereRenderer = null;
            private Renderer _haloRenderer = null;
            public bool showHalo = false;
            private float _haloHeight = 0f;
            private int _colorCacheID = -1;

            public ProgressObject(Transform tr, bool showHalo = false)
            {
                this.showHalo = showHalo;
                sphere = tr;
                halo = tr.GetChild(0);
                if (!showHalo)
                {
                    halo.gameObject.SetActive(false);
                }
                _sphereRenderer = sphere.GetComponent<Renderer>();
                _haloRenderer = sphere.GetComponent<Renderer>();
                // The _TintColor property ID is looked up once and used for both renderers.
                _colorCacheID = Shader.PropertyToID("_TintColor");
            }

            public Vector3 position
            {
                get { return sphere.position; }
                set {
                    sphere.position = value;
                    halo.position = value;
                }
            }

            public bool activeInHierarchy
            {
                get
                {
                    return sphere.gameObject.activeInHierarchy;
                }
            }

            /// <summary>
            /// The stored height only takes effect the next time scale is set.
            /// </summary>
            public float haloHeight
            {
                get { return _haloHeight; }
                set
                {
                    if (value != _haloHeight)
                    {
                        _haloHeight = value;
                    }
                }
            }

            public Vector3 scale
            {
                get
                {
                    return sphere.localScale;
                }
                set
                {
                    sphere.localScale = value;
                    if (showHalo)
                    {
                        if (_haloHeight > __HIDE_HALO_SCALE)
                        {
                            halo.gameObject.SetActive(true);
                            // The halo keeps 15% of the sphere's width and stretches its height,
                            // e.g. sphere scale 1 with haloHeight 0.5 gives (0.15, 0.5, 0.15).
                            halo.localScale = new Vector3(value.x * 0.15f, value.y * _haloHeight, value.z * 0.15f);
                        }
                        else
                        {
                            halo.gameObject.SetActive(false);
                        }
                    }
                }
            }

            public void SetActive(bool state)
            {
                sphere.gameObject.SetActive(state);
                halo.gameObject.SetActive(state && showHalo);
            }

            public void SetColor(Color color)
            {
                SetSphereColor(color);
                if (showHalo)
                {
                    SetHaloColor(color);
                }
            }

            public void SetSphereColor(Color color)
            {
                // Renderer.material gives this renderer its own material copy, so other spheres
                // made from the prefab keep their colour.
                _sphereRenderer.material.SetColor(_colorCacheID, color);
            }

            public void SetHaloColor(Color color)
            {
                _haloRenderer.material.SetColor(_colorCacheID, color);
            }
        }

        #region Public_members

        /// <summary>
        /// The mark counts as reached when the feet are closer than this; the value also sets the
        /// arrow's distance from the head and the arrow raycast length.
        /// </summary>
        public const float MIN_DISTANCE = 1.5f;
        public const float MIN_DISTANCE_HAND = 2.0f;
        /// <summary>
        /// Largest distance NavMesh.SamplePosition searches for a nearby NavMesh point.
        /// </summary>
        private const float SAMPLE_RADIUS = 5f;

        /// <summary>
        /// Set by DrawLine and cleared by Hide; Update does its work only while this is true.
        /// </summary>
        public bool active = false; // ON / OFF
        [Tooltip("The mark renderer object")]
        public GameObject markObject = null;
        [Tooltip("The direction arrow model used to give a direction hint")]
        [SerializeField]
        GameObject sphereDirectionModel = null;

        [Tooltip("The local offset of the direction arrow transform when it is parented on the user")]
        [SerializeField]
        Vector3 directionArrowOffset = new Vector3(0f, 0f, 1.5f);
        [SerializeField]
        RuntimeAnimatorController _arrowController = null;

        // Halo (outline)
        [Tooltip("Transparency percentage bounds allowed for the halo")]
        public Range blinkRange;

        [Tooltip("Fade in/out according to the player's position")]
        public bool fade = true;
        [Tooltip("The color of the progress objects and the halo")]
        public Color color = Color.green;
        [Tooltip("The prefab used to draw the path")]
        public GameObject progressPrefab = null; // set by user. prefab of points

        [Tooltip("The blink time of the halo")]
        [Range(0.05f, 5f)]
        public float blinkTime = 0.5f;

        [Tooltip("The speed of the path points")]
        [Range(0.005f, 1f)]
        public float speed = 0.01f; //every t time, the position need to be updated

        [Tooltip("The interval between two points")]
        [Range(0.01f, 2f)]
        public float intervalSize = .5f; // between position

        [Tooltip("The dot product factor used to display the arrow indicator")]
        public float arrowDotProductFactor = 0.75f;

        public ZALRAZO.Unity.EmptyEvent OnInvisible;
        public ZALRAZO.Unity.EmptyEvent OnVisible;

        #endregion Public_members

        #region Private_members

        /// <summary>
        /// Starting at Min makes the first active frame start a blink toward blinkRange.max.
        /// </summary>
        BlinkState _blinkState = BlinkState.Min;
        /// <summary>
        /// Starting Visible lets the path be drawn on the first active frame, before any fade.
        /// </summary>
        FadeState _fadeState = FadeState.Visible;

        bool _showDirectionArrow = false; // indicator
        Transform _directionArrowInstance = null;
        Material _outlineMat = null; // OUTLINE color for action
        /// <summary>
        /// Pool of spheres; index 0 is nearest the target, and the list only grows.
        /// </summary>
        List<ProgressObject> _existingProgress = null;
        IUser _activeUser = null;

        /// <summary>
        /// _localProgress goes from 0 toward 1 in steps of 0.05 and then wraps to 0; _nextEvent is
        /// the time of the next step.
        /// </summary>
        float _halfSize = 0f, _localProgress = 0f, _nextEvent = 0f; // local progression
        /// <summary>
        /// NavMesh path corners, from the user's feet (index 0) to the target (last index).
        /// </summary>
        Vector3[] _corners = new Vector3[0]; // Path corners to the target
        Color _lastColor;
        bool _colorChanged = false;
        float _actualTime;

        /// <summary>
        /// Feet and target positions at the last path search; null forces a new search.
        /// </summary>
        Vector3? _lastFootPos;
        Vector3? _lastPos;

        #endregion

        #region Properties

        public bool showDirectionArrow
        {
            get
            {
                return _showDirectionArrow;
            }
            set
            {
                _showDirectionArrow = value;
            }
        }

        /// <summary>
        /// Taken from NotifyManager.instance on first use and cached from then on.
        /// </summary>
        IUser activeUser
        {
            get
            {
                if (_activeUser == null)
                {
                    _activeUser = NotifyManager.instance.activeUser;
                }
                return _activeUser;
            }
        }

        public Vector3 currentDirection
        {
            get
            {
                // Points from the feet toward corner 1, the end of the first path segment; with no
                // corners or no user it gives Vector3.forward.
                if(this._corners.Length > 0 && activeUser != null)
                    return (this._corners[1] - this.activeUser.footPosition).normalized;

                return Vector3.forward;
            }
        }

        public bool minDistanceReached
        {
            get
            {
                // A full 3D distance, so height difference counts too.
                return Vector3.Distance(activeUser.footPosition, this.transform.position) < MIN_DISTANCE;
            }
        }

        #endregion Properties
                
        //---------- FUNCTIONS ---------- //

        #region Lifecycle

        void Awake()
        {
            // The arrow is created as a separate scene object and later parented under the user,
            // which is why OnDestroy removes it by hand.
            _directionArrowInstance = InstantiateDirectionArrow();
            markObject.SetActive(false);// set OFF as default
            _existingProgress = new List<ProgressObject>();
            _halfSize = intervalSize / 2.0f;
            // Using the per-renderer material copy means the outline tweens change only this mark.
            _outlineMat = markObject.GetComponent<Renderer>().material; // get material from mark renderer
            _lastColor = color;
        }

        private void OnDestroy()
        {
            if (_directionArrowInstance != null)
                Destroy(_directionArrowInstance.gameObject);
        }

        void Update()
        {
            if (active)
            {
                if (!markObject.activeInHierarchy)
                    markObject.SetActive(true);

                UpdateHalo(); // on / off depends on the distance from user.

                _actualTime = Time.time; //It can be continue(always on).

                // Recomputed each frame so edits to intervalSize take effect while the path shows.
                _halfSize = intervalSize / 2.0f;

                if( _lastColor != color )
                {
                    _lastColor = color;
                    _colorChanged = true;
                }

                // Example: with speed 0.01 and a frame rate of 60, one 0.05 step happens per
                // frame, so the spheres loop one interval about every 20 frames.
                if (_actualTime > _nextEvent)
                {
                    _localProgress += 0.05f; // 0~1   progress bar update
                    if (_localProgress >= 1.0f) { _localProgress = 0; }
                    _nextEvent = _actualTime + speed; //_nextEvent is nearer, bar is updated.
                }

                // update every frame but state 'Visible' must have been updated at least once after pathfinding
                if (!fade || _fadeState == FadeState.Visible)
                {
                    // While fading out or invisible the path is not updated, so the spheres stay
                    // frozen until the next fade-in completes.
                    CalculateTrajectoryPositions();
                }

                if (fade)
                {
                    // Near the mark, a Visible state asks for a fade-out; away from it, an
                    // Invisible state asks for a fade-in; the in-between states wait for their
                    // tweens.
                    if (minDistanceReached)
                    {
                        if (_fadeState == FadeState.Visible)
                        {
                            _fadeState = FadeState.FadeOut;
                        }

                        if (_directionArrowInstance != null)
                            _directionArrowInstance.gameObject.SetActive(false);
                    }
                    else if (_fadeState == FadeState.Invisible)
                    {
                        _fadeState = FadeState.FadeIn;
                    }
                }

                UpdateDirectionArrow();
            }
            else
            {
                // Only the mark object is hidden here; the spheres and the arrow are hidden by
                // Hide.
                if (markObject.activeInHierarchy)
                    markObject.SetActive(false);
            }
        }

        #endregion Lifecycle

        /** Create an instance of the direction arrow from its model prefab. */
        public Transform InstantiateDirectionArrow()
        {
            Transform arrow = Instantiate(sphereDirectionModel).transform;
            arrow.localScale = Vector3.one;
            arrow.localRotation = Quaternion.identity;
            arrow.gameObject.SetActive(false);
            // Needs the model to have a child; the animator that plays _arrowController is added
            // to that child.
            arrow.transform.GetChild(0).gameObject.AddComponent<Animator>().runtimeAnimatorController = _arrowController;
            // Probe lighting and shadows are turned off on every mesh of the arrow.
            foreach (MeshRenderer mr in arrow.GetComponentsInChildren<MeshRenderer>())
            {
                mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
            }
            return arrow;
        }

        void UpdateHalo()
        {
            // A fade request stops the running outline tweens without finishing them and pauses
            // blinking, so the fade tween is the only one acting on the colour.
            if (_fadeState == FadeState.FadeIn || _fadeState == FadeState.FadeOut)
            {
                // disable
                _outlineMat.DOKill(false);
                _blinkState = BlinkState.Pause;


                switch (_fadeState)
                {
                    case FadeState.FadeIn:
                        _fadeState = FadeState.FadingIn;
                        // Fades the outline in to alpha 0.5 in half of blinkTime; on completion it
                        // becomes Visible, blinking restarts from Min, and OnVisible fires.
                        _outlineMat.DOColor(new Color(color.r, color.g, color.b, 0.5f), "_TintColor", blinkTime / 2f).OnComplete(() =>
                        {
                            _fadeState = FadeState.Visible;
                            _blinkState = BlinkState.Min;
                            if (OnVisible != null)
                            {
                                OnVisible();
                            }
                        });
                        break;
                    case FadeState.FadeOut:
                        _fadeState = FadeState.FadingOut;
                        // Fades the outline out to alpha 0 over the full blinkTime; blinking stays
                        // paused until the next fade-in completes.
                        _outlineMat.DOColor(new Color(color.r, color.g, color.b, 0), "_TintColor", blinkTime).OnComplete(() =>
                        {
                            _fadeState = FadeState.Invisible;
                            if (OnInvisible != null)
                            {
                                OnInvisible();
                            }
                        });
                        break;
                }
            }

            // Ping-pong blink: only the resting states start a tween, so one tween runs at a time,
            // and Pause does nothing here.
            switch (_blinkState)
            {
                case BlinkState.Min:

                    _blinkState = BlinkState.MinToMax;

                    _outlineMat.DOColor(new Color(color.r, color.g, color.b, blinkRange.max), "_TintColor", blinkTime).OnComplete(() =>
                    {
                        _blinkState = BlinkState.Max;
                    });
                    break;
                case BlinkState.Max:
                    _blinkState = BlinkState.MaxToMin;

                    _outlineMat.DOColor(new Color(color.r, color.g, color.b, blinkRange.min), "_TintColor", blinkTime).OnComplete(() =>
                    {
                        _blinkState = BlinkState.Min;
                    });
                    break;
            }
        }


        /// <summary>
        /// Moves the target to the nearest NavMesh point within SAMPLE_RADIUS, or keeps the given
        /// point if none is found. It clears the last feet position to force a new path search and
        /// restarts the progress loop. When the arrow is asked for, it is parented under the user's
        /// common anchor, which relies on the active user being a UserBase.
        /// </summary>
        public void DrawLine(Vector3 to, bool showDirectionArrow = false)
        {

            NavMeshHit hit; // nearest position from navmesh
            if (!NavMesh.SamplePosition(to, out hit, SAMPLE_RADIUS, NavMesh.AllAreas))
            {
                hit.position = to;
            }

            this.transform.position = hit.position; //Target position. Immobile.
            _lastFootPos = null;

            _localProgress = 0;
            _actualTime = Time.time;
            _nextEvent = _actualTime + speed;

            _showDirectionArrow = showDirectionArrow;
            if (showDirectionArrow)
            {
                _directionArrowInstance.SetParent((activeUser as UserBase).anchors.common.transform);
                _directionArrowInstance.localPosition = new Vector3(0f, 0f, MIN_DISTANCE);
                _directionArrowInstance.gameObject.SetActive(showDirectionArrow);
            }

            active = true;
        }

        /// <summary>
        /// Stops Update's work and hides every pooled sphere and the arrow; the mark object itself
        /// is hidden on the next Update.
        /// </summary>
        public void Hide()
        {
            active = false;
            for (int i = 0; i < _existingProgress.Count; ++i)
            {
                _existingProgress[i].SetActive(false);
            }

            _directionArrowInstance.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recolours every pooled sphere, hidden ones too; the outline picks up the new colour with
        /// its next tween, since each tween reads color.
        /// </summary>
        public void SetColor(Color color)
        {
            this.color = color;

            for (int i = 0; i < _existingProgress.Count; ++i)
            {
                _existingProgress[i].SetColor(this.color);
            }
        }

        // MATH_POINT. "Actual trajectory calculation part."
        void CalculateTrajectoryPositions()
        {
            // A new path search is needed when the feet moved or the target moved since the last
            // search, compared with Math3d.V3Equal; a null stored position always forces one.
            bool mustRecalculate = false;
            if (_lastFootPos != null)
            {
                mustRecalculate = !Math3d.V3Equal(activeUser.footPosition, _lastFootPos.Value);
            }
            else
            {
                mustRecalculate = true;
            }
            if(!mustRecalculate)
            {
                if (_lastPos != null)
                {
                    mustRecalculate = !Math3d.V3Equal(this.transform.position, _lastPos.Value);
                }
                else
                {
                    mustRecalculate = true;
                }
            }
            
            int beginIndex = 0, endIndex, beginOfList = 0, repeat = 0;
            Vector3 prevPos, dir, actualVec;
            // Offset that slides the spheres toward the target as progress grows, e.g.
            // intervalSize 0.5 at progress 0.4 gives 0.2.
            float localSize = intervalSize * _localProgress; // size of point depends on progress

            if (mustRecalculate) // Pathfinding (Actual positions)
            {
                NavMeshPath path = new NavMeshPath(); //Calculator
                NavMeshHit navFromPos; //sampled position
                if (!NavMesh.SamplePosition(activeUser.footPosition, out navFromPos, SAMPLE_RADIUS, NavMesh.AllAreas))
                {
                    navFromPos.position = activeUser.footPosition;
                }

                NavMeshHit navTargetPos;
                if (!NavMesh.SamplePosition(this.transform.position, out navTargetPos, SAMPLE_RADIUS, NavMesh.AllAreas))
                {
                    navTargetPos.position = this.transform.position;//if hit.hit is false
                }
                else
                {
                    // The target is snapped to the NavMesh, and _lastPos stores the snapped point,
                    // so the next frame compares against it.
                    this.transform.position = navTargetPos.position;
                }
                NavMesh.CalculatePath(navFromPos.position, navTargetPos.position, NavMesh.AllAreas, path);
                // Partial paths are kept; an invalid one becomes a straight two-point line from
                // the feet to the target.
                if (path.status != NavMeshPathStatus.PathInvalid)
                {
                    _corners = path.corners;
                }
                else // no way
                {
                    List<Vector3> corners = new List<Vector3>();
                    corners.Add(navFromPos.position);
                    corners.Add(this.transform.position); // set target directly
                    _corners = corners.ToArray();
                }

                _lastFootPos = navFromPos.position;
                _lastPos = this.transform.position;
            }

            // With no corners, or with the user already at the mark, every sphere is hidden and
            // none are placed.
            if (_corners.Length - 1 < 0 || minDistanceReached)
            { // Target is very close.
                for (int i = 0; i < _existingProgress.Count; ++i)
                {
                    if (_existingProgress[i].activeInHierarchy)
                        _existingProgress[i].SetActive(false);
                }
            }
            else
            {
                // Caculate points from above path
                prevPos = _corners[_corners.Length - 1];

                int pointsCount = 0;

                // First pass counts the spheres so halo heights can be spread over them. Each
                // segment gives floor(length / intervalSize), minus one on the segment at the user
                // and minus one more for a single-segment path; e.g. a 3.2-long single segment
                // with interval 0.5 gives 6 - 2 = 4.
                for (int cornerIndex = _corners.Length - 2; cornerIndex > -1; cornerIndex--)
                {
                    pointsCount += (int)(Vector3.Distance(_corners[cornerIndex], prevPos) / intervalSize);
                    if (cornerIndex == 0)
                    {
                        pointsCount--;
                        if (_corners.Length == 2)
                            pointsCount--;
                    }
                }

                float normalHaloHeight = 0.1f;
                float minHaloHeight = _activeUser.height * 0.75f;
                float difHaloHeight = (float)pointsCount - 2f;
                // Halo height rises linearly from 0.1 at index 0 to 75% of user height at index
                // pointsCount - 2. With height 1.6 and 4 points, offset = 1.1 / 2 = 0.55, so index
                // 0 gets 0.1 and index 2 gets 1.2.
                float offsetHaloHeight = (normalHaloHeight - minHaloHeight) / -difHaloHeight;
                    
                for (int cornerIndex = _corners.Length - 2; cornerIndex > -1; cornerIndex--)
                {               
                    // list 
                    beginOfList = beginIndex < 0 ? 0 : beginIndex;
                    beginIndex += (int)(Vector3.Distance(_corners[cornerIndex], prevPos) / intervalSize);
                    if (cornerIndex == 0)
                    {
                        beginIndex--;
                        if (_corners.Length == 2)
                            beginIndex--;
                    }

                    // Grows the pool so every index up to beginIndex exists; new spheres are named
                    // by their index, made children of this transform, and given the current
                    // colour.
                    if (_existingProgress.Count <= beginIndex)
                    {
                        endIndex = _existingProgress.Count;
                        for (int i = endIndex; i <= beginIndex; ++i) //Add empty parent and child object
                        {
                            _existingProgress.Add(new ProgressObject(progressPrefab.InstantiateTo(this.transform, i.ToString()).transform, false ));
                            _existingProgress[i].SetColor(color);
                        }
                    }

                    // Move and rotate
                    dir = (_corners[cornerIndex] - prevPos).normalized;
                    actualVec = dir * localSize;
                    // On the segment ending at the target, counting starts one interval further
                    // out; with interval 0.5 the first sphere is 0.75 from the target at progress
                    // 0 and slides to 0.275 at progress 0.95.
                    if (cornerIndex == _corners.Length - 2)
                    {
                        repeat = 1;
                    }else
                    {
                        repeat = 0;
                    }

                    for (int i = beginOfList; i <= beginIndex; ++i)
                    {
                        if(!_existingProgress[i].activeInHierarchy)
                            _existingProgress[i].SetActive(true);

                        if( _existingProgress[i].showHalo )
                        {
                            if( difHaloHeight <= 0 )
                            {
                                _existingProgress[i].haloHeight = -1; // to disable
                            }
                            else
                            {
                                _existingProgress[i].haloHeight = offsetHaloHeight * i + normalHaloHeight;
                            }
                        }

                        _existingProgress[i].position = prevPos +
                            (dir * (repeat * intervalSize + _halfSize) - actualVec);

                        // The sphere nearest the target shrinks and each segment's last sphere
                        // grows as progress rises, which hides the one-interval jump back when
                        // progress wraps.
                        if (i == beginOfList && cornerIndex == _corners.Length - 2) // first child scale down
                        {
                            _existingProgress[i].scale = Vector3.Lerp(Vector3.one, Vector3.zero, _localProgress);
                        }
                        else if (i == beginIndex) // last child scale up
                        {
                            _existingProgress[i].scale = Vector3.Lerp(Vector3.zero, Vector3.one, _localProgress);
                        }
                        else
                        {
                            _existingProgress[i].scale = Vector3.one;
                        }
                
                        // Rotation depends only on the segment direction, so it is updated only
                        // after a new path search.
                        if (mustRecalculate)
                        {
                            _existingProgress[i].sphere.rotation = Quaternion.LookRotation(dir);
                        }
                        repeat++;
                    }
                    prevPos = _corners[cornerIndex];
                }


                // disable unused childs / if is not enough 
                if (beginIndex < _existingProgress.Count)
                {
                    for (int i = beginIndex + 1; i < _existingProgress.Count; ++i)
                    {
                        if (_existingProgress[i].activeInHierarchy)
                            _existingProgress[i].SetActive(false);
                    }
                }
            }

            //Refresh Color Actually Changes Color
            if (_colorChanged)
            {
                SetColor(color);
                _colorChanged = false;
            }
        }

        void UpdateDirectionArrow()
        {
            //Only show when the user is not already looking toward the path
            if (_showDirectionArrow)
            {
                // Shows the arrow only while the user looks away from the path, and places it in
                // front of the head, pointing along the first path segment.
                var direction = this.currentDirection;

                float dotProduct = Vector3.Dot(_activeUser.head.transform.forward, direction);

                if (dotProduct >= arrowDotProductFactor)
                {
                    _directionArrowInstance.gameObject.SetActive(false);
                }
                else
                {

                    // The arrow is not shown again while the mark is fading out or invisible.
                    if (!_directionArrowInstance.gameObject.activeInHierarchy &&
                        _fadeState != FadeState.FadingOut && _fadeState != FadeState.FadeOut && _fadeState != FadeState.Invisible)
                    {
                        _directionArrowInstance.gameObject.SetActive(true);
                    }

                    //Put it in front of the user
                    Vector3 userLookDirectionHorizontal = new Vector3(_activeUser.head.transform.forward.x, 0, _activeUser.head.transform.forward.z);
                    Vector3 userDirectionArrowPos;

                    RaycastHit hitInfo;
                    // A raycast up to MIN_DISTANCE in the flat look direction; a hit on a wall
                    // puts the arrow 0.1 in front of the surface, while hits on interactive
                    // canvases or user devices are ignored.
                    if (Physics.Raycast(new Ray(_activeUser.head.transform.position, userLookDirectionHorizontal), out hitInfo, NavigationMark.MIN_DISTANCE))
                    {
                        if (hitInfo.collider.GetComponent<InteractiveCanvas>() != null || hitInfo.collider.GetComponent<IUserDevice>() != null)
                        {
                            userDirectionArrowPos = _activeUser.head.transform.position + userLookDirectionHorizontal * NavigationMark.MIN_DISTANCE;
                        }
                        else
                        {
                            userDirectionArrowPos = hitInfo.point + hitInfo.normal * 0.1f;
                        }
                    }
                    else
                    {
                        userDirectionArrowPos = _activeUser.head.transform.position + userLookDirectionHorizontal * NavigationMark.MIN_DISTANCE;
                    }

                    // The arrow is kept at head height whatever the ray hit.
                    _directionArrowInstance.position = new Vector3(userDirectionArrowPos.x, _activeUser.head.transform.position.y, userDirectionArrowPos.z);
                    _directionArrowInstance.rotation = Quaternion.LookRotation(direction, Vector3.up);
                }
            }
            else
            {
                if (_directionArrowInstance.gameObject.activeInHierarchy)
                    _directionArrowInstance.gameObject.SetActive(false);
            }
        }

        #region IGameObject

        /// <summary>
        /// Explicit IGameObject members forward to this component's own transform, gameObject and
        /// enabled.
        /// </summary>
        Transform IGameObject.transform
        {
            get
            {
                return this.transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        #endregion
    }
}
