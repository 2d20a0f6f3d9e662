// Stand-in for the Unity engine (UnityEngine): Camera; it renders nothing, but its matrices and the conversions
// between screen, viewport and world points are computed for real from its transform, field of view and viewport.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
		MotionVectors = 4,
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public enum StereoTargetEyeMask
	{
		None = 0,
		Left = 1,
		Right = 2,
		Both = 3,
	}

	public class Camera : Behaviour
	{
		public enum StereoscopicEye
		{
			Left = 0,
			Right = 1,
		}

		Matrix4x4? m_Projection;
		Matrix4x4? m_WorldToCamera;
		float? m_Aspect;
		Matrix4x4[] m_StereoProjection = new Matrix4x4[2];
		Matrix4x4[] m_StereoView = new Matrix4x4[2];

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
		/// <summary>
		/// Always false here; Unity reports true while the camera renders in stereo.
		/// </summary>
		public bool stereoEnabled => false;

		// The viewport in pixels of the target (the target texture, or the screen).
		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;

		public float aspect
		{
			get => m_Aspect ?? (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f);
			set => m_Aspect = value;
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Projection.HasValue)
					return m_Projection.Value;
				if (orthographic)
					return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set => m_Projection = value;
		}

		public void ResetProjectionMatrix() => m_Projection = null;

		// View space looks down -Z, as OpenGL's.
		public Matrix4x4 worldToCameraMatrix
		{
			get => m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
			set => m_WorldToCamera = value;
		}

		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

		public void SetStereoProjectionMatrix(StereoscopicEye eye, Matrix4x4 matrix) => m_StereoProjection[(int)eye] = matrix;
		public void ResetStereoProjectionMatrices() => m_StereoProjection = new Matrix4x4[2];
		public void SetStereoViewMatrix(StereoscopicEye eye, Matrix4x4 matrix) => m_StereoView[(int)eye] = matrix;

		/// <summary>
		/// Draws nothing and leaves targetTexture unchanged, while Unity renders the camera's view
		/// into its target at this call.
		/// </summary>
		public void Render() { }

		// ---- Conversions ----

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

		// From the near plane through the viewport point.
		public Ray ViewportPointToRay(Vector3 pos)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, farClipPlane));
			return new Ray(near, far - near);
		}

		// z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 inverseProjection = projectionMatrix.inverse;
			float ndcX = position.x * 2f - 1f, ndcY = position.y * 2f - 1f;
			Vector3 nearView = inverseProjection.MultiplyPoint(new Vector3(ndcX, ndcY, -1f));
			Vector3 farView = inverseProjection.MultiplyPoint(new Vector3(ndcX, ndcY, 1f));
			float span = farView.z - nearView.z;
			float t = span == 0f ? 0f : (-position.z - nearView.z) / span;
			return cameraToWorldMatrix.MultiplyPoint(Vector3.LerpUnclamped(nearView, farView, t));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
	}
}
