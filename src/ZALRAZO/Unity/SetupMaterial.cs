/*
 * Switches a Standard shader material between its four rendering modes in one call, writing the
 * _Mode float, the RenderType tag, both blend factors, depth write, the three alpha keywords and
 * the render queue. Each case sets every one of these, so a material can be moved from any mode to
 * any other without leftovers. A null material is ignored.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Sets the rendering mode of a Standard shader material at run time, as the material
	/// inspector does (blend factors, depth write, keywords, render queue).
	/// </summary>
	public static class SetupMaterial
	{
		/// <summary>
		/// These match Unity's AlphaTest and Transparent queue values, so cutout materials draw
		/// after opaque ones and transparent ones after both.
		/// </summary>
		const int RENDER_QUEUE_ALPHA_TEST = 2450;
		const int RENDER_QUEUE_TRANSPARENT = 3000;

		/// <summary>
		/// The Standard shader's "_Mode" values.
		/// </summary>
		public enum BlendMode
		{
			Opaque = 0,
			Cutout = 1,
			Fade = 2,
			Transparent = 3,
		}

		public static void SetBlendMode(Material material, BlendMode blendMode)
		{
			if (material == null)
			{
				return;
			}

			// _Mode alone does not change how the material renders; the shader reads the values
			// set in the case below, so every case has to write all of them.
			material.SetFloat("_Mode", (float)blendMode);
			switch (blendMode)
			{
				case BlendMode.Opaque:
					material.SetOverrideTag("RenderType", "");
					material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
					material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
					material.SetInt("_ZWrite", 1);
					material.DisableKeyword("_ALPHATEST_ON");
					material.DisableKeyword("_ALPHABLEND_ON");
					material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
					// A render queue of -1 means the material uses the shader's own queue.
					material.renderQueue = -1;
					break;
				case BlendMode.Cutout:
					material.SetOverrideTag("RenderType", "TransparentCutout");
					material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
					material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
					material.SetInt("_ZWrite", 1);
					material.EnableKeyword("_ALPHATEST_ON");
					material.DisableKeyword("_ALPHABLEND_ON");
					material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
					material.renderQueue = RENDER_QUEUE_ALPHA_TEST;
					break;
				// Fade blends with SrcAlpha, so the colour is scaled by alpha in the blend;
				// Transparent blends with One and turns on _ALPHAPREMULTIPLY_ON, so the shader
				// does that scaling instead.
				case BlendMode.Fade:
					material.SetOverrideTag("RenderType", "Transparent");
					material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
					material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
					// Depth write is off for both blended modes, so a see-through surface does not
					// hide what lies behind it.
					material.SetInt("_ZWrite", 0);
					material.DisableKeyword("_ALPHATEST_ON");
					material.EnableKeyword("_ALPHABLEND_ON");
					material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
					material.renderQueue = RENDER_QUEUE_TRANSPARENT;
					break;
				case BlendMode.Transparent:
					material.SetOverrideTag("RenderType", "Transparent");
					material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
					material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
					material.SetInt("_ZWrite", 0);
					material.DisableKeyword("_ALPHATEST_ON");
					material.DisableKeyword("_ALPHABLEND_ON");
					material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
					material.renderQueue = RENDER_QUEUE_TRANSPARENT;
					break;
			}
		}
	}
}
