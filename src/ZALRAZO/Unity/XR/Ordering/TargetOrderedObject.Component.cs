using UnityEngine;

namespace ZALRAZO.Unity.XR.Ordering
{
    /// <summary>
    /// Lets an I3DShape store this object. Put it next to the MovingObject that DeviceSnapping
    /// carries: when the shape is set (DeviceSnapping does it just before AddElement), the object
    /// is put under its shapeAnchor, which sits at the object's minimum corner, so the shape moves
    /// the object by placing that anchor at a cell's corner.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Ordering/TargetOrderedObject [ITargetOrderedObject]")]
    public class TargetOrderedObject : MonoBehaviour, ITargetOrderedObject
    {
        [SerializeField] private bool _active = true;

        [Tooltip("Size of the object in world units. Zero takes the size of its BoxCollider.")]
        [SerializeField] private Vector3 _size = Vector3.zero;

        private Transform _shapeAnchor;
        private I3DShape _shape;

        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        public Transform shapeAnchor
        {
            get { return _shapeAnchor; }
            set { _shapeAnchor = value; }
        }

        /// <summary>
        /// The serialized size, else the BoxCollider's size scaled to the world (read from the
        /// collider's size, so it holds while the collider is off), else the world scale.
        /// </summary>
        public Vector3 size
        {
            get
            {
                if (_size != Vector3.zero)
                    return _size;

                BoxCollider box = GetComponent<BoxCollider>();

                if (box != null)
                    return Vector3.Scale(box.size, transform.lossyScale);

                return transform.lossyScale;
            }
        }

        public Vector3 halfSize
        {
            get { return size / 2; }
        }

        public I3DShape shape
        {
            get { return _shape; }
            set
            {
                _shape = value;

                if (value != null)
                    SetupOrderingAnchor();
            }
        }

        /// <summary>
        /// Creates the anchor once, places it at the object's minimum corner with the object's
        /// rotation, under the object's parent, and puts the object under it.
        /// </summary>
        public void SetupOrderingAnchor()
        {
            if (_shapeAnchor == null)
                _shapeAnchor = new GameObject(name + "_shapeAnchor").transform;

            Transform parent = transform.parent == _shapeAnchor ? _shapeAnchor.parent : transform.parent;

            // The box's centre may differ from the pivot; the offset keeps the box on the anchor.
            Vector3 pivotOffset = Vector3.zero;
            BoxCollider box = GetComponent<BoxCollider>();

            if (_size == Vector3.zero && box != null)
                pivotOffset = Vector3.Scale(box.center, transform.lossyScale);

            Quaternion rotation = transform.rotation;
            Vector3 minCorner = transform.position + rotation * (pivotOffset - halfSize);

            transform.SetParent(parent);
            _shapeAnchor.SetParent(parent);
            _shapeAnchor.rotation = rotation;
            _shapeAnchor.position = minCorner;

            transform.SetParent(_shapeAnchor);
            transform.localRotation = Quaternion.identity;
            transform.localPosition = halfSize - pivotOffset;
        }

        /// <summary>
        /// Pointing goes to the MovingObject on the same object; this component takes none.
        /// </summary>
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            return false;
        }

        public void OnInteract(IUserDevice userDevice)
        {
        }
    }
}
