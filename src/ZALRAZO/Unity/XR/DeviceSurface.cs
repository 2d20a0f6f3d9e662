/*
 * Lets a user's pointing device outline a flat polygon by placing points on surfaces, shows its
 * area, and lets points be dragged or appended afterwards. While a non-locked user holds the
 * device, each recording replay tick runs RaycastUpdate and then InternalRelease. RaycastUpdate
 * relies on InternalRaycast to choose between door or button hits, UI canvases, existing points
 * and planes, and to place the laser cursor. The first three points fix a Plane that later points
 * and drags are projected onto. Draw rebuilds the edge loop, a two-sided mesh and the area text
 * whenever _needRedraw is set, while _onDelete holds Draw off during removals.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALRAZO.Unity;
using System.Linq;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.XR.Dialog;
using DG.Tweening;
using UnityEngine.UI;
using HighlightColor = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR {

	public class DeviceSurface : DeviceBase, IReplayable, IGameObject
	{

		#region serial fields

		/// <summary>
		/// Cursor marker placed at the current aim point. Start unparents it, and while a point or
		/// canvas is targeted it is hidden.
		/// </summary>
		[SerializeField]
		private Transform _laser;

		/// <summary>
		/// Lift along the hit normal applied to the laser while the first three points are placed;
		/// half of it sets the grid's starting z offset.
		/// </summary>
		[SerializeField, Range(0.00001f, 1)]
		private float _zFightOffset = 0.01f;

		[SerializeField]
		private Material _surfaceMaterial;

		[SerializeField]
		private GameObject _pointerPrefab;

		[SerializeField]
		private Transform _tooltipParent;

		#endregion

		#region Fields

		private HighlightColor _highlightColor = HighlightColor.White;
		private ITargetPointer _target;

		private InteractiveCanvas _interactiveCanvas;

		private ITooltip _tooltip;

		private GameObject _meshObject;
		private GameObject _inverseMeshObject;

		private bool _onDelete;
		/// <summary>
		/// Set by every change to the point list. RaycastUpdate calls Draw only when this is true
		/// and at least one point exists, and Draw clears it.
		/// </summary>
		private bool _needRedraw;
		private float _area;

		private List<Pointer> _pointers;
		private MeshFilter _filter;
		private MeshFilter _inverseFilter;

		/// <summary>
		/// Index of the point being dragged, or -1 when none. While it is set, InternalRaycast does
		/// not re-read the target from hits.
		/// </summary>
		private int _editIndex = -1;
		/// <summary>
		/// Position the dragged point returns to when a move would cross an edge or overlap another
		/// point.
		/// </summary>
		private Vector3 _editInitialPos;
		/// <summary>
		/// Built from the first three points; it is only meaningful once three points exist.
		/// </summary>
		private Plane _plane;

		private Transform _pointAnchor;

		private Collider _collider;

		/// <summary>
		/// Created in Start for RotatingDoor, ControlButton and SlidingDoor; its hits take priority
		/// over everything else in InternalRaycast.
		/// </summary>
		private GenericInteractionChecker _doorInteractionChecker;

		private Dictionary<Transform, List<Vector3>> _meshCache;

		/// <summary>
		/// World distance within which a later sphere-cast hit is pulled onto the first plane hit
		/// in InternalRaycast.
		/// </summary>
		public float snappingRadius = 2f;

		#endregion Fields

		public UITopUIs uiTopUIs;

		public TabletSurfacePopup surfacePopup;

		private VertexVisualizer _vertexVisualizer;

		public bool useVertexSnapping;

		public Text toolModelUI;

		[SerializeField]
		MonoPlane _gridMesh;

		#region Surface Replay

		/// <summary>
		/// Carries no values, so every instance compares equal to any other FrameData and all
		/// instances share one hash code.
		/// </summary>
		class FrameData
		{
			public FrameData() { }

			public override bool Equals(object obj)
			{
				var frame = obj as FrameData;
				if (frame != null)
				{
				}
				return frame != null;
			}

			public override int GetHashCode()
			{
				int hashCode = 13;
				return hashCode;
			}

			public override string ToString()
			{
				return base.ToString();
			}
		};

		/// <summary>
		/// Frame buffer that SaveData writes and LoadData reads each tick.
		/// </summary>
		ReplayData<FrameData> data = new ReplayData<FrameData>();

		#endregion Surface Replay

		#region Public Properties

		/// <summary>
		/// Setting a different target sends Exit to the old one and Enter to the new one.
		/// activeTargets only changes for targets that return true. The laser is hidden while a
		/// live target is held. Setting the same target again sends Hover instead.
		/// </summary>
		public ITargetPointer target
		{
			get
			{
				return this._target;
			}
			set
			{
				if (this._target != value)
				{
					if (!IGameObjectHelper.IsDestroyed(_target) &&
						_target.OnPointer(PointerEvent.Exit, this))
					{
						this.activeTargets.Remove(_target);
					}
					this._target = value;
					if (!IGameObjectHelper.IsDestroyed(_target))
					{
						this._laser.gameObject.SetActive(false);
						if (this._target.OnPointer(PointerEvent.Enter, this))
						{
							this.activeTargets.Add(_target);
						}
					}
					else
					{
						this._laser.gameObject.SetActive(true);
					}
				}
				else
				{
					if (!IGameObjectHelper.IsDestroyed(_target))
					{
						_target.OnPointer(PointerEvent.Hover, this);
					}
				}
			}
		}

		/// <summary>
		/// Works like target, but Hover is sent on every set while a canvas is held, including
		/// straight after Enter. The laser is null-checked here.
		/// </summary>
		public InteractiveCanvas interactiveCanvas
		{
			get
			{
				return this._interactiveCanvas;
			}
			set
			{
				if(this._interactiveCanvas != value)
				{
					if(!IGameObjectHelper.IsDestroyed(this._interactiveCanvas) && this._interactiveCanvas.OnPointer(PointerEvent.Exit, this))
					{
						this.activeTargets.Remove(_interactiveCanvas);
					}
					this._interactiveCanvas = value;
					if(!IGameObjectHelper.IsDestroyed(_interactiveCanvas))
					{
						if (_laser != null)
							this._laser.gameObject.SetActive(false);
						if(this._interactiveCanvas.OnPointer(PointerEvent.Enter, this))
						{
							this.activeTargets.Add(_interactiveCanvas);
						}
					}
					else
					{
						if (_laser != null)
							this._laser.gameObject.SetActive(true);
					}
				}
				if (this._interactiveCanvas != null)
				{
					this._interactiveCanvas.OnPointer(PointerEvent.Hover, this);
				}
			}
		}

		public TransformData initialTransform { get; private set; }

		public int pointersCount => this._pointers.Count;

		public override List<System.Type> targetTypes
		{
			get
			{
				if (_targetTypes == null)
				{
					_targetTypes = new List<System.Type>();
					_targetTypes.Add(typeof(ITargetPointer));
					_targetTypes.Add(typeof(ITargetDefault));
				}
				return _targetTypes;
			}
		}

		public override HighlightColor highlightColor
		{
			get
			{
				return _highlightColor;
			}
			set
			{
				_highlightColor = value;
			}
		}

		#endregion Public Properties

		// Usually called when setting this object as a Component, or when resetting its values.
		private void Reset()
		{
			// The id identifies this object to ReplayManager, which Start registers it with.
			replayId = ReplayManager.GenerateReplayId();
		}

		#region Device methods

		/// <summary>
		/// Goes through the setters so the previous target and canvas receive Exit.
		/// </summary>
		protected override void ClearTargets()
		{
			this.target = null;
			this.interactiveCanvas = null;
			this._doorInteractionChecker.ClearTargets();
		}

		void Start()
		{
			_collider = GetComponent<Collider>();
			// The tooltip is found before its parent is detached on the next line.
			_tooltip = _tooltipParent.GetComponentInChildren<ITooltip>();

			this._tooltipParent.SetParent(null);
			this._laser.transform.SetParent(null);
			this._laser.gameObject.SetActive(false);

			this.initialTransform = new TransformData();
			this._pointers = new List<Pointer>();

			_vertexVisualizer = GameObject.FindObjectOfType<VertexVisualizer>();

			//	RESET SURFACE
			this._meshObject = new GameObject("SurfaceMesh", typeof(MeshFilter));
			MeshRenderer renderer = this._meshObject.AddComponent<MeshRenderer>();
			renderer.material = this._surfaceMaterial;
			renderer.receiveShadows = false;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			this._meshObject.transform.localPosition = Vector3.zero;
			this._filter = this._meshObject.GetComponent<MeshFilter>();

			// A second renderer with the same material later holds the reversed copy of the
			// surface, so the polygon shows from both sides. It is parented to the main mesh
			// object so both move together.
			this._inverseMeshObject = new GameObject("InverseMesh", typeof(MeshFilter));
			renderer = this._inverseMeshObject.AddComponent<MeshRenderer>();
			renderer.material = this._surfaceMaterial;
			renderer.receiveShadows = false;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
			renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
			this._inverseMeshObject.transform.SetParent(this._meshObject.transform);
			this._inverseMeshObject.transform.localPosition = Vector3.zero;
			this._inverseFilter = this._inverseMeshObject.GetComponent<MeshFilter>();

			this._pointAnchor = new GameObject("DeviceSurfacePointAnchor").transform;


			this._meshCache = new Dictionary<Transform, List<Vector3>>();

			_gridMesh.transform.SetParent(null);
			// The grid is enlarged, detached and hidden until the third point defines the plane.
			_gridMesh.transform.localScale = Vector3.one * 20f;
			_gridMesh.transform.localPosition = new Vector3(0f, 0f, -_zFightOffset / 2f);
			_gridMesh.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			_gridMesh.gameObject.SetActive(false);

			SetText("0m²");

			this._doorInteractionChecker = new GenericInteractionChecker(this, typeof(RotatingDoor), typeof(ControlButton), typeof(SlidingDoor));
            ReplayManager.GetOrCreateInstance().Register(this);
        }

		public void ShowUI()
		{
			uiTopUIs.ShowPopup(surfacePopup.data.name);
			// Both delete buttons are enabled only when at least two points exist.
			surfacePopup.deleteLastPoint.interactable = _pointers.Count > 1;
			surfacePopup.deleteSurface.interactable = _pointers.Count > 1;
			surfacePopup.useSnapSlider.SetValue(useVertexSnapping);
		}

		/// <summary>
		/// Sphere-casts along the user's ray and walks the hits nearest first. Returning false
		/// means no point placement this tick: the first door, button or canvas hit wins. With
		/// fewer than three points the nearest hit is taken as is. Otherwise a hit on an existing
		/// point becomes target. If not, the first ITargetPlane hit is remembered and a later hit
		/// is projected onto that plane. When nothing qualifies, all targets are cleared and the
		/// laser is hidden.
		/// </summary>
		private bool InternalRaycast(out RaycastHit hit)
		{
			Ray ray = this.activeUser.GetRay(this.side, RaycastPass.DefaultPass);
			RaycastHit[] hits = Physics.SphereCastAll(ray, this.click.radius, this.click.distance).OrderBy(h => h.distance).ToArray();

			ITargetPlane nextPlane = null;
			Vector3 nextPlaneCollision = Vector3.zero;

			ITargetInteractive t = null;
            for(int i = 0; i < hits.Length; i++)
			{
				if(this._doorInteractionChecker.MultipleRaycastUpdate(hits[i], out t))
				{
					this.target = null;
					interactiveCanvas = null;
					hit = hits[i];
					if(this._laser.gameObject.activeInHierarchy)
					{
						this._laser.gameObject.SetActive(false);
					}
					return false;
				}

				t = null;

				// Check if we hit an UI
				interactiveCanvas = hits[i].collider.GetComponent<InteractiveCanvas>();
				if (interactiveCanvas != null)
				{
					interactiveCanvas.OnInteract(this);
					hit = hits[i];
					this.activeHit = hit;
					this.target = null;
					this._doorInteractionChecker.target = null;
					return false;
				}

				// No plane exists yet to project onto, so the nearest hit of any kind is accepted
				// directly.
				if (this._pointers.Count < 3)
				{
					hit = hits[i];
					this.activeHit = hit;
					this.target = null;

					if (!_laser.gameObject.activeInHierarchy)
					{
						this._laser.gameObject.SetActive(true);
					}

					this._laser.position = hit.point;

					return true;
				}

				// During a drag the target stays the dragged point, whose collider RaycastUpdate
				// disabled, so it is never replaced mid-drag.
				if (this._editIndex == -1)
				{
					this.target = hits[i].collider.GetComponent<ITargetPointer>();
				}

				if (this.target != null)
				{
					hit = hits[i];
					this.activeHit = hit;
					this._laser.position = this._plane.ProjectPointOnPlane(hit.point);
					return true;
				}
				else if (nextPlane == null)
				{
					nextPlane = hits[i].collider.GetComponent<ITargetPlane>();
					if (nextPlane != null)
					{
						nextPlaneCollision = hits[i].point;
						// A plane hit that is also the last hit has no later hit to snap against,
						// so its own point is projected and returned.
						if (i == hits.Length - 1)
						{
							hit = hits[i];
							hit.point = nextPlaneCollision;
							this.activeHit = hit;
							this.target = null;
							if (!_laser.gameObject.activeInHierarchy)
							{
								this._laser.gameObject.SetActive(true);
							}
							this._laser.position = nextPlane.plane.ProjectPointOnPlane(hit.point);
							return true;
						}
					}
				}
				else if (nextPlane != null)
				{
					hit = hits[i];
					this.target = null;
					if (!_laser.gameObject.activeInHierarchy)
					{
						this._laser.gameObject.SetActive(true);
					}
					// A later hit within snappingRadius of the first plane hit snaps to it. Vertex
					// snapping is then applied if enabled, and the result is reprojected onto the plane.
					if (Vector3.Distance(hit.point, nextPlaneCollision) <= snappingRadius)
					{
						hit.point = nextPlaneCollision;
						_laser.position = useVertexSnapping ? _vertexVisualizer.CheckVertexSnapping(hit) : hit.point;
						this._laser.position = nextPlane.plane.ProjectPointOnPlane(this._laser.position);
					}
					else
					{
						// Example: with the default radius of 2, a hit 3 units from the first
						// plane hit keeps its own point and is only projected onto that plane.
						this._laser.position = nextPlane.plane.ProjectPointOnPlane(hit.point);
					}
					this.activeHit = hit;
					return true;
				}
			}
			this.interactiveCanvas = null;
			this.activeHit = default(RaycastHit);
			hit = this.activeHit;

			this.ClearTargets();

			if(this._laser.gameObject.activeInHierarchy)
			{
				this._laser.gameObject.SetActive(false);
			}

			return false;
		}

		/// <summary>
		/// Turns raycast results into edits. Below three points, pressing Main adds a point at the
		/// laser unless it is within 0.05 of an existing point. From the third point on, pressing
		/// on a point starts a drag, holding moves it and releasing ends it. Pressing elsewhere
		/// appends a point only if its new edges cross nothing.
		/// </summary>
		private void RaycastUpdate()
		{
			RaycastHit hit = new RaycastHit();

			if(this.InternalRaycast(out hit))
			{
				this._doorInteractionChecker.target = null;
				if (this._pointers.Count < 3)
				{
					Vector3 pointerPos = hit.point;
					if(useVertexSnapping)
					{
						pointerPos = _vertexVisualizer.CheckVertexSnapping(hit);
					}
					// Points created below take this lifted position, not the raw hit point.
					this._laser.position = pointerPos + hit.normal * this._zFightOffset;
					if (this.input.buttonDown.Contains(ButtonID.Main))
					{
						if (this._pointers.Count == 0)
						{
							// The first point has no origin; every later point references
							// _pointers[0].
							this._pointers.Add(Pointer.CreatePointer(_pointerPrefab, _pointAnchor,
								this._pointers.Count, _laser.position, null, Vector3.zero));
						}
						else
						{
							if (!this.isOverlapping(this._laser.position))
							{
								this._pointers.Add(Pointer.CreatePointer(_pointerPrefab, _pointAnchor,
									this._pointers.Count, _laser.position, _pointers[0], Vector3.zero));
							}
						}
						surfacePopup.UpdateDeleteButtonsState();

						if (this._pointers.Count == 3)
						{
							// The normal of this plane is applied to the first three points and
							// reused for every later addition and drag.
							this._plane = new Plane(this._pointers[0].position, this._pointers[1].position, this._pointers[2].position);
							this._pointers[0].UpdatePosition(this._pointers[0].position, this._plane.planeNormal);
							this._pointers[1].UpdatePosition(this._pointers[1].position, this._plane.planeNormal);
							this._pointers[2].UpdatePosition(this._pointers[2].position, this._plane.planeNormal);
							this._gridMesh.gameObject.SetActive(true);
							this._gridMesh.plane = this._plane;
							this._filter.transform.rotation = _pointers[0].transform.rotation;
						}
						_needRedraw = true;
					}
				}
				else
				{
					if (_editIndex != -1)
					{
						if (this.input.buttonPressed.Contains(ButtonID.Main))
						{
							// The move is kept only if the point's two edges cross no other edge
							// and it stays 0.05 or more from the other points.
							if (!this.isCrossing(this._editIndex, this._laser.position) && !this.isOverlapping(this._laser.position, this._editIndex))
								this._pointers[this._editIndex].UpdatePosition(this._laser.position, _plane.planeNormal);
							else // If we are crossing, the initial position is not overlapped, then we put back the editIndex to its initial position
								this._pointers[this._editIndex].UpdatePosition(this._editInitialPos, _plane.planeNormal);


							// Point 0 is the origin every other point references, so moving it
							// re-indexes and repositions them all against it.
							if (_editIndex == 0)
								ReorderPointers(true);
						}
						else
						{
							// Releasing Main ends the drag and re-enables the collider that was
							// turned off when the drag began, so the point can be targeted again.
							this._pointers[this._editIndex].pointerCollider.enabled = true;
							this._editIndex = -1;
							this.target = null;
						}
						_needRedraw = true;
						UpdateTextPosition();
					}
					else
					{
						if (this.input.buttonDown.Contains(ButtonID.Main))
						{
							if (this.target != null)
							{
								// The target's id is used as a list index, which relies on
								// ReorderPointers keeping ids equal to positions.
								this._editIndex = this.target.id;
								this._editInitialPos = this.target.transform.position;
								this.target.pointerCollider.enabled = false;
							}
							else
							{
								// Not crossing previous boundaries and doesn't overlap any other pointer
								if (!isCrossing(this._pointers.Count, _laser.position, true) && !isOverlapping(_laser.position))
								{
									this._pointers.Add(Pointer.CreatePointer(_pointerPrefab, _pointAnchor,
									this._pointers.Count, _laser.position, _pointers[0], _plane.planeNormal));

									surfacePopup.UpdateDeleteButtonsState();
									_needRedraw = true;
									UpdateTextPosition();

								}
							}
						}
					}
				}
			}
			if (_pointers.Count > 0 && _needRedraw)
				Draw();

			if (this.isActiveAndEnabled && this._laser.gameObject.activeInHierarchy && this._laser.position != this.transform.position && _pointers.Count >= 3)
			{
				// The tooltip scale grows with viewer distance: a user 3 units away gives a scale
				// of 2.
				this._tooltip.transform.localScale = Vector3.one * Vector3.Distance(this._tooltip.transform.position,this.activeUser.transform.position) / 1.5f;
			}
		}

		/// <summary>
		/// Pressing Secondary while no point is dragged discards the polygon, restores the initial
		/// transform and hands the device back from the user.
		/// </summary>
		private void InternalRelease()
		{
			if (this.input.buttonDown.Contains(ButtonID.Secondary) && _editIndex == -1)
			{
				DestroyAllPointers();
				interactiveCanvas = null;
				this._laser.gameObject.SetActive(false);
				this.initialTransform.Restore();
				this.initialTransform.Clear();
				this.ClearTargets();
				this.activeUser.SetControllerVisible(this.side, true);
				this.activeUser.Release(this.gameObject, true);
				uiTopUIs.Hide();
				_needRedraw = true;
			}
		}

		#endregion


		/// <summary>
		/// A point within 0.05 of position counts as overlapping. excludeIndex lets a dragged point
		/// ignore itself, and the default -1 excludes nothing.
		/// </summary>
		private bool isOverlapping(Vector3 position, int excludeIndex = -1)
		{
			for(int i = 0; i < _pointers.Count; i++)
			{
				if (excludeIndex == i)
					continue;

                if (Vector3.Distance(_pointers[i].position, position) < 0.05f)
				{
					return true;
				}
            }

			return false;
		}


		/// <summary>
		/// Links each point to the next and the last back to the first; a lone point gets no line.
		/// Below three points it clears the meshes and text. Otherwise Pointer.CreateMeshFromPoints
		/// fills _filter and returns the area, or -1 on failure.
		/// </summary>
		public void Draw()
		{
			if (_onDelete || _pointers.Count == 0)
				return;

			_needRedraw = false;
			for (int i = 0; i < _pointers.Count; i++)
			{
				if (_pointers.Count > 1)
				{
					if (i < _pointers.Count - 1)
						_pointers[i].SetLine(this._pointers[i + 1].transform);
					else
						_pointers[i].SetLine(this._pointers[0].transform);
				}
				else
					_pointers[i].SetLine(null);

			}
			if (_pointers.Count < 3)
			{
				SetText("0m²");
				_filter.mesh = null;
				_inverseFilter.mesh = null;
				_tooltip.Hide();
				return;
			}
			_area = Pointer.CreateMeshFromPoints(_pointers, _filter);

			if (_area != -1)
			{
				// The inverse filter is given _filter.mesh and MeshTools.ReverseMesh is applied to
				// it, giving the back face.
				_inverseFilter.mesh = _filter.mesh;
				MeshTools.ReverseMesh(_inverseFilter.mesh);

				// An area of 3.5 is shown as 3.50m².
				SetText(string.Format("{0}m²", _area.ToString("F2")));

				this._meshObject.transform.position = this._pointers[0].position;
				this._gridMesh.transform.rotation = this._meshObject.transform.rotation;
				// The grid sits 0.001 along the mesh's forward axis to keep it from z-fighting
				// with the surface.
				this._gridMesh.transform.position = this._meshObject.transform.position + this._meshObject.transform.forward * 0.001f;
			}
			else
			{
				SetText("0m²");
				_filter.mesh = null;
				_inverseFilter.mesh = null;
			}

			UpdateTextPosition();

		}

		/// <summary>
		/// Places the tooltip at the mean of all points. For example, points (0,0,0), (2,0,0) and
		/// (0,2,0) put it near (0.67,0.67,0). With fewer than three points it is hidden.
		/// </summary>
		void UpdateTextPosition()
		{
			if (_pointers.Count < 3)
			{
				_tooltip.Hide();
				return;
			}
			Vector3 avgPos = Vector3.zero;
			for (int i = 0; i < _pointers.Count; i++)
			{
				avgPos += _pointers[i].position;
			}
			this._tooltipParent.position = avgPos / _pointers.Count;
			_tooltip.Show();
		}

		public void DestroyAllPointers()
		{

			// Stays set for the whole teardown so Draw cannot run against a half-cleared list.
			_onDelete = true;
			for (int i = 0; i < _pointers.Count; i++)
			{
				_pointers[i].Destroy();
			}
			_pointers.Clear();
			UpdateTextPosition();

			_needRedraw = true;
			_filter.mesh = null;
			_inverseFilter.mesh = null;
			SetText("0m²");
			_tooltip.Hide();
			_gridMesh.gameObject.SetActive(false);
			target = null;
			_laser.gameObject.SetActive(true);
			_onDelete = false;
		}

		/// <summary>
		/// Expects at least one point; with an empty list the index becomes -1 and the indexer
		/// throws.
		/// </summary>
		public void DestroyLastPointer()
		{
			_onDelete = true;
			_pointers[_pointers.Count - 1].Destroy();
			_pointers.RemoveAt(_pointers.Count - 1);
			// If all the points of the surface are deleted, hide the grid
			if (_pointers.Count < 3)
			{
				_area = 0;
				_gridMesh.gameObject.SetActive(false);
			}
			UpdateTextPosition();
			_needRedraw = true;
			_onDelete = false;
		}

		/// <summary>
		/// Keeps each id equal to its list position. With updateOrigin, every point is re-attached
		/// to the current first point and re-oriented to the plane.
		/// </summary>
		private void ReorderPointers(bool updateOrigin = false)
		{
			for (int i = 0; i < _pointers.Count; i++)
			{
				_pointers[i].id = i;

				if (updateOrigin)
				{
					_pointers[i].originPointer = _pointers[0];
					_pointers[i].UpdatePosition(_pointers[i].position, _plane.planeNormal);
				}
			}
		}

		/// <summary>
		/// Gives each point the nearest later point as its successor by swapping, a greedy
		/// nearest-neighbour order, and updates the ids of swapped points. It does nothing during a
		/// drag.
		/// </summary>
		private void CheckIntersections()
		{
			if (_editIndex != -1)
				return;

			float d = Mathf.Infinity;
			int index = 0;
			for (int i = 0; i < _pointers.Count - 1; i++)
			{
				d = Mathf.Infinity;
				for (int j = i + 1; j < _pointers.Count; j++)
				{
					if (Vector3.Distance(_pointers[i].position, _pointers[j].position) < d)
					{
						d = Vector3.Distance(_pointers[i].position, _pointers[j].position);
						index = j;
					}
				}
				if (index != i + 1)
				{
					Pointer p = _pointers[index];
					_pointers[index] = _pointers[i + 1];
					_pointers[index].id = index;
					_pointers[i + 1] = p;
					_pointers[i + 1].id = i + 1;
				}

			}
		}

		/// <summary>
		/// Tests whether the two edges meeting at desiredPosition, to the previous point p2 and to
		/// the next point p3, cross any other edge. With simulate, the point is treated as a new
		/// vertex between the last point and the first. A crossing counts only when the
		/// intersection is not at p2 or p3.
		/// </summary>
		private bool isCrossing(int index, Vector3 desiredPosition, bool simulate = false)
		{
			Vector3 p1 = desiredPosition;
			Vector3 p2;

			if (index == 0)
			{
				p2 = _pointers[_pointers.Count - 1].position;
			}
			else if (simulate)
			{
				p2 = _pointers[_pointers.Count - 1].position;
			}
			else
			{
				p2 = _pointers[index - 1].position;
			}

			Vector3 p3;
			if (index == _pointers.Count - 1 || simulate)
			{
				p3 = _pointers[0].position;
			}
			else
			{
				p3 = _pointers[index + 1].position;
			}

			// On veut tester tous les segments, sauf le segment 1 et le segment crée par les premiers et derniers points.
			for (int i = 0; i < _pointers.Count; i++)
			{
				// Edges that touch index are skipped; for index 0 the closing edge is skipped too.
				// With four points and index 4 under simulate, edges 0-1, 1-2 and 2-3 are tested.
				if (i != index && i + 1 != index)
				{
					if (index != 0 || i != _pointers.Count - 1)
					{
						Vector3 p4 = _pointers[i].position;
						Vector3 p5;
						if (i == _pointers.Count - 1)
						{
							p5 = _pointers[0].position;
						}
						else
						{
							p5 = _pointers[i + 1].position;
						}

						// Si les segments se croisent
						if (Math3d.AreLineSegmentsCrossing(p1, p2, p4, p5))
						{
							Vector3 position = Vector3.zero;
							// on verifie que le point du potentiel croisement n'est pas dûu au croisement des segment pour le segment 1.
							if (Math3d.LineLineIntersection(out position, p1, p2 - p1, p4, p5 - p4))
							{
								if (!Math3d.V3Equal(position, p2) && !Math3d.V3Equal(position, p3))
								{
									return true;
								}
							}
						}
						if (Math3d.AreLineSegmentsCrossing(p1, p3, p4, p5))
						{
							Vector3 position = Vector3.zero;
							// on verifie que le point du potentiel croisement n'est pas dûu au croisement des segment pour le segment 1.
							if (Math3d.LineLineIntersection(out position, p1, p3 - p1, p4, p5 - p4))
							{
								if (!Math3d.V3Equal(position, p2) && !Math3d.V3Equal(position, p3))
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Looks the collider up here if Start has not yet cached it; without a collider this does
		/// nothing.
		/// </summary>
		public void SetColliderActive(bool state)
		{
			if (this._collider == null)
				_collider = GetComponent<Collider>();
			if (this._collider != null)
				this._collider.enabled = state;
		}

		/// <summary>
		/// Writes the same value to the tooltip, the tool label and the popup, so all three must be
		/// assigned.
		/// </summary>
		public void SetText(string text)
		{
			_tooltip.text = text;
			toolModelUI.text = text;
			surfacePopup.surfaceLabel.text = string.Format("Surface actuelle {0}",text);
		}


		#region Replay surface

		public void ReplayAwake() { }

		public void ReplayPreUpdate() { }

		/// <summary>
		/// The only path that drives interaction, and only while recording with an unlocked user.
		/// The raycast runs before release handling each tick.
		/// </summary>
		public void ReplayUpdateRecording()
		{
			if (this.activeUser != null && !this.activeUser.locked)
			{
				this.RaycastUpdate();
				this.InternalRelease();
			}
		}

		public void ReplayUpdateReplaying() { }

		public void ReplayUpdate()
		{
		}

		public void ReplayPostUpdate()
		{
		}

		/// <summary>
		/// Records an empty frame each tick; no surface state is stored in it.
		/// </summary>
		public void SaveData(long tick, long subtick)
		{
			var frameData = new FrameData();
			data.SaveFrame(tick, subtick, frameData);
		}

		public void LoadData(long tick, long subtick, float ratio)
		{

			data.LoadFrame(tick, subtick, ratio);

		}

		public IReplayData replayData
		{
			get { return data; }
			// A value of any other type becomes null through the as cast.
			set { data = value as ReplayData<FrameData>; }
		}

		public string replayId
		{
			get { return _replayId; }
			set { _replayId = value; }
		}
		#endregion Replay surface
	}

}  // namespace ZALRAZO.Unity.XR
