/*
 * Sets a camera's projection so its frustum passes through the edges of a fixed screen as seen
 * from an eye position, which gives an off-center perspective. Each LateUpdate, ComputeOffMatrix
 * finds the screen's edges in the eye's local space, scales them to the near plane and builds the
 * matrix with PerspectiveOffCenter. In stereo this happens once per eye from the rendering's left
 * and right references, which also supply the two view matrices.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo {
    [AddComponentMenu("ZALRAZO/XR/Stereo/Off-Axis Projection")]
    /// <summary>
    /// Implements off-axis projection using skewed asymmetric frustra.
    /// </summary>
    public class OffAxisProjection : MonoBehaviour {

        #region Fields
        /// <summary>
        /// Set in Start and needed by LateUpdate, so the component must sit on a GameObject that
        /// has a Camera.
        /// </summary>
        private Camera cam;
        public ProjectionScreen screen;
        public StereoRendering rendering;

        /// <summary>
        /// Frustum edges at unit distance from the eye. They are overwritten each frame while
        /// screen is set; otherwise the plus and minus 1 defaults give a symmetric 90 degree
        /// frustum.
        /// </summary>
        public float left   = -1f;
        public float right  =  1f;
        public float bottom = -1f;
        public float top    =  1f;

        #endregion

        #region Monobehaviour

        void Awake() {
        }

        // Use this for initialization
        void Start() {
            cam = GetComponent<Camera>();
        }

        /// <summary>
        /// Also turns the camera to the screen's rotation. Each edge is the screen center offset by
        /// screen.rect and divided by its distance z: a center at (0, 0, 2) with xMin -1.25 and
        /// xMax 1.25 gives left -0.625 and right 0.625, and a near plane of 0.3 then makes l
        /// -0.1875.
        /// </summary>
        Matrix4x4 ComputeOffMatrix( Transform origin, float nearClipPlane, float farClipPlane ) {
            if(screen != null) {
                cam.transform.rotation = screen.transform.rotation;

                Vector3 cameraSpacePosition = origin.InverseTransformPoint( screen.transform.position );

                left   = (cameraSpacePosition.x + screen.rect.xMin) / cameraSpacePosition.z;
                right  = (cameraSpacePosition.x + screen.rect.xMax) / cameraSpacePosition.z;
                top    = (cameraSpacePosition.y + screen.rect.yMax) / cameraSpacePosition.z;
                bottom = (cameraSpacePosition.y + screen.rect.yMin) / cameraSpacePosition.z;
            }

            float l = left   * nearClipPlane;
            float r = right  * nearClipPlane;
            float b = bottom * nearClipPlane;
            float t = top    * nearClipPlane; 

            Matrix4x4 P = PerspectiveOffCenter(l, r, b, t, nearClipPlane, farClipPlane);

            return P;
        }

        // Update is called once per frame
        void LateUpdate() {
            
            if(cam.stereoEnabled) {
                Matrix4x4 lP = ComputeOffMatrix(
                    origin: rendering.leftReference,
                    nearClipPlane: cam.nearClipPlane,
                    farClipPlane: cam.farClipPlane
                );
                Matrix4x4 rP = ComputeOffMatrix(
                    origin: rendering.rightReference,
                    nearClipPlane: cam.nearClipPlane,
                    farClipPlane: cam.farClipPlane
                );

                cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, lP);
                cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, rP);
                
                // Unity's camera space looks down -z, so the eye's local space is flipped in z
                // before it is used as a view matrix.
                Matrix4x4 mLookingGlassCoords = Matrix4x4.TRS(
                    Vector3.zero,
                    Quaternion.identity,
                    new Vector3(1, 1, -1)
                );
                var lV = mLookingGlassCoords * rendering.leftReference.worldToLocalMatrix;
                GetComponent<Camera>().worldToCameraMatrix = lV;
                var rV = mLookingGlassCoords * rendering.rightReference.worldToLocalMatrix;
                GetComponent<Camera>().worldToCameraMatrix = rV;

                cam.SetStereoViewMatrix(Camera.StereoscopicEye.Left , lV);
                cam.SetStereoViewMatrix(Camera.StereoscopicEye.Right, rV);
            } else {
                Matrix4x4 P = ComputeOffMatrix(
                    origin: cam.transform,
                    nearClipPlane: cam.nearClipPlane,
                    farClipPlane: cam.farClipPlane
                );

                cam.projectionMatrix = P; // The desired projection matrix
            }
        }

        #endregion

        #region Math

        /// <summary>
        /// Builds an off-center perspective matrix from the near-plane edges. c and d shear the
        /// frustum toward an off-center screen and are zero when it is symmetric, and the last row
        /// puts -z into w for the perspective divide; for example, l = -1 and r = 1 give c = 0 and
        /// a = near.
        /// </summary>
        static Matrix4x4 PerspectiveOffCenter( float left, float right, float bottom, float top, float near, float far ) {
            float width = right - left, height = top - bottom, depth = near - far;

            float a = 2.0f * near / width;
            float b = 2.0f * near / height;
            float c = ( right + left ) / width;
            float d = ( top + bottom ) / height;
            float e = ( far + near ) / depth;
            float f = ( 2f * far * near ) / depth;
            float g = -1f;

            Matrix4x4 projectionMatrix = Matrix4x4.zero;
            projectionMatrix[0, 0] = a;
            projectionMatrix[0, 1] = 0f;
            projectionMatrix[0, 2] = c;
            projectionMatrix[0, 3] = 0f;
            projectionMatrix[1, 0] = 0f;
            projectionMatrix[1, 1] = b;
            projectionMatrix[1, 2] = d;
            projectionMatrix[1, 3] = 0f;
            projectionMatrix[2, 0] = 0f;
            projectionMatrix[2, 1] = 0f;
            projectionMatrix[2, 2] = e;
            projectionMatrix[2, 3] = f;
            projectionMatrix[3, 0] = 0f;
            projectionMatrix[3, 1] = 0f;
            projectionMatrix[3, 2] = g;
            projectionMatrix[3, 3] = 0f;

            return projectionMatrix;
        }
        #endregion
    }
}
