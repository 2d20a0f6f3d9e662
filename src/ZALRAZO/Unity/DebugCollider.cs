/*
 * Draws gizmos for the box, sphere, capsule and mesh colliders on this object, and optionally on
 * its children, as solid faces, wireframe or both, in one color. OnDrawGizmos decides whether to
 * draw from the condition setting and from a selected flag that OnDrawGizmosSelected raises and
 * OnDrawGizmos clears after each call. CustomDrawGizmos does the drawing for one object. For each
 * collider it sets the color, switches the gizmo matrix to that object's local-to-world matrix so
 * the collider's local center and size land in place, draws, and restores the matrix. It then
 * recurses into children that lack their own copy of this component.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Debug/Debug Collider")]
    public class DebugCollider : MonoBehaviour
    {
        /// <summary>
        /// Selected draws only while the object is selected, NotSelected only while it is not, and
        /// Always in both cases.
        /// </summary>
        public enum Condition
        {
            Selected,
            NotSelected,
            Always
        }

        /// <summary>
        /// Outside draws shapes at their normal size, Inside draws them with negated size or scale,
        /// which mirrors them and turns their faces inside out, and Both draws the two.
        /// </summary>
        public enum Type
        {
            Outside,
            Inside,
            Both
        }

        /// <summary>
        /// Faces draws only solid shapes, WireFrame only outlines and Full draws both; the checks
        /// below test mode != WireFrame and mode != Faces.
        /// </summary>
        public enum Mode
        {
            Faces,
            WireFrame,
            Full
        }

        /// <summary>
        /// When true, disabled colliders are drawn too; otherwise only enabled colliders are drawn.
        /// </summary>
        public bool includeDisabled;

        public Condition condition = Condition.Always;
        public bool includeChildren = true;
        public Mode mode = Mode.Full;
        public Type type = Type.Outside;

        public Color color;
        /// <summary>
        /// Every drawn size is multiplied by 1 + scaleOffset; e.g. 0.1 turns a box size (2,1,1)
        /// into (2.2,1.1,1.1) and a radius of 0.5 into 0.55, while -1 collapses every shape to
        /// zero.
        /// </summary>
        public float scaleOffset = 0f;

        /// <summary>
        /// Raised by OnDrawGizmosSelected and cleared at the end of every OnDrawGizmos, so it
        /// reflects only a selection callback that ran since the previous OnDrawGizmos.
        /// </summary>
        private bool selected = false;


        void Reset()
        {
            // The default is green at half opacity, so solid faces still let the geometry behind
            // them show through.
            this.color = Color.green;
            this.color.a = 0.5f;
        }

        void Update()
        {
        }

        void OnDrawGizmosSelected()
        {
            selected = true;
        }

        void OnDrawGizmos()
        {
            // A disabled component draws nothing, but the selected flag is still cleared below.
            if (this.enabled)
                switch (condition)
                {
                    case Condition.Selected:
                        if (selected)
                        {
                            CustomDrawGizmos(this.gameObject);
                        }
                        break;
                    case Condition.NotSelected:
                        if (!selected)
                        {
                            CustomDrawGizmos(this.gameObject);
                        }
                        break;
                    case Condition.Always:
                        CustomDrawGizmos(this.gameObject);
                        break;
                }
            this.selected = false;
        }

        /// <summary>
        /// Takes the object to draw as a parameter so it can recurse into children while keeping
        /// this component's color, mode, type and scaleOffset.
        /// </summary>
        void CustomDrawGizmos(GameObject gameObject)
        { 
                BoxCollider[] boxCollider = gameObject.GetComponents<BoxCollider>();
                foreach (BoxCollider collider in boxCollider)
                {
                    if (collider != null)
                    {
                        if ((this.includeDisabled) || (!includeDisabled && collider.enabled))
                        {
                            Gizmos.color = color;
                            // The previous gizmo matrix is saved here and restored after drawing,
                            // so later gizmo code is not left in this object's space.
                            Matrix4x4 temp = Gizmos.matrix;
                            Gizmos.matrix = gameObject.transform.localToWorldMatrix; // is this relevant?

                            if (mode != Mode.WireFrame)
                            {
                                if (type == Type.Outside || this.type == Type.Both)
                                {
                                    Gizmos.DrawCube(collider.center, collider.size * (1.0f + scaleOffset));
                                }
                                if (this.type == Type.Inside || this.type == Type.Both)
                                {
                                    // The negated size draws the same box mirrored, and
                                    // scaleOffset still applies; e.g. size (1,1,1) with offset 0
                                    // becomes (-1,-1,-1).
                                    Gizmos.DrawCube(collider.center, (-collider.size) * (1.0f + scaleOffset));
                                }
                            }

                            if (mode != Mode.Faces)
                            {
                                Gizmos.DrawWireCube(collider.center, collider.size * (1.0f + scaleOffset));
                            }

                            Gizmos.matrix = temp;
                        }
                    }
                }


            {
                // Spheres follow the same pattern as boxes, with the radius in place of the size
                // vector.
                SphereCollider[] shapereCollider = gameObject.GetComponents<SphereCollider>();
                foreach (SphereCollider collider in shapereCollider)
                {
                    if (collider != null)
                    {
                        if ((this.includeDisabled) || (!includeDisabled && collider.enabled))
                        {
                            Gizmos.color = color;
                            Matrix4x4 temp = Gizmos.matrix;
                            Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                            if (mode != Mode.WireFrame)
                            {
                                if (type == Type.Outside || this.type == Type.Both)
                                {
                                    Gizmos.DrawSphere(collider.center, (collider.radius) * (1.0f + scaleOffset));
                                }
                                if (this.type == Type.Inside || this.type == Type.Both)
                                {
                                    Gizmos.DrawSphere(collider.center, (-collider.radius) * (1.0f + scaleOffset));
                                }
                            }

                            if (mode != Mode.Faces)
                            {
                                Gizmos.DrawWireSphere(collider.center, (collider.radius) * (1.0f + scaleOffset));
                            }

                            Gizmos.matrix = temp;
                        }
                    }
                }


                {
                    CapsuleCollider[] capsuleCollider = gameObject.GetComponents<CapsuleCollider>();
                    foreach (CapsuleCollider collider in capsuleCollider)
                    {
                        if (collider != null)
                        {
                            if ((this.includeDisabled) || (!includeDisabled && collider.enabled))
                            {
                                Gizmos.color = color;
                                Matrix4x4 temp = Gizmos.matrix;
                                Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                                // A capsule is drawn as its bounding box, with the height along
                                // the axis picked by direction and the diameter on the other two
                                // axes; e.g. direction 1, height 2 and radius 0.5 give (1,2,1).
                                Vector3 size = collider.height * _capsuleDirections[collider.direction] +
                                    (Vector3.one - _capsuleDirections[collider.direction]) * (collider.radius * 2);


                                if (mode != Mode.WireFrame)
                                {
                                    if (type == Type.Outside || this.type == Type.Both)
                                    {
                                        Gizmos.DrawCube(collider.center, size * (1.0f + scaleOffset));
                                    }
                                    if (this.type == Type.Inside || this.type == Type.Both)
                                    {
                                        Gizmos.DrawCube(collider.center, (-size) * (1.0f + scaleOffset));
                                    }
                                }

                                if (mode != Mode.Faces)
                                {
                                    Gizmos.DrawWireCube(collider.center, (size) * (1.0f + scaleOffset));
                                }

                                Gizmos.matrix = temp;
                            }
                        }
                    }


                    {
                        // Meshes are drawn from sharedMesh at the local origin with no extra
                        // rotation, since the gizmo matrix already places them; scaleOffset scales
                        // them around the object's pivot, not their center.
                        MeshCollider[] meshCollider = gameObject.GetComponents<MeshCollider>();
                        foreach (MeshCollider collider in meshCollider)
                        {
                            if (collider != null)
                            {
                                if ((this.includeDisabled) || (!includeDisabled && collider.enabled))
                                {
                                    Gizmos.color = color;
                                    Matrix4x4 temp = Gizmos.matrix;
                                    Gizmos.matrix = gameObject.transform.localToWorldMatrix;

                                    if (mode != Mode.WireFrame)
                                    {
                                        if (type == Type.Outside || this.type == Type.Both)
                                        {
                                            Gizmos.DrawMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * (1.0f + scaleOffset));
                                        }
                                        if (this.type == Type.Inside || this.type == Type.Both)
                                        {
                                            // Uses the same local matrix for the inside mesh, so
                                            // this drawing is placed the way the outside mesh is.
                                            Gizmos.matrix = gameObject.transform.localToWorldMatrix;
                                            Gizmos.DrawMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * -(1.0f + scaleOffset));
                                        }
                                    }

                                    if (mode != Mode.Faces)
                                    {
                                        Gizmos.DrawWireMesh(collider.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one * (1.0f + scaleOffset));
                                    }

                                    Gizmos.matrix = temp;
                                }
                            }
                        }

                        // Children with their own DebugCollider are skipped because they draw
                        // themselves, and this instance skips their subtrees with them. Every
                        // other child is drawn recursively, to any depth.
                        if (includeChildren)
                        {
                            foreach (Transform child in gameObject.transform)
                            {
                                DebugCollider childDebugCollider = child.GetComponent<DebugCollider>(); // avoid double
                                if (childDebugCollider == null)
                                {
                                    CustomDrawGizmos(child.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexed by CapsuleCollider.direction, where 0 is X, 1 is Y and 2 is Z; subtracting the
        /// chosen vector from Vector3.one leaves the two cross axes that get the diameter.
        /// </summary>
        private static Vector3[] _capsuleDirections = {
        Vector3.right,
        Vector3.up,
        Vector3.forward
    };
    }
}
