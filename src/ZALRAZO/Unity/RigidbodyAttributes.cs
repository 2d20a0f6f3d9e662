using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// The settings of a Rigidbody, kept while the body is removed (an object held in the hand) so
    /// that an equivalent body can be rebuilt when the object is let go.
    /// </summary>
    public class RigidbodyAttributes
    {
        public float mass;
        public float drag;
        public float angularDrag;
        public bool useGravity;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;

        public RigidbodyAttributes(Rigidbody rigidbody)
        {
            mass = rigidbody.mass;
            drag = rigidbody.drag;
            angularDrag = rigidbody.angularDrag;
            useGravity = rigidbody.useGravity;
            isKinematic = rigidbody.isKinematic;
            interpolation = rigidbody.interpolation;
            collisionDetectionMode = rigidbody.collisionDetectionMode;
            constraints = rigidbody.constraints;
        }

        public void CopyTo(Rigidbody rigidbody)
        {
            rigidbody.mass = mass;
            rigidbody.drag = drag;
            rigidbody.angularDrag = angularDrag;
            rigidbody.useGravity = useGravity;
            rigidbody.isKinematic = isKinematic;
            rigidbody.interpolation = interpolation;
            rigidbody.collisionDetectionMode = collisionDetectionMode;
            rigidbody.constraints = constraints;
        }
    }
}
