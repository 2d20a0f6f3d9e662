/*
 * Turns a held device into a measuring tool that keeps a list of Ruler objects, one of which is
 * selected by index, and lets the user fix each ruler's two end points. In Laser mode one trigger
 * press places both ends: the start on a surface and the end where a cast along that surface's
 * normal lands. In P2P mode each end takes its own press, and placed points can be dragged later.
 * RaycastUpdate sends the controller ray first to door, button and canvas targets, then to
 * ProcessLaser or ProcessP2P, and InternalRelease handles the grip button. DynamicUpdate re-casts
 * finished measures on a timer, and the IReplayable members save device state as FrameData and
 * drive these updates.
 */
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.Snapping;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Unity.XR.Tablet;

/// <summary>
/// Device used to measure virtual objects within the scene and the model.
/// Two types of measure has been added to the device:
/// A simple point to point measure by using the trigger button or a continuous mesure by using the laser.
/// </summary>

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Most members read and update the shared _rulers list and the _selectedRuler index, so any
    /// removal must leave the index within the list or let RaycastUpdate clamp it.
    /// </summary>
    public class DeviceMeasuringTape : DeviceBase, IReplayable, IGameObject
    {
        /// <summary>
        /// Must be assigned, because CreateNewRuler and ShowUI dereference it without a check.
        /// </summary>
        [SerializeField] TabletMeasuringTapePopup measuringTapePanel = default;

        /// <summary>
        /// If this is left empty in the inspector, Start searches the scene for an eraser. When one
        /// is found, its delete event reaches OnDestroySnappingObject so rulers can drop references
        /// to erased objects.
        /// </summary>
        [SerializeField]
        DeviceEraser _deviceEraser = default;

        /// <summary>
        /// Define the laser update rate if the measure is dynamic.
        /// Be aware that lower this value affects the performances.
        /// </summary>
        [Tooltip("Refresh rate if the measure update (in seconds)")]
        public float laserUpdateTimer = 0.5f;

        /// <summary>
        /// Define the size of the snapping when use vertex snapping is activated.
        /// </summary>
        [Tooltip("Radius of the snapping")]
        [Range(0.01f, 50f)]
        public float snappingRadius = 2f;

        /// <summary>
        /// Selects whether RaycastUpdate calls ProcessLaser or ProcessP2P. Changing the field in
        /// the inspector bypasses the type property, so the selected ruler is not reconfigured.
        /// </summary>
        [SerializeField]
        [Tooltip("Type of measurement, laser or point to point")]
        DisplayType _type = DisplayType.Laser;

        /// <summary>
        /// When true, DynamicUpdate refreshes finished rulers at most once every laserUpdateTimer
        /// seconds. When false, finished rulers are only redrawn through Draw.
        /// </summary>
        [Tooltip("Update or not the measure")]
        public bool isDynamic;

        /// <summary>
        /// Read by ReleaseDevice, which destroys every ruler when this is false and only the
        /// selected ruler when it is true.
        /// </summary>
        [SerializeField]
        [Tooltip("Keep all measures asfter device release")]
        bool _keepMeasures = false;

        /// <summary>
        /// When set, the raw hit point is replaced by the snapped vertex from VertexVisualizer. A
        /// VertexVisualizer must then exist in the scene, because Start finds it once and
        /// RaycastUpdate uses it directly.
        /// </summary>
        [Tooltip("Use snapping to place the points")]
        public bool useVertexSnapping = false;

        /// <summary>
        /// Passed to each Ruler.Draw. The field is public, so writing it directly skips the redraw
        /// that the drawAll property performs.
        /// </summary>
        [Tooltip("Draw detailled axis")]
        [SerializeField]
        public bool _drawAll = false;

        public bool keepMeasures
        {
            get => _keepMeasures;
            set => _keepMeasures = value;
        }

        public bool drawAll
        {
            get => _drawAll;
            // Redraws only on a real change, so the UI can set the same value repeatedly at no
            // cost.
            set
            {
                if (_drawAll != value)
                {
                    _drawAll = value;
                    Draw();
                }
            }
        }

        /// <summary>
        /// Highlight colour applied to a pointer when it becomes selectedPointer and accepts the
        /// Over event.
        /// </summary>
        public Highlight.Color pointerHighlightColor = Highlight.Color.deepSkyBlue;

        /// <summary>
        /// Pointer used to move a previously fixed position.
        /// </summary>
        private ITargetPointer _selectedPointer = null;

        public ITargetPointer selectedPointer
        {
            get => _selectedPointer;
            // On a change, the old pointer gets Out and, if it accepts, leaves activeTargets and
            // loses its highlight. The new pointer then gets Over and is highlighted if it
            // accepts. Assigning the pointer that is already selected sends Trigger to it instead.
            set
            {
                if (value != _selectedPointer)
                {
                    if (!_selectedPointer.IsDestroyed() && _selectedPointer.OnPointer(PointerEvent.Out, this))
                    {
                        activeTargets.Remove(_selectedPointer);
                        NotifyManager.highlight.Off(_selectedPointer.gameObject);
                    }

                    _selectedPointer = value;

                    if (!_selectedPointer.IsDestroyed() && _selectedPointer.OnPointer(PointerEvent.Over, this))
                    {
                        activeTargets.Add(_selectedPointer);
                        NotifyManager.highlight.On(_selectedPointer.gameObject, pointerHighlightColor);
                    }
                }
                else if (!_selectedPointer.IsDestroyed() && _selectedPointer.OnPointer(PointerEvent.Trigger, this))
                {

                }
            }
        }

        /// <summary>
        /// Builds the list of accepted target interfaces on first read and caches it in
        /// _targetTypes for later reads.
        /// </summary>
        public override List<Type> targetTypes
        {
            get
            {
                if (_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetPointer));
                    _targetTypes.Add(typeof(ITargetDefault));
                }
                return _targetTypes;
            }
        }

        /// <summary>
        /// Highlighted UI interactive canvas, used to mannage the focus.
        /// </summary>
        private InteractiveCanvas _interactiveCanvas = null;
        /// <summary>
        /// Entering a canvas hides the selected ruler so the measure is not drawn over the UI, and
        /// leaving it shows the ruler again. Every assignment, even of the same canvas, ends by
        /// sending Trigger to the current canvas, so the per-frame assignment in InternalRaycast
        /// triggers a hovered canvas on each update.
        /// </summary>
        public InteractiveCanvas interactiveCanvas
        {
            get => _interactiveCanvas;
            set
            {
                if (_interactiveCanvas != value)
                {
                    if (_interactiveCanvas != null)
                    {
                        _interactiveCanvas.OnPointer(PointerEvent.Out, this);
                    }

                    _interactiveCanvas = value;

                    if (_interactiveCanvas != null)
                    {
                        // _selectedRuler can fall outside the list after removals or be -1 after a
                        // release, so every direct index is range-checked here.
                        if (_selectedRuler >= 0 && _selectedRuler < _rulers.Count)
                        {
                            _rulers[_selectedRuler].gameObject.SetActive(false);
                        }
                        _interactiveCanvas.OnPointer(PointerEvent.Over, this);
                    }
                    else
                    {
                        if (_selectedRuler >= 0 && _selectedRuler < _rulers.Count)
                        {
                            _rulers[_selectedRuler].gameObject.SetActive(true);
                        }
                    }
                }
                if (_interactiveCanvas != null)
                {
                    _interactiveCanvas.OnPointer(PointerEvent.Trigger, this);
                }
            }
        }

        /// <summary>
        /// Clears the pointer and canvas through their setters, so Out events and highlight removal
        /// run before the door checker is cleared. Called on release and whenever the ray finds
        /// nothing usable.
        /// </summary>
        protected override void ClearTargets()
        {
            selectedPointer = null;
            interactiveCanvas = null;
            _doorInteractionChecker.ClearTargets();
        }

        /// <summary>
        /// _onEdit is true while the user drags an already placed P2P pointer.
        /// _onEditorOriginalPosition holds that pointer's position from when the drag began, so a
        /// grip press can put it back.
        /// </summary>
        private bool _onEdit = false;
        private Vector3 _onEditorOriginalPosition = Vector3.zero;

        [SerializeField]
        GameObject _rulerPrefab;

        /// <summary>
        /// Each ruler's ID is used as its index in this list: InternalRelease removes rulers by ID
        /// and renumbers the rest afterwards. _selectedRuler is the ruler that input currently acts
        /// on.
        /// </summary>
        List<Ruler> _rulers = null;
        int _selectedRuler;

        /// <summary>
        /// Pointer currently highlighted, used to focus on the pointers
        /// but see trought the ruler.
        /// </summary>
        private Transform _highlightedPointer = null;

        /// <summary>
        /// Time.time value before which DynamicUpdate does nothing.
        /// </summary>
        private float _nextLaserUpdateEvent = 0f;


        /// <summary>
        /// Used to snap hit points to vertices and to hide the shown vertices when the ray hits
        /// nothing.
        /// </summary>
        private VertexVisualizer _vertexVisualizer = null;

        // checks if the device encouter some references error 
        // preventing execution
        private bool _error = false;

        /// <summary>
        /// Looked up by name in Start. Shader.Find returns null when a shader is not available.
        /// They are applied to every ruler's pointers by SetPointersOverlayShader and
        /// SetPointersDefaultShader.
        /// </summary>
        private Shader uiOverlayShader;
        private Shader uiDefaultShader;
        /// <summary>
        /// overlayFont is given to each new ruler. standardFont is applied to all remaining rulers
        /// when the device is released with measures kept.
        /// </summary>
        public ScriptableObject standardFont;
        public ScriptableObject overlayFont;

        /// <summary>
        /// _green colours the laser preview when the cast along the normal hits something, and _red
        /// colours it when the cast misses.
        /// </summary>
        [SerializeField]
        Material _green;
        [SerializeField]
        Material _red;

        /// <summary>
        /// A root object created in Start that groups all rulers. It is not a child of the device,
        /// so placed measures do not move with the device.
        /// </summary>
        private Transform _rulersParent;

        Highlight.Color _highlightColor = Highlight.Color.white;
        public override Highlight.Color highlightColor
        {
            get => _highlightColor;
            set => _highlightColor = value;
        }

        /// <summary>
        /// ChangeType runs before _type is stored, so it receives the new value as a parameter
        /// while the field still holds the old one.
        /// </summary>
        public DisplayType type
        {
            get => _type;
            set
            {
                ChangeType(value);
                _type = value;
            }
        }

        /// <summary>
        /// Continuous has the same value as Laser, so switches over the type need only the Laser
        /// and P2P cases.
        /// </summary>
        public enum DisplayType
        {
            Laser,
            P2P,
            Continuous = Laser
        }

        /// <summary>
        /// Snapshot of device and ruler state saved for one replay frame. Equality and hashing
        /// cover only the transform, snapping, drawAll and selectedRuler. The ruler arrays,
        /// numberOfRulers and keepMeasures play no part in whether two frames compare equal.
        /// </summary>
        private class FrameData
        {
            public Vector3[] pointer01;
            public Vector3[] pointer02;
            public Ruler.State[] states;
            public DisplayType[] types;
            public int[] IDs;

            public bool useVertexSnapping;
            public bool drawAll;
            public bool keepMeasures;

            public int numberOfRulers;
            public int selectedRuler;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;



            // overrides

            public override bool Equals(object obj)
            {
                // result starts from the type test, which is also false for null, and any field
                // mismatch clears it.
                bool result = obj is FrameData;
                if (result)
                {
                    if (position != (obj as FrameData).position)
                        result = false;
                    if (rotation != (obj as FrameData).rotation)
                        result = false;
                    if (scale != (obj as FrameData).scale)
                        result = false;
                    if (useVertexSnapping != (obj as FrameData).useVertexSnapping)
                        result = false;
                    if (drawAll != (obj as FrameData).drawAll)
                        result = false;
                    if (selectedRuler != (obj as FrameData).selectedRuler)
                        result = false;
                }
                return result;
            }

            public override int GetHashCode()
            {
                // Combines the same six fields that Equals compares, multiplying by 7 at each step
                // starting from 13, so frames that compare equal also hash alike.
                int hash = 13;
                hash = hash * 7 + position.GetHashCode();
                hash = hash * 7 + rotation.GetHashCode();
                hash = hash * 7 + scale.GetHashCode();
                hash = hash * 7 + useVertexSnapping.GetHashCode();
                hash = hash * 7 + drawAll.GetHashCode();
                hash = hash * 7 + selectedRuler.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                // Includes only the transform and two flags after the replay prefix. Ruler data
                // does not appear in the text.
                return string.Format("{0} DeviceMeasuringTape: {1} {2} {3} {4} {5}", ReplayManager.prefix, position, rotation, scale, drawAll, useVertexSnapping);
            }
        }

        /// <summary>
        /// Created in Start. On release it is restored and then cleared, in that order.
        /// </summary>
        public TransformData initialTransform { get; private set; }

        /// <summary>
        /// Returns 0 until Start has created the list.
        /// </summary>
        public int rulersCount
        {
            get
            {
                if (_rulers != null)
                {
                    return _rulers.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, giving each
        /// instance a fresh replay id.
        /// </summary>
        private void Reset()
        {
            replayId = ReplayManager.GenerateReplayId();
        }

        /// <summary>
        /// Caches the shaders and the collider, connects to the eraser, finds the vertex
        /// visualizer, and creates the ruler parent with an empty list and index 0. It then
        /// registers with ReplayManager and builds the checker for RotatingDoor, ControlButton and
        /// SlidingDoor targets.
        /// </summary>
        private void Start()
        {
            uiOverlayShader = Shader.Find("UI/Overlay");
            uiDefaultShader = Shader.Find("UI/Default");

            _collider = GetComponent<Collider>();

            if (_deviceEraser == null)
            {
                _deviceEraser = FindObjectOfType<DeviceEraser>();
            }
            if (_deviceEraser != null)
            {
                _deviceEraser.OnDeleteObject += OnDestroySnappingObject;
            }

            _vertexVisualizer = FindObjectOfType<VertexVisualizer>();

            _rulersParent = new GameObject("RulersParent").transform;
            _rulersParent.localPosition = Vector3.zero; // do not touch
            _rulers = new List<Ruler>();

            initialTransform = new TransformData();

            _selectedRuler = 0;

            ReplayManager.instance.Register(this);

            _doorInteractionChecker = new GenericInteractionChecker(this, typeof(RotatingDoor), typeof(ControlButton), typeof(SlidingDoor));
        }

        Collider _collider = null;
        GenericInteractionChecker _doorInteractionChecker = null;







        /// <summary>
        /// Runs only while _error is false. It first clamps the selection to the last ruler, so 3
        /// rulers with the index at 5 gives index 2. A surface hit is snapped if requested,
        /// guarantees at least one ruler and is passed to the handler for the current type. Without
        /// a hit, the shown vertices are hidden.
        /// </summary>
        private void RaycastUpdate()
        {
            if (!_error)
            {
                if (_selectedRuler >= _rulers.Count && _rulers.Count > 0)
                {
                    _selectedRuler = _rulers.Count - 1;
                }

                Collider internalCollider = null;
                RaycastHit hit;
                
                if (InternalRaycast(out hit))
                {
                    // A measurable surface was hit, so any door or button target from an earlier
                    // frame is dropped.
                    _doorInteractionChecker.target = null;

                    Vector3 vertex = hit.point;

                    if (useVertexSnapping)
                    {
                        vertex = _vertexVisualizer.CheckVertexSnapping(hit);
                    }

                    // Recreates a ruler after the list has been emptied, for example by
                    // DestroyRulers or a release, so the handlers always have a selected ruler.
                    if (_rulers.Count == 0)
                    {
                        CreateNewRuler();
                    }

                    switch (_type)
                    {
                        case DisplayType.Laser:
                            ProcessLaser(hit, vertex);
                            break;
                        case DisplayType.P2P:
                            ProcessP2P(hit, vertex);
                            break;
                    }
                }
                else
                {
                    _vertexVisualizer.HideVerticesInRange();
                }

                // Skipped while a canvas is hovered, because the interactiveCanvas setter has
                // hidden the selected ruler.
                if (interactiveCanvas == null)
                {
                    Draw();
                }

                if (internalCollider != null)
                {
                    internalCollider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Throttled refresh of finished rulers. For example, with laserUpdateTimer at 0.5 a run at
        /// Time.time 10.2 sets the next run to 10.7, and calls at 10.5 do nothing. Each finished
        /// ruler first takes new positions from the objects it is attached to. Laser rulers are
        /// then re-cast, and every finished ruler is resized and redrawn.
        /// </summary>
        private void DynamicUpdate()
        {
            if (isDynamic)
            {
                if (Time.time > _nextLaserUpdateEvent)
                {
                    _nextLaserUpdateEvent = Time.time + laserUpdateTimer;

                    for (int i = 0; i < _rulers.Count; i++)
                    {
                        if (_rulers[i].state == Ruler.State.Finished)
                        {
                            _rulers[i].UpdatePointersPositionsWithParentData();

                            if (_rulers[i].type == DisplayType.Laser)
                            {
                                // Both new positions start as the current ones, so an end whose
                                // search finds nothing keeps its refreshed position.
                                bool newPosition = false;
                                Vector3 newPointerPos0 = _rulers[i].pointer01Position;
                                Vector3 newPointerPos1 = _rulers[i].pointer02Position;

                                Ray ray = _rulers[i].GetLaserRay(false);
                                // Hits are sorted nearest first. The first one that is not a
                                // pointer collider and lies beyond distance zero becomes the new
                                // second end; a hit at distance zero is one the sphere overlapped
                                // at its start.
                                RaycastHit[] args = Physics.SphereCastAll(ray, click.radius, Mathf.Infinity).OrderBy(h => h.distance).ToArray();

                                foreach (var arg in args)
                                {
                                    if (!arg.collider.name.Contains("Pointer") && arg.distance > 0f)
                                    {
                                        newPosition = true;
                                        newPointerPos1 = arg.point;

                                        break;
                                    }
                                }


                                // The reverse cast moves the first end only when a pointer
                                // collider lies before the first surface. Hits of Pointer at 0.1
                                // and Wall at 2.0 move it to the wall point, while a lone Wall at
                                // 2.0 leaves it unchanged. A hit at about zero distance stops the
                                // search.
                                ray = _rulers[i].GetLaserRay(true);
                                args = Physics.SphereCastAll(ray, click.radius, Mathf.Infinity).OrderBy(h => h.distance).ToArray();


                                bool hitPointer = false;
                                for (int j = 0; j < args.Length; j++)
                                {
                                    if (args[j].collider.name.Contains("Pointer"))
                                    {
                                        // if the last pointer is not finished it's the highlighted previous pointer
                                        // so ignore this one
                                        hitPointer = true;
                                        continue;
                                    }
                                    else if (Mathf.Approximately(args[j].distance, 0f))
                                    {
                                        break;
                                    }
                                    else if (args[j].distance > 0f)
                                    {
                                        if (hitPointer)
                                        {
                                            newPosition = true;
                                            newPointerPos0 = args[j].point;
                                            hitPointer = false;
                                        }
                                        break;
                                    }
                                }

                                // Writes both ends when either search succeeded, the second end
                                // before the first.
                                if (newPosition)
                                {
                                    _rulers[i].SetPointerPosition(newPointerPos1, 2);
                                    _rulers[i].SetPointerPosition(newPointerPos0, 1);
                                }
                            }

                            _rulers[i].SetAxisLength();
                            _rulers[i].Draw(_drawAll);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by the eraser before an object is deleted. Each ruler receives the object's
        /// ITargetMoveObject component, which is null when the object has none.
        /// </summary>
        private void OnDestroySnappingObject(Transform tr, SnappingSurface surface)
        {
            for (int i = 0; i < rulersCount; i++)
            {
                _rulers[i].SnappingObjectDestroying(tr.GetComponent<ITargetMoveObject>());
            }
        }


        /// <summary>
        /// Acts only on a grip press. During a P2P edit, the grip puts the dragged pointer back,
        /// finishes that ruler and reselects the last one. Otherwise the controller ray deletes the
        /// ruler whose pointer it hits, and any other hit or a miss releases the device.
        /// </summary>
        private void InternalRelease()
        {
            if (input.buttonDown.Contains(ButtonID.Grip))
            {
                if (_onEdit)
                {
                    // Uses the position saved when the edit began in ProcessP2P.
                    _rulers[_selectedRuler].activePointer.position = _onEditorOriginalPosition;
                    _onEdit = false;
                    _rulers[_selectedRuler].SetPointersCollidersActive(true);
                    _rulers[_selectedRuler].activePointer = null;
                    _rulers[_selectedRuler].state = Ruler.State.Finished;
                    _selectedRuler = _rulers.Count - 1;
                    return;
                }


                RaycastHit hit = new RaycastHit();

                if (Physics.SphereCast(activeUser.GetRay(side), click.radius, out hit, Mathf.Infinity))
                {
                    if (hit.collider)
                    {
                        if (hit.collider.name.Contains("Pointer"))
                        {
                            // The parent ruler's ID is used as the list index. Renumbering
                            // afterwards keeps IDs equal to indices: with rulers 0, 1 and 2,
                            // deleting ruler 1 turns the former ruler 2 into ruler 1, and the
                            // selection moves to 1.
                            int id = hit.collider.transform.parent.GetComponent<Ruler>().ID;
                            Destroy(_rulers[id].gameObject);
                            _rulers.RemoveAt(id);

                            _selectedRuler = _rulers.Count - 1;

                            for (int i = 0; i < _rulers.Count; i++)
                            {
                                _rulers[i].ID = i;
                            }
                        }
                        else
                        {
                            ReleaseDevice();
                        }
                    }
                    else
                    {
                        ReleaseDevice();
                    }
                }
                else
                {
                    ReleaseDevice();
                }
            }
        }

        /// <summary>
        /// Without kept measures every ruler is destroyed and the index is reset to 0. With kept
        /// measures only the selected ruler is destroyed, and the others get the standard font and
        /// default shader back. Both paths clear targets, enable the collider, restore the
        /// transform, hide the UI, show the controller and release the device.
        /// </summary>
        private void ReleaseDevice()
        {
            if (!_keepMeasures)
            {
                DestroyRulers();
                _selectedRuler = 0;

                ClearTargets();

                SetColliderActive(true);
                initialTransform.Restore();
                initialTransform.Clear();

                uiTopUIs.Hide();
                activeUser.SetControllerVisible(side, true);
                activeUser.Release(gameObject);
            }
            else
            {
                if (_selectedRuler >= 0 && _selectedRuler < _rulers.Count)
                {
                    Destroy(_rulers[_selectedRuler].gameObject);
                    _rulers.RemoveAt(_selectedRuler);
                }
                // When no ruler is left this gives -1. The next RaycastUpdate then sees an empty
                // list and CreateNewRuler selects the new ruler.
                _selectedRuler = _rulers.Count - 1;

                ClearTargets();

                //// defaults rulers parameters
                SetColliderActive(true);
                SetRulersTextOverlay(standardFont);
                SetPointersDefaultShader();
                initialTransform.Restore();
                initialTransform.Clear();


                // hide the UI
                uiTopUIs.Hide();

                activeUser.SetControllerVisible(side, true);
                activeUser.Release(gameObject);
            }
        }



        /// <summary>
        /// Shows the measuring popup in ShowUI and is hidden on release.
        /// </summary>
        public UITopUIs uiTopUIs;

        /// <summary>
        /// Walks the sphere-cast hits nearest first, and the first match decides the result. A hit
        /// accepted by the door checker clears the pointer and canvas, hides the selected ruler and
        /// returns false. A hit on an InteractiveCanvas receives OnInteract and returns false. The
        /// first collider whose name lacks "Pointer" is the surface and returns true. With no
        /// match, targets are cleared and an empty hit is returned.
        /// </summary>
        bool InternalRaycast(out RaycastHit hit)
        {
            hit = new RaycastHit();
            _highlightedPointer = null;
            // select the laser 
            RaycastHit[] args = Physics.SphereCastAll(activeUser.GetRay(side), click.radius, Mathf.Infinity).OrderBy(h => h.distance).ToArray();

            ITargetInteractive target = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (_doorInteractionChecker.MultipleRaycastUpdate(args[i], out target))
                {
                    selectedPointer = null;
                    interactiveCanvas = null;
                    hit = args[i];
                    if (_selectedRuler >= 0 && _selectedRuler < _rulers.Count)
                    {
                        _rulers[_selectedRuler].gameObject.SetActive(false);
                    }
                    return false;
                }
                else
                {
                    target = null;
                    // Any hit the door checker does not accept shows the selected ruler again,
                    // undoing a hide from a door hit in an earlier frame.
                    if (_selectedRuler >= 0 && _selectedRuler < _rulers.Count)
                    {
                        _rulers[_selectedRuler].gameObject.SetActive(true);
                    }
                    interactiveCanvas = args[i].collider.GetComponent<InteractiveCanvas>();

                    if (interactiveCanvas != null)
                    {
                        hit = args[i];
                        activeHit = hit;
                        interactiveCanvas.OnInteract(this);
                        _doorInteractionChecker.target = null;
                        return false;
                    }
                    if (!args[i].collider.name.Contains("Pointer"))
                    {
                        hit = args[i];
                        activeHit = args[i];
                        return true;
                    }
                    // While the selected ruler is placing its last pointer, passed pointers are
                    // not recorded.
                    if (!_rulers[_selectedRuler].isLastPointer())
                    {
                        // we do not want to see the highlight while we draw our mesure
                        _highlightedPointer = args[i].collider.transform;
                    }
                }
            }

            // Nothing usable was hit, so the canvas, the stored hit and all targets are reset,
            // which also removes pointer highlights.
            interactiveCanvas = null;
            activeHit = new RaycastHit();
            hit = activeHit;
            ClearTargets();
            return false;
        }                

        /// <summary>
        /// Process multiple hit on a laser.
        /// </summary>
        /// <param name="hit"></param>
        /// <param name="vertex"></param>
        void ProcessLaser(RaycastHit hit, Vector3 vertex)
        {
            selectedPointer = null;
            RaycastHit hit2 = new RaycastHit();
            Ray ray = new Ray(vertex, hit.normal);

            if (Physics.SphereCast(ray, click.radius, out hit2, Mathf.Infinity) && hit2.collider)
            {
                if (_rulers[_selectedRuler].state != Ruler.State.Finished)
                {
                    _rulers[_selectedRuler].DrawLaser(vertex, hit2.point, _green);
                }

                if (input.buttonDown.Contains(ButtonID.Trigger) && _rulers[_selectedRuler].state != Ruler.State.Finished)
                {
                    _rulers[_selectedRuler].SetPointerPosition(vertex, 1);
                    _rulers[_selectedRuler].SetPointerPosition(hit2.point, 2);
                    _rulers[_selectedRuler].state = Ruler.State.Finished;
                    // set pointer's parent objects and position
                    _rulers[_selectedRuler].SetPointerParentData(Ruler.PointerID.Pointer01, hit);
                    _rulers[_selectedRuler].SetPointerParentData(Ruler.PointerID.Pointer02, hit2);
                    _rulers[_selectedRuler].HideLaser();
                    // The finished ruler's pointer colliders are turned on so InternalRaycast and
                    // InternalRelease can find its pointers.
                    _rulers[_selectedRuler].SetPointersCollidersActive(true);
                    CreateNewRuler(-1);
                    _selectedRuler = _rulers.Count - 1;
                }
            }
            else if (_rulers[_selectedRuler].state != Ruler.State.Finished)
                _rulers[_selectedRuler].DrawLaser(vertex, hit.normal * 50 + vertex, _red);
        }

        /// <summary>
        /// Adds a prefab instance and selects it, or selects forceValue, which must be a valid
        /// index; ChangeType passes 0 only when the list was empty. The ruler is placed at
        /// (-100,-100,-100) under the ruler parent, given the current type and the overlay font,
        /// and its second pointer is hidden. The delete buttons are then refreshed and
        /// DynamicUpdate runs.
        /// </summary>
        public void CreateNewRuler(int forceValue = -1)
        {
            _rulers.Add(Instantiate(_rulerPrefab).GetComponent<Ruler>());

            if (forceValue == -1)
            {
                _selectedRuler = _rulers.Count - 1;
            }
            else
            {
                _selectedRuler = forceValue;
            }

            _rulers[_selectedRuler].transform.position = -Vector3.one * 100;
            _rulers[_selectedRuler].transform.SetParent(_rulersParent);
            _rulers[_selectedRuler].ID = _selectedRuler;
            _rulers[_selectedRuler].type = type;
            _rulers[_selectedRuler].SetPointerActive(Ruler.PointerID.Pointer02, false);
            _rulers[_selectedRuler].SetTextOverlay(overlayFont);
            measuringTapePanel.UpdateDeleteButtonsState();
            DynamicUpdate();
        }

        /// <summary>
        /// With no pointer under the ray, the selected ruler is used and any pointer selection is
        /// cleared. When the ray passes over a pointer, that pointer's ruler is used, and the
        /// pointer is selected unless an edit is already running. The ruler's active pointer then
        /// follows the hit point, and a trigger press either finishes an edit or places the point.
        /// Alternatively, a trigger press on a selected pointer starts an edit.
        /// </summary>
        void ProcessP2P(RaycastHit hit, Vector3 vertex)
        {
            // if the user is editing a pointer, we remove the highlighted state
            Ruler refRuler;

            if (_highlightedPointer == null)
            {
                refRuler = _rulers[_selectedRuler];
                selectedPointer = null;
            }
            else
            {
                refRuler = _highlightedPointer.parent.GetComponent<Ruler>();

                if (_rulers[_selectedRuler].activePointer != null)
                {
                    // bypass the issue between the current pointer and the OnHover pointer
                    // because it triggers a bug and force the mouse to select randomly
                    // an other pointer
                    _rulers[_selectedRuler].activePointer.position = -Vector3.one * 10;
                }

                if (!_onEdit)
                {
                    selectedPointer = _highlightedPointer.GetComponent<Pointer>();
                }
            }

            // used to move home pointer
            if (refRuler.activePointer != null && selectedPointer == null)
            {
                if (refRuler.activePointer.position != vertex)
                {
                    refRuler.activePointer.position = vertex;
                    // Parent data is refreshed on every move, so the point stays attached to
                    // whatever object it currently lies on.
                    refRuler.SetPointerParentData(Ruler.PointerID.CurrentPointer, hit,vertex);
                }

                // setting up points 
                if (input.buttonDown.Contains(ButtonID.Trigger))
                {
                    if (_onEdit)
                    {
                        _onEdit = false;
                        refRuler.SetPointersCollidersActive(true);
                        refRuler.SetPointerParentData(Ruler.PointerID.CurrentPointer, hit, vertex);
                        refRuler.activePointer = null;
                        refRuler.state = Ruler.State.Finished;
                        _selectedRuler = _rulers.Count - 1;
                    }
                    else
                    {
                        refRuler.SetPointerParentData(Ruler.PointerID.CurrentPointer, hit, vertex);

                        // When NextPointer returns true, a new ruler is appended and selected for
                        // the next measure.
                        if (refRuler.NextPointer())
                        {
                            CreateNewRuler(-1);
                            _selectedRuler = _rulers.Count - 1;
                        }
                    }
                }
            }
            else if (input.buttonDown.Contains(ButtonID.Trigger) && selectedPointer != null && ! _onEdit)
            {
                // Disabling the edited ruler's colliders keeps the ray from hitting the pointer
                // being dragged. A laser ruler becomes P2P so its ends can then be moved one at a
                // time.
                refRuler.SetPointersCollidersActive(false);
                _onEdit = true;
                // This runs before the index switches to refRuler.ID, so it moves the active
                // pointer of the previously selected ruler to the world origin.
                _rulers[_selectedRuler].activePointer.position = Vector3.zero;
                _selectedRuler = refRuler.ID;
                refRuler.ResetParentData(selectedPointer.transform);
                refRuler.activePointer = selectedPointer.transform;
                _onEditorOriginalPosition = selectedPointer.transform.position;

                if (refRuler.type == DisplayType.Laser)
                {
                    refRuler.type = DisplayType.P2P;
                }

                refRuler.state = Ruler.State.MovingEdit;
            }
        }



        /// <summary>
        /// Cancels any edit, creates a ruler if the list is empty, and resets only the selected
        /// ruler: state None, the new type, hidden. P2P hides the laser, clears the active pointer
        /// and calls NextPointer, while Laser hides the pointers and shows the laser. Finished
        /// rulers keep their own type.
        /// </summary>
        void ChangeType(DisplayType newType)
        {
            _onEdit = false;

            if (_rulers.Count == 0)
            {
                CreateNewRuler(0);
            }

            _rulers[_selectedRuler].state = Ruler.State.None;
            _rulers[_selectedRuler].type = newType;
            _rulers[_selectedRuler].Hide();

            if (newType == DisplayType.P2P)
            {
                _rulers[_selectedRuler].HideLaser();
                _rulers[_selectedRuler].activePointer = null;
                _rulers[_selectedRuler].NextPointer();
                _rulers[_selectedRuler].state = Ruler.State.None;
            }
            else
            {
                _rulers[_selectedRuler].HidePointers();
                _rulers[_selectedRuler].ShowLaser();
            }
        }

        /// <summary>
        /// Draw all started measures within the scene.
        /// </summary>
        public void Draw()
        {
            // Rulers still in state None are skipped.
            for (int i = 0; i < _rulers.Count; i++)
            {
                if (_rulers[i].state != Ruler.State.None)
                {
                    _rulers[i].SetAxisLength();
                    _rulers[i].Draw(drawAll);
                }
            }
        }

        /// <summary>
        /// Opens the popup and syncs its controls with the device. Both delete buttons are enabled
        /// only when there is more than one ruler, so with one ruler or none they are disabled.
        /// </summary>
        public void ShowUI()
        {
            uiTopUIs.ShowPopup(measuringTapePanel.data.name);
            measuringTapePanel.deleteAllMeasuresButton.interactable = _rulers.Count > 1;
            measuringTapePanel.deleteLastMeasureButton.interactable = _rulers.Count > 1;
            measuringTapePanel.showAllAxisSlider.SetValue(_drawAll, true, false);

            if(type == DisplayType.Laser)
            {
                measuringTapePanel.laserSlider.SetValue(true, true, false);
                measuringTapePanel.p2pSlider.SetValue(false, true, false);
            }
            else // p2p
            {
                measuringTapePanel.laserSlider.SetValue(false, true, false);
                measuringTapePanel.p2pSlider.SetValue(true, true, false);
            }
        }

        /// <summary>
        /// Set a collider active state on the device.
        /// </summary>
        public void SetColliderActive(bool state)
        {
            // Fetches the collider when it is not cached yet, so this works even before Start has
            // run.
            if (_collider == null)
                _collider = GetComponent<Collider>();
            if (_collider != null)
                _collider.enabled = state;
        }

        /// <summary>
        /// Remove and destroy all the measures available.
        /// </summary>
        public void DestroyRulers()
        {
            // The index goes back to 0, and the next RaycastUpdate that hits a surface creates a
            // new ruler.
            for (int i = 0; i < _rulers.Count; i++)
            {
                Destroy(_rulers[i].gameObject);
            }
            _rulers.Clear();
            _selectedRuler = 0;
        }

        /// <summary>
        /// Remove and destroy the last measure available.
        /// </summary>
        public void DestroyLastRuler()
        {
            // Does nothing with fewer than two rulers. During an edit, the ruler before the last
            // is removed. If that was the edited ruler, the edit is cancelled and the last ruler
            // is selected; if the selection lay after it, the index shifts down. Otherwise the
            // ruler just before the selection is removed: with 3 rulers and index 2, index 1 is
            // removed and the index becomes 1.
            if (_rulers.Count > 1)
            {
                if (_onEdit)
                {
                    int last = _rulers.Count - 2;
                    Destroy(_rulers[last].gameObject);
                    _rulers.RemoveAt(last);
                    if (_selectedRuler == last)
                    {
                        _onEdit = false;
                        _selectedRuler = _rulers.Count - 1;
                    }
                    else if (_selectedRuler > last)
                        _selectedRuler--;
                }
                else
                {
                    Destroy(_rulers[_selectedRuler - 1].gameObject);
                    _rulers.RemoveAt(_selectedRuler - 1);
                    _selectedRuler--;
                }
            }
        }

        /// <summary>
        /// Hide all rulers within the scene.
        /// </summary>
        public void HideAll()
        {
            for (int i = 0; i < _rulers.Count; i++)
            {
                _rulers[i].Hide();
            }
        }

        /// <summary>
        /// Also used on release to return kept rulers from the overlay font to the standard font.
        /// </summary>
        public void SetRulersTextOverlay(ScriptableObject font)
        {
            for (int i = 0; i < _rulers.Count; i++)
            {
                _rulers[i].SetTextOverlay(font);
            }
        }

        private void SetPointersDefaultShader()
        {
            for (int i = 0; i < _rulers.Count; i++)
            {
                _rulers[i].SetPointersShader(uiDefaultShader);
            }
        }

        public void SetPointersOverlayShader()
        {
            for (int i = 0; i < _rulers.Count; i++)
            {
                _rulers[i].SetPointersShader(uiOverlayShader);
            }
        }

        #region IReplayable

        public void ReplayAwake() { }

        public void ReplayPreUpdate() { }

        FrameData _frameDataCache = null;

        /// <summary>
        /// Input-driven logic runs only while the device is held by a user who is not locked.
        /// RaycastUpdate runs before InternalRelease, so a grip press acts on this frame's
        /// selection and edit state.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            if (activeUser != null && !activeUser.locked)
            {
                RaycastUpdate();
                InternalRelease();
            }
        }

        /// <summary>
        /// During playback the same logic runs only once the replay data reports its last frame as
        /// loaded and a user holds the device.
        /// </summary>
        public void ReplayUpdateReplaying()
        {
            if (data.lastFrameLoaded && activeUser != null)
            {
                RaycastUpdate();
                InternalRelease();
            }
        }

        /// <summary>
        /// Runs whether or not the device is held, so kept measures keep following moving objects
        /// after release.
        /// </summary>
        public void ReplayUpdate()
        {
            DynamicUpdate();
        }

        public void ReplayPostUpdate() { }

        /// <summary>
        /// The cache is reused until SaveFrame returns true, then dropped so the next call builds a
        /// new object. Without a holder the cache is passed as it stands. numberOfRulers is -1 when
        /// the ruler list does not exist yet.
        /// </summary>
        public void SaveData(long tick, long subtick)
        {
            if (_frameDataCache == null)
                _frameDataCache = new FrameData();

            if (activeUser != null)
            {
                _frameDataCache.position = transform.position;
                _frameDataCache.rotation = transform.rotation;
                _frameDataCache.scale = transform.lossyScale;
                _frameDataCache.useVertexSnapping = useVertexSnapping;
                _frameDataCache.drawAll = drawAll;
                _frameDataCache.keepMeasures = _keepMeasures;
                _frameDataCache.selectedRuler = _selectedRuler;

                if (_rulers != null)
                {
                    _frameDataCache.numberOfRulers = _rulers.Count;
                    _frameDataCache.pointer01 = new Vector3[_frameDataCache.numberOfRulers];
                    _frameDataCache.pointer02 = new Vector3[_frameDataCache.numberOfRulers];
                    _frameDataCache.types = new DisplayType[_frameDataCache.numberOfRulers];
                    _frameDataCache.states = new Ruler.State[_frameDataCache.numberOfRulers];
                    _frameDataCache.IDs = new int[_frameDataCache.numberOfRulers];

                    for (int i = 0; i < _rulers.Count; i++)
                    {
                        _frameDataCache.pointer01[i] = _rulers[i].pointer01Position;
                        _frameDataCache.pointer02[i] = _rulers[i].pointer02Position;
                        _frameDataCache.IDs[i] = _rulers[i].ID;
                        _frameDataCache.states[i] = _rulers[i].state;
                        _frameDataCache.types[i] = _rulers[i].type;
                    }
                }
                else
                {
                    _frameDataCache.numberOfRulers = -1;
                }
            }

            if (data.SaveFrame(tick, subtick, _frameDataCache))
                _frameDataCache = null;
        }

        /// <summary>
        /// Passes the frame and interpolation ratio to the replay data without applying anything to
        /// the rulers here.
        /// </summary>
        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        public IReplayData replayData
        {
            get { return data; }
            // The as-cast stores null for replay data of any other frame type.
            set { data = value as ReplayData<FrameData>; }
        }

        ReplayData<FrameData> data = new ReplayData<FrameData>();

        public string replayId
        {
            get { return _replayId; }
            set { _replayId = value; }
        }
        #endregion
    }
}
