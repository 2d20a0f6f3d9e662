/*
 * Manages an XR marker object. CreatePointer instantiates a prefab, sets its id and the pointer it
 * measures from, and places it, optionally turning it toward a plane and storing its 2D
 * coordinates on that plane. While _doScale is set, Update resizes the sphere child with its
 * distance to the active user, and it always turns the ring toward the user's head. Pointer events
 * recolor the sphere, SetLine stretches a line child toward another transform, and
 * CreateMeshFromPoints builds a flat mesh from the stored plane coordinates of pointers.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    public class Pointer : MonoBehaviour, ITargetPointer
    {
        [SerializeField, Optional]
        private Transform _line = default;

        private int _id;
        public Collider pointerCollider { get { return _collider; } }
        private SphereCollider _collider;

        //Visual manager / shader
        private Material _sphereMaterial;
        private Transform _sphereTransform;
        private Transform _ringTransform;

        private IUser _activeUser;

        private Color _normalColor;
        [SerializeField]
        private bool _doScale = true;
        [SerializeField, Range(1, 100)]
        private float _ratio = 20;
        [SerializeField]
        private Color _highlightColor = new Color(1, 0.92f, 0.016f, 0.24f);

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>
        /// Setting the id also renames the GameObject, so id 3 gives "_pointer3".
        /// </summary>
        public int id { get { return _id; } set { _id = value; name = string.Format("_pointer{0}", value); } }
        public Pointer originPointer { get; set; }
        public Vector2 planePosition { get; set; }
        public Vector3 localPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
        public bool active { get; set; }

        public static Pointer CreatePointer(GameObject prefab, Transform parent,int ID, Vector3 position,Pointer originPointer, Vector3 planeNormal)
        {
            GameObject newPointer = Instantiate(prefab);
            newPointer.transform.SetParent(parent);
            Pointer pointer = newPointer.GetComponent<Pointer>();
            pointer.id = ID;
            // The collider is fetched here so it is set before Start runs, and Start fetches it
            // again.
            pointer._collider = pointer.GetComponent<SphereCollider>();
            if (originPointer != null)
            {
                pointer.originPointer = originPointer;
            }
            else
            {
                // With no origin given, the pointer is its own origin, so UpdatePosition projects
                // against this pointer's own position and axes.
                pointer.originPointer = pointer;
            }
            

			// A zero normal means there is no plane, so the pointer is moved without turning and
			// planePosition keeps its value.
			if (planeNormal != Vector3.zero)
            {
                pointer.UpdatePosition(position, planeNormal);
            }
            else
            {
                pointer.transform.position = position;
            }

            pointer.transform.localScale = Vector3.one;

            return pointer;
        }

        void Start()
        {
            // The active user is read once, so a later change of user is not picked up by the
            // scaling or the ring.
            _activeUser = NotifyManager.instance.activeUser;
            _sphereTransform = transform.GetChild(0);
            _sphereMaterial = _sphereTransform.GetComponent<MeshRenderer>().material;
            _normalColor = _sphereMaterial.color;
            _ringTransform = _sphereTransform.GetChild(0);
            _sphereTransform.rotation = Quaternion.identity;
            _collider = GetComponent<SphereCollider>();
        }

        void Update()
        {
            if (_doScale)
            {
                UpdateScale();
            }
            UpdateLookAt();
        }

        private void SetColor(Color color)
        {
            _sphereMaterial.color = color;
        }

        public void UpdatePosition(Vector3 position, Vector3 planeNormal)
        {
            transform.position = position;
            // Turns the current forward axis onto the plane normal, on top of the existing
            // rotation.
            transform.rotation = Quaternion.FromToRotation(transform.forward, planeNormal) * transform.rotation;
            // The plane coordinates are relative to the origin pointer and use its right and up
            // axes, so originPointer must be set before this call, as CreatePointer does.
            planePosition = Math3d.ProjectPointToPlane(position, originPointer.position, planeNormal, originPointer.transform.right, originPointer.transform.up);
        }

        public void Destroy()
        {
            if (!this.IsDestroyed())
            {
                Destroy(gameObject);
            }
            
        }

        private void UpdateScale()
        {
            if (_activeUser != null)
            {
				// Scale grows linearly with distance: a user 2 units away with _ratio 20 gives a
				// scale of 0.1.
				_sphereTransform.localScale = Vector3.one *  Vector3.Distance(_activeUser.transform.position, _sphereTransform.position) / _ratio;
				
				if(_collider!=null){
                	// The collider radius follows the sphere at half its x scale, so a scale of
                	// 0.1 gives a radius of 0.05.
                	_collider.radius = _sphereTransform.localScale.x / 2f;
				}
            }
        }

        private void UpdateLookAt()
        {
            if (_activeUser != null)
            {
                _ringTransform.LookAt(_activeUser.head.transform);
            }
        }

        public void SetLine(Transform end)
        {
			if (end == null){
				// A null end hides the line by collapsing its scale.
				_line.localScale = Vector3.zero;
				return;
			}

            _line.localPosition = Vector3.zero;
				
			// Equal positions would divide by zero when the direction is normalized below, so the
			// line is left as it is.
			if (Vector3.Distance(_line.position, end.position) == 0)
				return;

            // Turns the line's up axis to point from end toward this pointer.
            _line.rotation = Quaternion.FromToRotation(_line.up, (_line.position - (end.position)) / Vector3.Distance(_line.position, end.position)) * _line.rotation;
            // Length on y is half the distance, so ends 1 unit apart give 0.5, with a fixed thin
            // width.
            _line.localScale = new Vector3(0.0053f, Vector3.Distance(_line.position, end.position) / 2f, 0.0053f);
        }

        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool valid = false;

            // Call base 
			valid |= Target.ValidateInteraction(pointer, this, typeof(ITargetPointer), userDevice);

			// Only enter and exit change the color, and the result comes only from the validation
			// call.
			switch (pointer)
            {
				case PointerEvent.OnEnter:
                    SetColor(_highlightColor);
                    break;
				case PointerEvent.OnExit:
                    SetColor(_normalColor);
                    break;
            }
			return valid;
        }

		public void OnInteract(IUserDevice userDevice)
		{
		}

        public static float CreateMeshFromPoints(List<Pointer> points, MeshFilter filter)
        {
            // Fewer than three points cannot make a triangle, so -1 is returned and the filter is
            // left untouched.
            if (points.Count < 3)
            {
                return -1;
            }

			int count = points.Count;
			Vector3[] vertices = new Vector3[count];
            var planePoints = new Vector2[count];

			for(int i = 0; i < count; i++)
			{
                // Vertices lie at z = 0, in the same order as planePoints, so triangle indices
                // refer to both arrays.
                vertices[i] = new Vector3(points[i].planePosition.x, points[i].planePosition.y,0);
                planePoints[i] = points[i].planePosition;
            }

            Mesh mesh = new Mesh();
            filter.mesh = mesh;
            mesh.vertices = vertices;
            var tri = MeshTools.GetTriangles(planePoints, new List<int>());
            mesh.triangles = tri;

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            // The area is computed from the 2D plane coordinates and returned without its sign.
            return Mathf.Abs(MeshTools.Area(planePoints));
        }
    }
}
