/*
 * Renders a dedicated camera into off-screen textures and can clear near-white pixels to cut out
 * the background. GetTextureScreenshot draws one frame into a temporary render texture and copies
 * it into a Texture2D. CaptureImageWithoutBackground takes a colour frame and, when hasTransparent
 * is false, a second frame that OnRenderImage passes through the Custom/RenderDepth shader. Pixels
 * that are near white in that second frame, or in the colour frame itself when hasTransparent is
 * true, become fully transparent.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class AutoScreenshot : MonoBehaviour
    {
        public Camera renderCamera;

        [SerializeField] private bool _depthActive = false;

        private Shader _shader = null;
        private Material _material = null;

        /// <summary>
        /// Passed to the depth shader as _DepthLevel.
        /// </summary>
        [Range(0, 3)] public float depthLevel = 0.5f;
        /// <summary>
        /// Per-channel threshold in CompareColors for treating a pixel as background.
        /// </summary>
        [Range(0, 1)] public float comparerValue = 0.98f;

        public bool depthActive
        {
            get
            {
                return _depthActive;
            }
            set
            {
                _depthActive = value;
                // Turning depth on makes the camera produce a depth texture; turning it off leaves
                // depthTextureMode unchanged.
                if (_depthActive)
                {
                    renderCamera.depthTextureMode = DepthTextureMode.Depth;
                }
            }
        }

        private Shader shader
        {
            get
            {
                // Shader.Find yields null when the shader is not available; the lookup then
                // repeats on each access, and OnRenderImage falls back to a plain copy.
                if (_shader == null)
                {
                    _shader = Shader.Find("Custom/RenderDepth");
                }

                return _shader;
            }
        }

        private Material material
        {
            get
            {
                if (_material == null)
                {
                    _material = new Material(shader);
                    // Keeps the material out of the hierarchy and out of scene saves.
                    _material.hideFlags = HideFlags.HideAndDontSave;
                }

                return _material;
            }
        }

        void Awake() 
        {
            if (Application.isPlaying)
            {
                // The render camera's GameObject is hidden when play starts; SetActive shows or
                // hides it.
                SetActive(false);
            }
        }

        public void SetActive(bool value)
        {
            renderCamera.gameObject.SetActive(value);
        }

        public Texture2D CaptureImageWithoutBackground(int width, int height, bool hasTransparent, bool compress = true)
        {
            // Forces the first frame to be a plain colour render, whatever state depthActive was
            // left in.
            depthActive = false;

            Texture2D tb = null;
            Texture2D td = null;

            tb = GetTextureScreenshot(width, height, compress);

            if (!hasTransparent)
            {
                depthActive = true;
                td = GetTextureScreenshot(width, height, compress);
            }

            depthActive = false;

            Color[] b = null;
            Color[] d = null;
            Color EMPTY_COLOR = new Color(0, 0, 0, 0);

            if (!hasTransparent)
            {
                b = tb.GetPixels();
                d = td.GetPixels();

                for (int i = 0; i < b.Length; i++)
                {
                    // A pixel is cleared when the depth frame at the same index is near white.
                    if (CompareColors(d[i], comparerValue))
                    {
                        b[i] = EMPTY_COLOR;
                    }
                }
            }
            else
            {
                b = tb.GetPixels();
                // d aliases b, so the test runs on the colour frame itself.
                d = b;

                for (int i = 0; i < b.Length; i++)
                {
                    if (CompareColors(d[i], comparerValue))
                    {
                        b[i] = EMPTY_COLOR;
                    }
                }
            }

            // The result is built from the edited pixel array as a new ARGB32 texture the size of
            // the colour frame.
            Texture2D t = new Texture2D(tb.width, tb.height, TextureFormat.ARGB32, false);
            t.SetPixels(b);
            t.Apply();

            if (compress)
            {
                t.Compress(true);
            }

            return t;
        }

        public Texture2D GetTextureScreenshot(int width, int height, bool compress)
        {
            // Uses a 32-bit depth buffer with 8x multisampling.
            RenderTexture rt = new RenderTexture(width, height, 32);
            rt.antiAliasing = 8;
            rt.filterMode = FilterMode.Bilinear;
            renderCamera.targetTexture = rt;

            Texture2D t = new Texture2D(width, height, TextureFormat.ARGB32, false);

            renderCamera.Render();

            // ReadPixels copies from RenderTexture.active, so the render texture is made active
            // first; both it and the camera target are reset afterwards.
            RenderTexture.active = rt;
            t.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            renderCamera.targetTexture = null;
            RenderTexture.active = null;

            rt.Release();

            if (compress)
            {
                t.Compress(true);
            }

            return t;
        }

        /// <summary>
        /// Example: with v = 0.98, (0.99, 0.985, 1.0) counts as background, while (0.99, 0.5, 1.0)
        /// does not, because green is below the threshold.
        /// </summary>
        private bool CompareColors(Color c1, float v = 0.98f)
        {
            if (c1.r >= v && c1.g >= v && c1.b >= v)
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            // Unity calls this with the image rendered by the camera on this GameObject; in depth
            // mode it is drawn through the depth material, otherwise copied unchanged.
            if (shader != null && depthActive)
            {
                material.SetFloat("_DepthLevel", depthLevel);
                Graphics.Blit(src, dest, material);
            }
            else 
            {
                Graphics.Blit(src, dest);
            }
        }
    }
}
