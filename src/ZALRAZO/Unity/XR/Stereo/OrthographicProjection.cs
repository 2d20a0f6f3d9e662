using ZALRAZO.Unity.XR.UI;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
	/// <summary>
	/// Orthographic projection.
	/// Requires stereo support in GPU-card. GeForce doesn't support. Quadro and FireGL does.
	/// </summary>
	[AddComponentMenu("ZALRAZO/XR/Stereo/Orthographic Projection")]
	public class OrthographicProjection : MonoBehaviour
	{

		public bool stereoSupport = true;									// Supports stereo using SetStereoProjectionMatrix
		public Matrix4x4 matrix;											// Projection matrix to use
		public bool locked;													// Should projection matrix be re-calculated for specific change in camera state
		public bool debug;

		private Camera cam;													// Camera using projection
		private bool wasOrthographic;										// Used to not change projection cameras which are already orthographic
		private bool showGui = true;

		bool _active;

		/// <summary>
		/// Enable/disable orthographic projection (on <see cref="OnEnable"/> and <see cref="OnDisable"/>).
		/// Check <see cref="OnEnable"/> and <see cref="OnDisable"/> if you plan to change behaviours.
		/// </summary>
		public bool active
		{
			get { return _active; }
			set {
				// The setter only acts on a real change, so setting the same value twice never
				// re-reads or resets the camera.
				if (_active != value) {
					_active = value;
					UpdateActive(_active);
				}
			}
		}

		/// <summary>
		/// On activation the camera's current matrix and orthographic flag are captured; on
		/// deactivation the matrix is reset and the saved flag restored, so the flag must be
		/// captured before it is cleared.
		/// </summary>
		void UpdateActive(bool value)
		{
			
			if (value) {
				cam = GetComponent<Camera>();
				matrix = cam.projectionMatrix;
				wasOrthographic = cam.orthographic;
				// Perspective mode is forced because the component supplies its own orthographic
				// matrix through projectionMatrix in LateUpdate.
				cam.orthographic = false;
			
			} else {
				// Deactivation before any activation finds no camera and changes nothing.
				if (cam) {
					ResetMatrix(cam);
					cam.orthographic = wasOrthographic;
					cam = null;
				}
			}
			
		}

		/// <summary>
		/// Resets the same kind of matrix LateUpdate sets, chosen by the same stereo condition.
		/// </summary>
		void ResetMatrix(Camera camera) {
			if (camera) {
				if (stereoSupport && camera.stereoEnabled) {
					camera.ResetStereoProjectionMatrices();
				} else {
					camera.ResetProjectionMatrix();
				}
			}
		}

		void OnEnable()
		{
			active = true;
		}

		void OnDisable()
		{
			active = false;
		}

		/// <summary>
		/// Called when projection is done for debugging purpose.
		/// </summary>
		void OnGUI() 
			{

			if (debug) {

				int screenWidth = Screen.width;
				int screenHeight = Screen.height;

				var root = GetComponentInParent<UIRoot>();
				if (root) {
					// The screen size of the parent UI root replaces the window size, so the debug
					// area fits the projection screen.
					var screen = GetComponentInParent<UIRoot>().screen;
					if (screen) {
						screenWidth = Mathf.FloorToInt(screen.GetScreenWidth());
						screenHeight = Mathf.FloorToInt(screen.GetScreenHeight());
					}
				}

				// The area is inset 40 pixels on each side, e.g. a 1920x1080 screen gives a
				// 1840x1000 area at (40, 40).
				GUILayout.BeginArea(new Rect(40, 40, screenWidth - 80, screenHeight - 80)); {

					GUILayout.BeginHorizontal();
					{
						GUILayout.Label("Show GUI");

						if (!showGui && GUILayout.Button("On", GUILayout.MaxWidth(150)))
							showGui = true;

						if (showGui && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
							showGui = false;
					}
					GUILayout.EndHorizontal();


					if (showGui) {

						GUILayout.BeginHorizontal();
						{
							GUILayout.Label("Active");

							if (!active && GUILayout.Button("On", GUILayout.MaxWidth(150)))
								active = true;

							if (active && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
								active = false;
						}
						GUILayout.EndHorizontal();


						// The sliders edit the stored matrix directly; turn matrix locking on, or
						// LateUpdate rebuilds the matrix each frame and overwrites the edits.
						if (active) {

							// Layout of projection matrix;
							// 	 [ a b c d ]    [ 0 1 2 3 ]
							// P = [ e f g h ] => [ 4 5 6 7 ]
							// 	 [ i j k l ]    [ 8 9 a b ]
							// 	 [ m n o p ]    [ c d e f ]

							matrix.m00 = GUILayout.HorizontalSlider(matrix.m00, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m01 = GUILayout.HorizontalSlider(matrix.m01, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m02 = GUILayout.HorizontalSlider(matrix.m02, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m03 = GUILayout.HorizontalSlider(matrix.m03, -3.0f, 3.0f, GUILayout.MaxWidth(450f));

							matrix.m10 = GUILayout.HorizontalSlider(matrix.m10, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m11 = GUILayout.HorizontalSlider(matrix.m11, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m12 = GUILayout.HorizontalSlider(matrix.m12, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m13 = GUILayout.HorizontalSlider(matrix.m13, -3.0f, 3.0f, GUILayout.MaxWidth(450f));

							matrix.m20 = GUILayout.HorizontalSlider(matrix.m20, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m21 = GUILayout.HorizontalSlider(matrix.m21, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m22 = GUILayout.HorizontalSlider(matrix.m22, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m23 = GUILayout.HorizontalSlider(matrix.m23, -3.0f, 3.0f, GUILayout.MaxWidth(450f));

							matrix.m30 = GUILayout.HorizontalSlider(matrix.m30, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m31 = GUILayout.HorizontalSlider(matrix.m31, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m32 = GUILayout.HorizontalSlider(matrix.m32, -3.0f, 3.0f, GUILayout.MaxWidth(450f));
							matrix.m33 = GUILayout.HorizontalSlider(matrix.m33, -3.0f, 3.0f, GUILayout.MaxWidth(450f));

							// Locking keeps the matrix fixed against later changes to size, aspect
							// or clip planes.
							GUILayout.BeginHorizontal();
							{
								GUILayout.Label("Matrix locking");

								if (!locked && GUILayout.Button("On", GUILayout.MaxWidth(150)))
									locked = true;

								if (locked && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
									locked = false;
							}
							GUILayout.EndHorizontal();

						} else {

							// Stereo support is only offered while inactive, since LateUpdate and
							// ResetMatrix read it to choose which matrices to set and reset.
							GUILayout.BeginHorizontal();
							{
								GUILayout.Label("Stereo support");

								if (!stereoSupport && GUILayout.Button("On", GUILayout.MaxWidth(150)))
									stereoSupport = true;

								if (stereoSupport && GUILayout.Button("Off", GUILayout.MaxWidth(150)))
									stereoSupport = false;
							}
							GUILayout.EndHorizontal();
						}

						GUILayout.BeginHorizontal();
						{
							var c = GetComponent<Camera>();
							GUILayout.Label($"Orthographic size = {c.orthographicSize:0.00}");
							c.orthographicSize = GUILayout.HorizontalSlider(c.orthographicSize, 0f, 5f, GUILayout.MaxWidth(450f));
						}
						GUILayout.EndHorizontal();
					}
				}
				GUILayout.EndArea();
			}
		}

		/// <summary>
		/// Create or re-calculate projection on LateUpdate (so is done every frame, when rendering camera).
		/// </summary>
		void LateUpdate()
		{

			if (cam) {

				// The horizontal extent is size times aspect and the vertical extent is size, e.g.
				// size 2 and aspect 1.5 give a box of x in [-3, 3] and y in [-2, 2]; the variable
				// names are swapped relative to this.
				float halfHeight = cam.orthographicSize * cam.aspect;
				float halfWidth = cam.orthographicSize;

				if (!locked) {
					matrix = Matrix4x4.Ortho(-halfHeight, halfHeight, -halfWidth, halfWidth, cam.nearClipPlane, cam.farClipPlane);
				}

				// Both eyes receive the same matrix, so the orthographic view shows no parallax
				// between eyes.
				if (stereoSupport && cam.stereoEnabled) {
					cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Left, matrix);
					cam.SetStereoProjectionMatrix(Camera.StereoscopicEye.Right, matrix);
				} else {
					cam.projectionMatrix = matrix;
				}
			}
		}
	}
}
