/*
 * Passes the attached Rigidbody's speed, formatted with two decimals, to GizmosUtils.DrawText with
 * the object's position, font size, offset and color.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugVelocity : MonoBehaviour
    {
        public int fontSize = 8;
        public float verticalOffset = 1.0f;
        public Color color = Color.white;

        private Rigidbody rigidbody;

        void OnEnable()
        {
            // The Rigidbody is looked up on each enable; without one, nothing is drawn.
            rigidbody = GetComponent<Rigidbody>();
        }

        void OnDrawGizmos()
        {
            if (rigidbody)
            {
                GizmosUtils.DrawText(string.Format("{0:0.00}", rigidbody.velocity.magnitude), this.transform.position, fontSize, verticalOffset, color);
            }
        }
    }
}
