// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): BlurOptimized, a camera
// blur; it holds its settings and blurs nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[RequireComponent(typeof(Camera))]
	public class BlurOptimized : MonoBehaviour
	{
		[Range(0, 2)]
		public int downsample = 1;

		[Range(0.0f, 10.0f)]
		public float blurSize = 3.0f;

		[Range(1, 4)]
		public int blurIterations = 2;

		public Shader blurShader;
	}
}
