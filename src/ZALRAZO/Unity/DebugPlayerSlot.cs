/*
 * Draws a box gizmo sized like a standing figure, plus a short blue facing line at head height,
 * either only while the object is selected or always, depending on alwaysDrawGizmos.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugPlayerSlot : MonoBehaviour
    {
        public Color color;
        public bool alwaysDrawGizmos;

        public float height = 1.8f;
        public float radius = 0.2f;


        void Reset()
        {
            this.color = Color.yellow;
            this.color.a = 0.75f;
        }

        void OnDrawGizmosSelected()
        {
            if (!alwaysDrawGizmos)
            {
                CustomDrawGizmos();
            }
        }

        void OnDrawGizmos()
        {
            if (alwaysDrawGizmos)
            {
                CustomDrawGizmos();
            }
        }

        void CustomDrawGizmos()
        {
            Gizmos.color = color;
            Matrix4x4 temp = Gizmos.matrix;
            Gizmos.matrix = this.transform.localToWorldMatrix; // is this relevant?

            // The box is centered at half height so its base sits on the object's origin; e.g.
            // height 1.8 and radius 0.2 give a 0.4 x 1.8 x 0.4 box centered at y 0.9.
            Vector3 capsule = new Vector3(0f, height / 2f, 0f);
            Vector3 s = new Vector3(radius * 2f, height, radius * 2f);
            Gizmos.DrawCube(capsule, s);
            Gizmos.DrawWireCube(capsule, s);

            Gizmos.matrix = temp;

            Gizmos.color = Color.blue;
            // The head point sits at 80% of the height and goes through TransformPoint because the
            // gizmo matrix has been restored; the line runs 0.5 units along forward.
            Vector3 head = this.transform.TransformPoint(new Vector3(0f, height * 0.8f, 0f));
            Gizmos.DrawLine(head, head + transform.forward * 0.5f);
        }
    }
}
