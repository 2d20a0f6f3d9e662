/*
 * Measures the distance between two pointer transforms in an XR scene and draws it as a labelled
 * straight line, plus, in P2P mode, its X, Y and Z components as a stepped path. Each pointer can
 * be anchored to a hit object through a ParentData that stores the point in that object's local
 * space, so the pointer follows the object when it moves. Within a frame,
 * UpdatePointersPositionsWithParentData moves the pointers, SetAxisLength stores the lengths, and
 * Draw reads them, so Draw shows stale lengths unless SetAxisLength ran after the last move.
 * NextPointer steps placement from pointer01 to pointer02 to Finished. DrawLaser reuses the
 * pointers as the ends of a laser beam.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Awake expects every serialized transform to be assigned, the laser's first child to carry a
    /// MeshRenderer, and both pointers to carry a SphereCollider.
    /// </summary>
    public class Ruler : MonoBehaviour
    {
        #region BASE
        /// <summary>
        /// Only a change to Finished has a side effect in the setter below; the other values are
        /// just stored.
        /// </summary>
        public enum State
        {
            None,
            Moving,
            MovingEdit,
            Finished
        }
        /// <summary>
        /// CurrentPointer resolves to whichever pointer activePointer holds at call time, and
        /// matches neither pointer while activePointer is null.
        /// </summary>
        public enum PointerID
        {
            CurrentPointer,
            Pointer01,
            Pointer02,
        }
        /// <summary>
        /// The setter acts only on a real change; entering Finished sets firstUpdate on all four
        /// axes so their next DrawGeneric re-aims the labels at the user and recomputes the font
        /// size.
        /// </summary>
        public State state
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;

                    if (_state == State.Finished)
                    {
                        _xAxis.firstUpdate = true;
                        _yAxis.firstUpdate = true;
                        _zAxis.firstUpdate = true;
                        _normalAxis.firstUpdate = true;
                    }
                }
            }
        }
        public int ID { get; set; }
        /// <summary>
        /// Selects the mode: Continuous ignores pointer02's anchor and never reports a last
        /// pointer, and only P2P lets Draw show the X, Y and Z components.
        /// </summary>
        [HideInInspector]
        public DeviceMeasuringTape.DisplayType type;
        /// <summary>
        /// Public backing field; writing it directly skips the setter's firstUpdate reset.
        /// </summary>
        public State _state;


        #endregion BASE

        #region PUBLIC_PROPERTIES
        /// <summary>
        /// The pointer currently being placed; it starts at pointer01 and is null after NextPointer
        /// completes a measurement.
        /// </summary>
        public Transform activePointer { get; set; }

        public Vector3 pointer01Position
        {
            get
            {
                return _pointer01.position;
            }
            set
            {
                _pointer01.position = value;
            }
        }
        public Vector3 pointer02Position
        {
            get
            {
                return _pointer02.position;
            }
            set
            {
                _pointer02.position = value;
            }
        }
        #endregion PUBLIC_PROPERTIES

        #region SERIALIZED_VARIABLES
        /// <summary>
        /// Each axis parent must have children named Value, ArrowLeft, ArrowRight, AxisLeft and
        /// AxisRight, because AxisRendering looks them up by name.
        /// </summary>
        [SerializeField]
        private Transform _x = null;
        [SerializeField]
        private Transform _y = null;
        [SerializeField]
        private Transform _z = null;
        [SerializeField]
        private Transform _normal = null;
        [SerializeField]
        private Transform _laser = null;
        /// <summary>
        /// Each pointer needs a SphereCollider, and a first child with two MeshRenderer children
        /// for SetPointersShader.
        /// </summary>
        [SerializeField]
        private Transform _pointer01 = null;
        [SerializeField]
        private Transform _pointer02 = null;
        #endregion SERIALIZED_VARIABLES

        #region PRIVATE_VARIABLES
        /// <summary>
        /// A null anchor means the pointer stays where it was last placed in world space.
        /// </summary>
        private ParentData _pointer01ParentData;
        private ParentData _pointer02ParentData;

        private SphereCollider _pointer01Collider;
        private SphereCollider _pointer02Collider;


        /// <summary>
        /// Component lengths at or below this many metres are treated as zero by Draw and their
        /// axis is hidden.
        /// </summary>
        private float _precision = 0.00001f;
        /// <summary>
        /// Written by DrawLaser and read by GetLaserRay; it stays zero until DrawLaser runs with
        /// two distinct points.
        /// </summary>
        private Vector3 _laserDirection;


        private MeshRenderer _laserRendering;
        private RulerAxis _xAxis, _yAxis, _zAxis, _normalAxis;

        #endregion PRIVATE_VARIABLES

        #region MONO_BEHAVIOUR_METHODS
        /// <summary>
        /// The axes are built before state is assigned, because the state setter touches all four
        /// axes when it enters Finished.
        /// </summary>
        private void Awake()
        {
            _xAxis = new RulerAxis(_x);
            _yAxis = new RulerAxis(_y);
            _zAxis = new RulerAxis(_z);
            _normalAxis = new RulerAxis(_normal);
            _laserRendering = _laser.GetChild(0).GetComponent<MeshRenderer>();

            state = State.None;

            _pointer01Collider = _pointer01.GetComponent<SphereCollider>();
            _pointer02Collider = _pointer02.GetComponent<SphereCollider>();

            // The colliders stay disabled while pointers are being placed; NextPointer enables
            // them when the measurement completes.
            activePointer = _pointer01;

            SetPointersCollidersActive(false);
        }
        #endregion MONO_BEHAVIOUR_METHODS

        #region PUBLIC_METHODS
        /// <summary>
        /// Only a pointer that matches one of the two is detached; any other transform leaves both
        /// anchors unchanged.
        /// </summary>
        public void ResetParentData(Transform pointer)
        {
            if (pointer == _pointer01)
            {
                _pointer01ParentData = null;
            }
            if (pointer == _pointer02)
            {
                _pointer02ParentData = null;
            }
        }
        /// <summary>
        /// Detaches any pointer anchored to the object being removed or to any of its descendants,
        /// so UpdatePointersPositionsWithParentData never reads a removed transform.
        /// </summary>
        public void SnappingObjectDestroying(ITargetMoveObject targetMoveObject)
        {
            Transform[] childs = null;

            if (_pointer01ParentData != null)
            {
                if (_pointer01ParentData.transform == targetMoveObject.transform)
                {
                    _pointer01ParentData = null;
                }
                else
                {
                    childs = targetMoveObject.transform.GetComponentsInChildren<Transform>();

                    for (int i = 0; i < childs.Length; i++)
                    {
                        if (childs[i] == _pointer01ParentData.transform)
                        {
                            _pointer01ParentData = null;
                            break;
                        }
                    }
                }
            }
            if (_pointer02ParentData != null)
            {
                if (_pointer02ParentData.transform == targetMoveObject.transform)
                {
                    _pointer02ParentData = null;
                }
                else
                {
                    if (childs == null)
                    {
                        childs = targetMoveObject.transform.GetComponentsInChildren<Transform>();
                    }

                    for (int i = 0; i < childs.Length; i++)
                    {
                        if (childs[i] == _pointer02ParentData.transform)
                        {
                            _pointer02ParentData = null;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// vertexToForce, when given, replaces hit.point as the anchored position. With
        /// CurrentPointer and a null activePointer, neither anchor changes.
        /// </summary>
        public void SetPointerParentData(PointerID id, RaycastHit hit, Vector3? vertexToForce = null)
        {

            switch (id)
            {
                case PointerID.CurrentPointer:
                    if (activePointer == _pointer01)
                    {
                        _pointer01ParentData = new ParentData(hit, vertexToForce);
                    }
                    if (activePointer == _pointer02)
                    {
                        _pointer02ParentData = new ParentData(hit, vertexToForce);
                    }
                    break;
                case PointerID.Pointer01:
                    _pointer01ParentData = new ParentData(hit, vertexToForce);
                    break;
                case PointerID.Pointer02:
                    _pointer02ParentData = new ParentData(hit, vertexToForce);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// CurrentPointer dereferences activePointer, so it needs a non-null activePointer, meaning
        /// a call made before NextPointer completes a measurement.
        /// </summary>
        public void SetPointerActive(PointerID id, bool value)
        {
            switch (id)
            {
                case PointerID.CurrentPointer:
                    activePointer.gameObject.SetActive(value);
                    break;
                case PointerID.Pointer01:
                    _pointer01.gameObject.SetActive(value);
                    break;
                case PointerID.Pointer02:
                    _pointer02.gameObject.SetActive(value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Re-applies each anchor so the pointers follow objects that moved since the last frame.
        /// </summary>
        public void UpdatePointersPositionsWithParentData()
        {
            // Update Pointer01 ParentData in first place
            #region POINTER_01
            if (_pointer01ParentData != null)
            {
                // The null check together with Equals(null) also catches a destroyed Unity object;
                // such an anchor is dropped and the pointer keeps its last position.
                if (_pointer01ParentData.transform != null && !_pointer01ParentData.transform.Equals(null))
                {
                    _pointer01.position = _pointer01ParentData.GetWorldPosition();
                }
                else
                {
                    _pointer01ParentData = null;
                }
            }
            #endregion POINTER_01

            // Update Pointer02 ParentData unless Continuous,
            // Continuous only Pointer01 ParentData transform is used and Pointer02 ParentData ignored
            #region POINTER_02
            if (_pointer02ParentData != null)
            {
                // In Continuous mode the pointer02 anchor is kept but not applied, so pointer02
                // moves only through direct position writes.
                if (type != DeviceMeasuringTape.DisplayType.Continuous)
                {

                    if (_pointer02ParentData.transform != null && !_pointer02ParentData.transform.Equals(null))
                    {
                        _pointer02.position = _pointer02ParentData.GetWorldPosition();
                    }
                    else
                    {
                        _pointer02ParentData = null;
                    }
                }
            }
            #endregion POINTER_02
        }

        /// <summary>
        /// Fills the signed component lengths and the straight-line length. For example, pointer01
        /// at (0,0,0) and pointer02 at (3,0,4) with no shared anchor give x 3, y 0, z 4 and normal
        /// 5.
        /// </summary>
        public void SetAxisLength()
        {
            // Double negation, so this equals pointer02 minus pointer01 in world axes.
            Vector3 _pointersVector = -(pointer01Position - pointer02Position);

            if (_pointer01ParentData != null && _pointer02ParentData != null)
            {
                // When both pointers sit on the same transform, the components are expressed in
                // that transform's rotated axes. The direction is normalized and rescaled to the
                // world distance, so the transform's scale does not change the reported lengths.
                if (_pointer01ParentData.transform == _pointer02ParentData.transform)
                {
                    float dist = Vector3.Distance(pointer01Position, pointer02Position);

                    _pointersVector = -_pointer01ParentData.transform.InverseTransformDirection(_pointersVector).normalized * dist;
                }
            }

            // A distance is never negative, so the normal axis's length and lengthAbs are always
            // equal.
            float _normalLength = Vector3.Distance(_pointer01.position, _pointer02.position);

            _xAxis.length = _pointersVector.x;
            _xAxis.lengthAbs = Mathf.Abs(_pointersVector.x);

            _yAxis.length = _pointersVector.y;
            _yAxis.lengthAbs = Mathf.Abs(_pointersVector.y);

            _zAxis.length = _pointersVector.z;
            _zAxis.lengthAbs = Mathf.Abs(_pointersVector.z);

            _normalAxis.length = _normalLength;
            _normalAxis.lengthAbs = Mathf.Abs(_normalLength);
        }

        public void SetTextOverlay(ScriptableObject font)
        {
            _xAxis.SetTextOverlay(font);
            _yAxis.SetTextOverlay(font);
            _zAxis.SetTextOverlay(font);
            _normalAxis.SetTextOverlay(font);
        }

        /// <summary>
        /// Places the axis parents so that they step from pointer01 by half lengths, giving an X,
        /// then Y, then Z staircase toward pointer02. The normal axis is always drawn between the
        /// two pointers.
        /// </summary>
        public void Draw(bool drawAll)
        {
            // First Axis
            _x.position = new Vector3(pointer01Position.x + (_xAxis.halfLength), pointer01Position.y, pointer01Position.z);

            // Second Axis
            _y.position = new Vector3(_x.position.x + (_xAxis.halfLength), _x.position.y + (_yAxis.halfLength), _x.position.z);

            // Third Axis
            _z.position = new Vector3(_y.position.x, _y.position.y + (_yAxis.halfLength), _y.position.z + (_zAxis.halfLength));

            // Normal
            _normal.position = (pointer02Position - pointer01Position) / 2f;

            // The component axes appear only when drawAll is set and the mode is P2P; otherwise
            // all three are hidden.
            if (drawAll && type == DeviceMeasuringTape.DisplayType.P2P)
            {
                // These resolve to the staircase corners. For pointer01 at (0,0,0) and pointer02
                // at (3,0,4), offsetX is (3,0,0), offsetY is (3,0,0) and offsetZ is (3,0,4), which
                // is pointer02.
                Vector3 offsetX = _x.position + new Vector3(_xAxis.halfLength, 0, 0);
                Vector3 offsetY = _y.position + new Vector3(0, _yAxis.halfLength, 0);
                Vector3 offsetZ = _z.position + new Vector3(0, 0, _zAxis.halfLength);

                #region REPOSITION_DIFFERENT_AXIS_USING_COPY_OBJECT_PARENT
                if (_pointer01ParentData != null && _pointer02ParentData != null)
                {
                    if (_pointer01ParentData.transform == _pointer02ParentData.transform)
                    {
                        // InverseTransformDirection ignores scale, so stepping along the parent's
                        // unit right, up and forward vectors by these components still ends at
                        // pointer02, now along the object's own axes.
                        Vector3 parentPointersVector = _pointer01ParentData.transform.InverseTransformDirection((pointer02Position - pointer01Position).normalized) * Vector3.Distance(pointer01Position, pointer02Position);

                        offsetX = pointer01Position + (_pointer01ParentData.transform.right * parentPointersVector.x);

                        offsetY = offsetX + (_pointer01ParentData.transform.up * parentPointersVector.y);

                        offsetZ = offsetY + (_pointer01ParentData.transform.forward * parentPointersVector.z);
                    }
                }
                #endregion REPOSITION_DIFFERENT_AXIS_USING_COPY_OBJECT_PARENT

                #region REWRITE_MEASURING_TAPE
                // X
                if (_xAxis.lengthAbs > _precision && _xAxis.lengthAbs != _normalAxis.lengthAbs)
                {
                    // A component is hidden when it is about zero or exactly equals the straight
                    // length. For a difference of (2,0,0), x equals the normal length 2 and y and
                    // z are 0, so only the normal line is shown.
                    _xAxis.Show();
                    _xAxis.DrawGeneric(pointer01Position, offsetX);
                }
                else
                {
                    _xAxis.Hide();
                }

                // Y
                if (_yAxis.lengthAbs > _precision && _yAxis.lengthAbs != _normalAxis.lengthAbs)
                {
                    _yAxis.Show();
                    _yAxis.DrawGeneric(offsetX, offsetY);
                }
                else
                {
                    _yAxis.Hide();
                }

                // Z
                if (_zAxis.lengthAbs > _precision && _zAxis.lengthAbs != _normalAxis.lengthAbs)
                {
                    _zAxis.Show();
                    _zAxis.DrawGeneric(offsetY, offsetZ);
                }
                else
                {
                    _zAxis.Hide();
                }
                #endregion REWRITE_MEASURING_TAPE
            }
            else
            {
                _xAxis.Hide();
                _yAxis.Hide();
                _zAxis.Hide();
            }

            // The normal line is always shown. Pointer02 is reactivated here because DrawLaser
            // deactivates it.
            _normalAxis.Show();

            if (!_pointer02.gameObject.activeInHierarchy)
            {
                _pointer02.gameObject.SetActive(true);
            }

            _normalAxis.DrawGeneric(pointer01Position, pointer02Position);
        }

        /// <summary>
        /// An id of 1 selects pointer01, and any other value selects pointer02.
        /// </summary>
        public void SetPointerPosition(Vector3 position, int id)
        {
            Transform active = id == 1 ? _pointer01 : _pointer02;
            active.position = position;
        }

        /// <summary>
        /// Cycles pointer01, then pointer02, then Finished, then pointer01. It returns true only on
        /// the step that finishes, and that step also enables the pointer colliders.
        /// </summary>
        public bool NextPointer()
        {
            if (activePointer == _pointer02)
            {
                activePointer = null;
                SetPointersCollidersActive(true);
                state = State.Finished;
                return true;
            }
            else if (activePointer == null)
            {
                // Restarting from null does not disable the colliders again; DrawLaser does that
                // when it runs.
                state = State.Moving;
                activePointer = _pointer01;
                return false;
            }
            else if (activePointer == _pointer01)
            {
                state = State.Moving;
                activePointer = _pointer02;
                _pointer02.gameObject.SetActive(true);
                return false;
            }
            return false;
        }

        /// <summary>
        /// In P2P the second pointer is the last one to place. In Continuous this always returns
        /// false.
        /// </summary>
        public bool isLastPointer()
        {
            if (type == DeviceMeasuringTape.DisplayType.Continuous)
            {
                return false;
            }
            else
            {
                return (activePointer == _pointer02);
            }
        }

        /// <summary>
        /// Renderer.material gives each renderer its own material instance, so only these four
        /// pointer meshes get the new shader.
        /// </summary>
        public void SetPointersShader(Shader shader)
        {
            _pointer01.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.shader = shader;
            _pointer01.GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.shader = shader;
            _pointer02.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material.shader = shader;
            _pointer02.GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material.shader = shader;
        }

        public void SetPointersCollidersActive(bool state)
        {
            _pointer01Collider.enabled = state;
            _pointer02Collider.enabled = state;
        }

        /// <summary>
        /// Deactivates pointer02 before any other check, so even a zero-length call hides it; the
        /// laser transform itself stays untouched in that case.
        /// </summary>
        public void DrawLaser(Vector3 start, Vector3 end, Material mat)
        {
            if (_pointer02.gameObject.activeInHierarchy)
            {
                _pointer02.gameObject.SetActive(false);
            }

            if (Vector3.Distance(start, end) == 0)
            {
                return;
            }

            if (!_laser.gameObject.activeInHierarchy)
            {
                _laser.gameObject.SetActive(true);
            }

            _laserRendering.material = mat;
            _laser.position = start;

            // The colliders are turned off while the laser drives the pointers and stay off until
            // NextPointer finishes a measurement.
            if (_pointer01Collider.enabled || _pointer02Collider.enabled)
            {
                SetPointersCollidersActive(false);
            }

            _pointer01.position = start;
            _pointer02.position = end;
            _laserDirection = (end - start).normalized;
            // Rotates the laser so its local up points from end back toward start, composed onto
            // its current rotation.
            _laser.rotation = Quaternion.FromToRotation(_laser.up, -_laserDirection) * _laser.rotation;

            if (_laser.localScale.y != Vector3.Distance(start, end))
            {
                _laser.localScale = new Vector3(0.01f, Vector3.Distance(start, end) / 2, 0.01f);
            }
        }

        /// <summary>
        /// The ray starts at pointer01, which DrawLaser placed at the laser's start; invert
        /// reverses its direction.
        /// </summary>
        public Ray GetLaserRay(bool invert = false)
        {
            if (!invert)
                return new Ray(_pointer01.position, _laserDirection);
            else
                return new Ray(_pointer01.position, -_laserDirection);
        }

        /// <summary>
        /// Hides the four axes and the laser but leaves the pointer objects active.
        /// </summary>
        public void Hide()
        {
            _xAxis.Hide();
            _yAxis.Hide();
            _zAxis.Hide();
            _normalAxis.Hide();
            _laser.gameObject.SetActive(false);
        }
        public void HideLaser()
        {
            _laser.gameObject.SetActive(false);
        }
        /// <summary>
        /// Moves the pointers to their parent's origin instead of deactivating them.
        /// </summary>
        public void HidePointers()
        {
            _pointer01.localPosition = Vector3.zero;
            _pointer02.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Shows all three component axes whatever their length; the next Draw hides them again
        /// where needed.
        /// </summary>
        public void Show()
        {
            _xAxis.Show();
            _yAxis.Show();
            _zAxis.Show();
            _normalAxis.Show();
            _laser.gameObject.SetActive(true);
        }

        public void ShowLaser()
        {
            _laser.gameObject.SetActive(true);
        }
        #endregion PUBLIC_METHODS

        #region INTERNAL_CLASS
        /// <summary>
        /// Anchors a point to a hit object by keeping it in that object's local space, so
        /// GetWorldPosition tracks the object's later moves.
        /// </summary>
        public class ParentData
        {
            private Vector3 _localPosition;
            public Transform transform;

            public ParentData(RaycastHit hit, Vector3? vertexToForce = null)
            {
                // Needs a hit with a non-null collider, since every path dereferences
                // hit.collider.
                var test = hit.collider.transform.GetComponent<ITargetMoveObject>();

                transform = hit.collider.transform;

                if (test != null)
                {
                    // A hit on a proxy is re-anchored to the proxy's interactive target, so the
                    // point follows the object the proxy stands for.
                    if (test.isProxy)
                    {
                        var proxy = test.transform.GetComponent<BaseProxy>();
                        if (proxy != null)
                        {
                            transform = proxy.interactiveTarget.transform;
                        }
                    }
                }

                // Without a forced vertex the raw hit point is stored; otherwise the given world
                // point is stored in the same local space.
                if (vertexToForce == null)
                {
                    _localPosition = transform.InverseTransformPoint(hit.point);
                }
                else
                {
                    _localPosition = transform.InverseTransformPoint((Vector3)vertexToForce);
                }
            }

            public Vector3 GetWorldPosition()
            {
                return transform.TransformPoint(_localPosition);
            }
        }
        /// <summary>
        /// One measured segment with two arrows, two shafts and a text label. length is signed, and
        /// lengthAbs drives sizing and the label text.
        /// </summary>
        private class RulerAxis
        {
            public float length;
            public float lengthAbs;
            private float _arrowLength, _axisScale, _lastUserDistance, _textSize;
            private Vector3 _direction, _axisScaleVector;
            private AxisRendering _components;
            public bool firstUpdate;
            private IUser _activeUser;

            public RulerAxis(Transform parent)
            {
                // The user is captured once here, and all later label facing and sizing use that
                // user's transform.
                _activeUser = NotifyManager.GetOrCreateInstance().activeUser;

                _components = new AxisRendering(parent);
                _axisScale = 0f;
                _axisScaleVector = Vector3.zero;
                // The arrow length is the world-space width of the arrow mesh bounds at
                // construction, and later scale changes do not update it.
                _arrowLength = _components.arrowLeft.GetChild(0).GetComponent<MeshRenderer>().bounds.size.x;
                length = 0f;
                lengthAbs = 0f;
                _direction = Vector3.zero;
                _lastUserDistance = 0f;
                _textSize = 0f;
            }

            /// <summary>
            /// Signed, so in Draw a negative length steps the staircase in the negative direction.
            /// </summary>
            public float halfLength
            {
                get
                {
                    return length / 2;
                }
            }

            public float halfLengthAbs
            {
                get
                {
                    return lengthAbs / 2;
                }
            }

            /// <summary>
            /// Updates the label first, then lays the arrows and shafts between start and end. A
            /// zero-length segment returns after the label update.
            /// </summary>
            public void DrawGeneric(Vector3 start, Vector3 end)
            {
                #region ROTATION_TEXTS
                // && binds tighter than ||, so firstUpdate alone is enough to re-aim the label.
                if (
                    firstUpdate ||
                    (start == _components.arrowLeft.position && end == _components.arrowRight.position)
                    && (Vector3.Distance(_components.text.transform.position, _activeUser.transform.position) / 2) == _components.text.fontSize)
                {
                    // Looking at the point mirrored through the text from the user turns the text
                    // to face the user.
                    _components.text.transform.LookAt(2 * _components.text.transform.position - _activeUser.transform.position);
                    // The font size is half the distance to the user, so the label grows with
                    // distance; a user 4 m away gives size 2.
                    _components.text.fontSize = Vector3.Distance(_components.text.transform.position, _activeUser.transform.position) / 2;
                    _textSize = GetTextSize();
                    firstUpdate = false;
                }

                _components.text.text = this.ToString();
                #endregion ROTATION_TEXTS

                #region REDRAW_BECAUSE_POSITION
                // Recomputes the font size and the cached text size whenever the user distance has
                // changed since the last frame.
                if (_lastUserDistance != Vector3.Distance(_components.text.transform.position, _activeUser.transform.position) / 2)
                {
                    _components.text.fontSize = Vector3.Distance(_components.text.transform.position, _activeUser.transform.position) / 2;
                    _textSize = GetTextSize();
                    _lastUserDistance = _components.text.fontSize;
                }

                if (Vector3.Distance(start, end) == 0)
                {
                    return;
                }
                #endregion REDRAW_BECAUSE_POSITION

                _direction = (start - end).normalized;

                #region REWRITE_ARROWS
                _components.arrowLeft.position = start;
                _components.arrowRight.position = end;

                _components.arrowLeft.rotation = Quaternion.FromToRotation(_components.arrowLeft.right, _direction) * _components.arrowLeft.rotation;
                _components.arrowRight.rotation = Quaternion.FromToRotation(_components.arrowRight.right, -_direction) * _components.arrowRight.rotation;
                #endregion REWRITE_ARROWS

                #region REDRAW_AXIS
                _components.axisLeft.position = start;
                _components.axisRight.position = end;

                // Each shaft fills what is left of half the segment after the text and the arrow.
                // With lengthAbs 1, text 0.1 and arrow 0.05, the result is (0.5 - 0.1 - 0.05) / 2
                // = 0.175.
                _axisScale = (halfLengthAbs - (_textSize) - _arrowLength) / 2;

                // if we're going to render text in same axis of measuring tape
                if (lengthAbs < _textSize)
                {
                    _components.axisRightRenderer.enabled = false;
                    _components.axisLeft.rotation = Quaternion.FromToRotation(_components.axisLeft.up, -_direction) * _components.axisLeft.rotation;
                    _axisScale = halfLengthAbs;
                    _axisScaleVector = new Vector3(0.01f, _axisScale, 0.01f);
                    _components.axisLeft.localScale = _axisScaleVector;
                    _components.text.transform.position = _components.axisLeft.position;
                    _components.text.transform.position -= _components.axisLeft.transform.up * _axisScale + _components.axisLeft.transform.forward * 0.07f;
                    _components.text.transform.LookAt(2 * _components.text.transform.position - _activeUser.transform.position);
                }
                else
                {
                    // Clamped so a label wider than the segment's half cannot give a negative
                    // shaft scale.
                    if (_axisScale < 0)
                    {
                        _axisScale = 0;
                    }

                    // Re-enables the right shaft that the short-segment branch may have disabled.
                    if (!_components.axisRightRenderer.enabled)
                    {
                        _components.axisRightRenderer.enabled = true;
                    }

                    _components.axisLeft.rotation = Quaternion.FromToRotation(_components.axisLeft.up, _direction) * _components.axisLeft.rotation;
                    _components.axisRight.rotation = Quaternion.FromToRotation(_components.axisRight.up, -_direction) * _components.axisRight.rotation;

                    // Each shaft starts one arrow length back from its arrow tip so that it does
                    // not overlap the arrowhead.
                    _components.axisLeft.position = _components.arrowLeft.position - (_components.axisLeft.up * _arrowLength);
                    _components.axisRight.position = _components.arrowRight.position - (_components.axisRight.up * _arrowLength);

                    _axisScaleVector = new Vector3(0.01f, _axisScale, 0.01f);
                    _components.axisLeft.localScale = _axisScaleVector;
                    _components.axisRight.localScale = _axisScaleVector;

                    // The label sits at the midpoint, in the gap the two shorter shafts leave.
                    _components.text.transform.position = (_components.arrowLeft.position + _components.arrowRight.position) / 2;
                    _components.text.transform.LookAt(2 * _components.text.transform.position - _activeUser.transform.position);
                }
                #endregion REDRAW_AXIS
            }

            public void SetTextOverlay(ScriptableObject font)
            {
                _components.text.font = font;
            }

            /// <summary>
            /// Returns the label's footprint along the axis: half its height for an exactly
            /// vertical axis, otherwise 0.8 of its width. The test uses exact float equality.
            /// </summary>
            private float GetTextSize()
            {
                // If the axis is vertical
                var v3 = _components.axisLeft.up;
                if (v3.y == 1 || v3.y == -1)
                {
                    return _components.textMeshRenderer.bounds.size.y * 0.5f;
                }

                return _components.textMeshRenderer.bounds.size.x * 0.8f;
            }

            public void Hide()
            {
                _components.Hide();
            }
            public void Show()
            {
                _components.Show();
            }
            /// <summary>
            /// Below one metre the value is shown as whole centimetres, otherwise as metres with
            /// two decimals; 0.456 gives "46cm" and 1.234 gives "1.23m".
            /// </summary>
            public override string ToString()
            {
                int tens = (int)(lengthAbs);

                if (tens == 0)
                {
                    return $"{(lengthAbs * 100).ToString("F0")}cm";
                }
                return $"{(lengthAbs).ToString("F2")}m";
            }
        }

        /// <summary>
        /// Gathers an axis's named child transforms and renderers, and matches the label colour to
        /// the shaft material.
        /// </summary>
        public class AxisRendering
        {
            public Transform parent;
            public Transform arrowLeft;
            public Transform arrowRight;
            public Transform axisLeft;
            public Transform axisRight;
            public MeshRenderer axisLeftRenderer;
            public MeshRenderer axisRightRenderer;
            public ITextMeshPro_Wrapper text;
            public MeshRenderer textMeshRenderer;

            public AxisRendering(Transform parent)
            {
                this.parent = parent;

                // Find returns null for a missing child, so a misnamed child causes a
                // NullReferenceException here.
                text = parent.Find("Value").GetComponent<ITextMeshPro_Wrapper>();
                textMeshRenderer = text.meshRenderer;
                arrowLeft = parent.Find("ArrowLeft");
                arrowRight = parent.Find("ArrowRight");
                axisLeft = parent.Find("AxisLeft");

                axisLeftRenderer = axisLeft.GetChild(0).GetComponent<MeshRenderer>();
                axisRight = parent.Find("AxisRight");
                axisRightRenderer = axisRight.GetChild(0).GetComponent<MeshRenderer>();

                text.color = axisLeftRenderer.sharedMaterial.color;
            }

            /// <summary>
            /// Hide and Show toggle only the GameObjects; the right shaft renderer's enabled flag
            /// is separate and is restored only by DrawGeneric.
            /// </summary>
            public void Hide()
            {
                text.gameObject.SetActive(false);
                arrowLeft.gameObject.SetActive(false);
                arrowRight.gameObject.SetActive(false);
                axisLeft.gameObject.SetActive(false);
                axisRight.gameObject.SetActive(false);
            }

            public void Show()
            {
                text.gameObject.SetActive(true);
                arrowLeft.gameObject.SetActive(true);
                arrowRight.gameObject.SetActive(true);
                axisLeft.gameObject.SetActive(true);
                axisRight.gameObject.SetActive(true);
            }
        }
        #endregion INTERNAL_CLASS
    }
}
