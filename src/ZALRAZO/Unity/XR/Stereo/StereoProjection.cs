using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
	/// <summary>
	/// Fix for full-screen shaders that don't support stereo.
	///
	/// Used to overcome the problem of custom full-screen image effects (e.g. cross-bar, see <see cref="ScreenOverlay"/>) 
	/// that do not work with built-in stereo. This script will intercept the internal left and right eye camera matrices and re-assign them.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Stereo/Stereo Projection")]
	public class StereoProjection : MonoBehaviour
	{

		Camera cam;

		void Start()
		{
			cam = GetComponent<Camera>();
		}

		void LateUpdate()
		{
			// If enable stereo, update projection matrices for both eyes
			if (cam.stereoEnabled) {
				// Both eyes get the camera's single projection matrix, so effects built for one
				// matrix render alike in each eye.
				cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, cam.projectionMatrix);
				cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, cam.projectionMatrix);
			}
		}
	}

}
