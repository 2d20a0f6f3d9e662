/*
 * Every frame, in play mode and in the editor, draws six colored debug rays from the object's
 * position along its local forward, right and up axes and their opposites.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [ExecuteInEditMode]
    [AddComponentMenu("ZALRAZO/Debug/Debug Axis (Ray)")]
    public class DebugAxis : MonoBehaviour
    {
        public float length = 1f;

        void Update()
        {
            // Each ray is scaled by the matching local scale component and by length; e.g.
            // localScale.z 2 and length 1 give a forward ray 2 units long.
            Debug.DrawRay(transform.position, transform.forward * transform.localScale.z * length, Color.blue);
            Debug.DrawRay(transform.position, transform.right * transform.localScale.x * length, Color.red);
            Debug.DrawRay(transform.position, transform.up * transform.localScale.y * length, Color.green);
            Debug.DrawRay(transform.position, -transform.forward * transform.localScale.z * length, Color.cyan);
            Debug.DrawRay(transform.position, -transform.right * transform.localScale.x * length, Color.black);
            Debug.DrawRay(transform.position, -transform.up * transform.localScale.y * length, Color.magenta);
        }
    }
}
