using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Add a default collider if it was not added previously.
    /// Used in cases that the object is added using manager, and designer did not set up. For example players with no collider
    /// in some Virtual Instructor prefabs
    /// </summary>
    [AddComponentMenu("ZALRAZO/Default Collider")]
    public class DefaultCollider : MonoBehaviour
    {
        private bool executed = false;

        public float minSize = 0.05f;

        /// <summary>
        /// Runs only on the first enable. A box is added only when there is no Collider at all.
        /// </summary>
        void OnEnable()
        {
            if (!executed)
            {
                Collider collider = gameObject.GetComponent<Collider>();
                if (!collider)
                {
                    BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
                    Vector3 size = boxCollider.size;
                    for (int i = 0; i < 3; i++)
                    {
                        // Each axis is forced to at least minSize, so a zero-size box from an
                        // empty mesh becomes 0.05.
                        size[i] = Mathf.Max(this.minSize, Mathf.Abs(size[i]));
                    }
                    boxCollider.size = size;
                }
                executed = true;
            }
        }
    }
}
