/*
 * Places an error object at a random spot on the navigation mesh and then photographs it for its
 * error entry. PlaceElement measures the object's footprint with GetEncapsulatedBounds and tries
 * up to placingAttempts random yaw and position pairs. It keeps the first pair whose centre and
 * four footprint corners all lie on the mesh; if none does, it puts the parent back where it
 * started. Either way it ends in TakePictureRuntime, which aims the scene's AutoScreenshot camera
 * at the parent's bounds and stores the capture as errorData.sprite. All movement and rotation are
 * applied to the parent transform, not to this component's own transform.
 */
using ZALRAZO.Unity.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace ZALRAZO.Unity.Activity
{
    public class AutoErrorElement : ErrorElement
    {
        /// <summary>
        /// When set, candidate positions come from the area named by _cubicAreaName. If that area
        /// is not found, the radius-based sampling around the parent is used instead.
        /// </summary>
        [SerializeField]
        private bool _useCubicArea = false;
        [SerializeField]
        private string _cubicAreaName;
        [SerializeField]
        private float _sampleRadius = 5f;
        /// <summary>
        /// Passed unchanged to NavMesh.SamplePosition; -1 sets every bit, so all navigation areas
        /// are accepted.
        /// </summary>
        [SerializeField]
        private int _areaMask = -1;

        public int placingAttempts = 10;

        public void PlaceElement()
        { 
            // The footprint is measured with the parent unrotated, so its size is taken along the
            // parent's own axes before any random yaw is tried.
            transform.parent.rotation = Quaternion.identity;
            EncapsulatedBounds eBounds = GetEncapsulatedBounds();
            Debug.LogFormat("Size = {0}", eBounds.bounds.size);

            Vector3 halfSize = eBounds.bounds.size / 2f;
            // With this offset the corners' y term reduces to -localPosition.y. That puts them at
            // the parent pivot's height when this transform has no local rotation or scale, so the
            // mesh check happens at the pivot's height rather than at the object's centre.
            float offset = halfSize.y - transform.localPosition.y;
            Vector3[] corners = new Vector3[]
            {
                new Vector3(-halfSize.x, -halfSize.y + offset, -halfSize.z),
                new Vector3(halfSize.x, -halfSize.y + offset, -halfSize.z),
                new Vector3(halfSize.x, -halfSize.y + offset, halfSize.z),
                new Vector3(-halfSize.x, -halfSize.y + offset, halfSize.z)
            };

            Vector3 oldPos = transform.parent.position;
            bool foundValidPoint = false;
            for (int i = 0; i < placingAttempts; i++)
            {
                // get random position near RVA
                Vector2 circle = Random.insideUnitCircle;
                // Each attempt also picks a random yaw around the up axis, so a footprint that
                // does not fit one way may fit another.
                transform.parent.rotation = Quaternion.LookRotation(new Vector3(circle.x, 0, circle.y), Vector3.up);

                Vector3 pos;

                if(_useCubicArea)
                {
                    CubicArea cubicArea;
                    // The area lookup is repeated on every attempt. In play mode it goes through
                    // the ActivityManager singleton; in the editor it searches the scene for the
                    // manager.
                    if(Application.isPlaying)
                    {
                        cubicArea = ActivityManager.instance.GetFirstArea(_cubicAreaName);
                    }
                    else
                    {
                        cubicArea = FindObjectOfType<ActivityManager>().GetFirstArea(_cubicAreaName);
                    }
                    if (cubicArea != null)
                    {
                        pos = cubicArea.GetRandomPoint();
                    }
                    else
                    {
                        pos = (Random.insideUnitSphere * _sampleRadius) + transform.parent.position;
                    }
                }
                else
                {
                    // A failed attempt leaves the parent at its last hit, so later spheres are
                    // centred there and not on the starting position.
                    pos = (Random.insideUnitSphere * _sampleRadius) + transform.parent.position;
                }
                

                // Only the horizontal offset is random; the sample always starts at the parent's
                // current height.
                pos.y = transform.parent.position.y;

                Debug.LogFormat("Attempting to place a random object at position {0} dist={1} / sampleRadius={2}", pos, Vector3.Distance(transform.parent.position, pos), _sampleRadius);


                NavMeshHit hit;
                // Finds the nearest mesh point within _sampleRadius of the candidate. Only its x
                // and z are used, so the parent keeps its height.
                if (NavMesh.SamplePosition(pos, out hit, _sampleRadius, _areaMask))
                {
                    transform.parent.position = new Vector3(hit.position.x, transform.parent.position.y, hit.position.z);
                    foundValidPoint = true;

                    // check if point is not floating
                    for (int j = 0; j < 4; j++)
                    {
                        NavMeshHit trans;

                        // Each corner must have mesh within 0.2 units. A single miss rejects the
                        // whole attempt, so a footprint hanging over the mesh edge triggers
                        // another try.
                        if(!NavMesh.SamplePosition(transform.TransformPoint(corners[j]), out trans, 0.2f, _areaMask))
                        {
                            Debug.LogFormat("The point {0} [{1}] is not on a valid navMesh", transform.TransformPoint(corners[j]), corners[j]);
                            foundValidPoint = false;
                            break;
                        }
                    }
                }
                // break
                if (foundValidPoint)
                    break;
            }

            // This also covers placingAttempts of zero, where the loop never runs. The parent gets
            // its starting position back and the identity rotation it was given at the start.
            if(!foundValidPoint)
            {
                // go back to original position
                transform.parent.position = oldPos;
                transform.parent.rotation = Quaternion.identity;
            }

            // The picture is taken whether or not a valid point was found.
            TakePictureRuntime();
        }

        internal void TakePictureRuntime()
        {
            var TakePictureAttempt = true;

            // The default object is hidden for the capture and shown again once the sprite is
            // stored.
            if (errorData.defaultObject != null)
            {
                errorData.defaultObject.SetActive(false);
            }


            // Vertices of the parent's hierarchy are converted into the parent's local space, so
            // the box follows the parent's own axes whatever its rotation.
            var encapsulatedPoints = MeshTools.GetAllVertex(transform.parent, true, true);
            Bounds bounds = new Bounds();
            if (encapsulatedPoints == null || encapsulatedPoints.Count == 0)
            {
                // Without vertices, the bounds gathered by MeshTools.GetAllBounds are merged,
                // starting from the first entry.
                List<Bounds> bList = new List<Bounds>();
                MeshTools.GetAllBounds(bList, transform.parent);

                bounds = new Bounds(bList[0].center, bList[0].size);
                for (int i = 1; i < bList.Count; i++)
                {
                    bounds.Encapsulate(bList[i]);
                }
            }
            else
            {
                bounds = new Bounds(transform.parent.InverseTransformPoint(encapsulatedPoints[0]), Vector3.zero);
                for (int i = 1; i < encapsulatedPoints.Count; i++)
                {
                    bounds.Encapsulate(transform.parent.InverseTransformPoint(encapsulatedPoints[i]));
                }
            } 

            if (TakePictureAttempt)
            {
                var autoScreenshot = FindObjectOfType<AutoScreenshot>();

                // The camera's distance along each parent axis is the largest bounds extent,
                // scaled by the parent's world scale on that same axis, times the _forward, _up or
                // _right factor; the forward term gets an extra 1.5. Example: size (2, 1, 0.5) at
                // unit scale with _forward 1, _up 0.5 and _right 0 puts the camera 3 units ahead
                // and 1 unit up.
                autoScreenshot.transform.position = transform.parent.position + transform.parent.forward * this._forward
                    * (Math3d.MaxAxis(bounds.size) * 1.5f * transform.parent.lossyScale[Math3d.GetMaxAxis(bounds.size)])
                    + transform.parent.up * this._up
                    * (Math3d.MaxAxis(bounds.size) * transform.parent.lossyScale[Math3d.GetMaxAxis(bounds.size)])
                    + transform.parent.right * this._right
                    * (Math3d.MaxAxis(bounds.size) * transform.parent.lossyScale[Math3d.GetMaxAxis(bounds.size)]);

                // The bounds centre is in local space, so it is transformed back to world space
                // for the camera to look at.
                autoScreenshot.transform.LookAt(transform.parent.TransformPoint(bounds.center));

                var texture = CaptureImage(autoScreenshot);
                // The sprite covers the whole texture, with its pivot at the centre.
                errorData.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                System.GC.Collect();

                if (errorData.defaultObject != null)
                {
                    errorData.defaultObject.SetActive(true);
                }
            }
        }

        internal EncapsulatedBounds GetEncapsulatedBounds()
        {
            List<Vector3> encapsulatedPoints = null;
            EncapsulatedBounds eBounds = new EncapsulatedBounds();

            // Without a parent, the default EncapsulatedBounds is returned.
            if (transform.parent != null)
            {
                Quaternion rot = transform.parent.rotation;
                // Rotation is cleared while collecting vertices and restored afterwards. This
                // makes the box axis-aligned to the parent's unrotated frame, and the caller sees
                // its rotation unchanged.
                transform.parent.rotation = Quaternion.identity;

                if (encapsulatedPoints == null)
                {
                    encapsulatedPoints = MeshTools.GetAllVertex(transform.parent, true, true);
                }

                // The box starts as a point at the first vertex and grows to include each one.
                // centerOffset then gives its centre relative to the parent position.
                eBounds.bounds = new Bounds(encapsulatedPoints[0], Vector3.zero);
                for (int i = 0; i < encapsulatedPoints.Count; i++)
                {
                    eBounds.bounds.Encapsulate(encapsulatedPoints[i]);
                }
                eBounds.centerOffset = eBounds.bounds.center - transform.parent.position;
                transform.parent.rotation = rot;
            }

            return eBounds;
        }
    }
}
