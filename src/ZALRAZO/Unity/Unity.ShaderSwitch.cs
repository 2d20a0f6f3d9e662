/*
 * Highlights renderers by swapping each material that uses a given normal shader to a highlight
 * shader and driving its color, outline and rim properties, either set at once or animated with
 * DOTween loops. Init must run first to resolve the three shader names. SwitchOn stamps each
 * switched material with this instance's id as an override tag, and SwitchOff restores only
 * materials carrying that same id. Several instances can therefore share highlight shaders without
 * undoing one another's materials. Each instance takes a distinct id from a static counter.
 */
using UnityEngine;

using DG.Tweening;

namespace ZALRAZO.Unity
{
    public class ShaderSwitch
    {
        /// <summary>
        /// Sequence number in string form, written as the ShaderSwitchID tag on every material this
        /// instance switches.
        /// </summary>
        private string id;
        private string normalShaderName;
        private string highlightShaderName;
        private string highlightAlphaShaderName;
        private Shader normalShader;
        private Shader highlightShader;
        private Shader highlightAlphaShader;

        private bool initialized = false;

        [System.NonSerialized]
        private static int instanceCounter = 0;

        private const float OUTLINE_WIDTH = 10f;
        private const float OUTLINE_ALPHA = 0.6f;
        private const float ALPHA_DELTA = 0.1f;
        private const float ALPHA_MIN = 0.0f;
        private const float ALPHA_MAX = 1.0f;
        private const float RAISE_TIME = 0.6f;
        private const float TWEEN_TIME = 0.6f;

        /// <summary>
        /// An empty highlight name is derived by prefixing the normal name, so "Standard" becomes
        /// "Highlight/Standard"; a null highlight name is kept as null, and the alpha variant has
        /// no derived default.
        /// </summary>
        public ShaderSwitch(string normalName, string highlightName = "", string highlightAlphaName = "")
        {
            normalShaderName = normalName;
            if (highlightName == string.Empty)
            {
                highlightShaderName = "Highlight/" + normalName;
            }
            else
            {
                highlightShaderName = highlightName;
            }
            highlightAlphaShaderName = highlightAlphaName;

            id = instanceCounter.ToString();
            instanceCounter++;
        }

        public void Init()
        {
            // initialized becomes true only when both the normal and highlight shaders are found,
            // so a later call retries every lookup.
            if (!initialized)
            {
                normalShader = Shader.Find(normalShaderName);
                if (normalShader == null)
                {
                    Debug.LogWarningFormat("{0} not found", normalShaderName);
                }
                
                highlightShader = Shader.Find(highlightShaderName);
                if (highlightShader == null)
                {
                    Debug.LogWarningFormat("{0} not found", highlightShaderName);
                }

                highlightAlphaShader = Shader.Find(highlightAlphaShaderName);
                if (highlightAlphaShaderName == null)
                {
                    Debug.LogWarningFormat("{0} not found", highlightAlphaShaderName);
                }

                // Unity's bool conversion of a Shader is false for null or destroyed objects.
                initialized = normalShader && highlightShader;
            }
        }

        public void SwitchOn(Renderer renderer, string propertyName, Color color, bool animated = true)
        {
            if (renderer)
            {
                // Reading renderer.materials gives this renderer its own material instances, so
                // the changes do not reach materials shared with other renderers.
                foreach (Material material in renderer.materials)
                {
                    if (material.shader == normalShader)
                    {
                        // The name is still the normal shader's here; for the Standard shaders a
                        // _Mode other than 0 (opaque) uses the alpha highlight shader.
                        if (material.shader.name == "Standard" || material.shader.name == "Standard (Specular setup)")
                        {
                            if ((int)material.GetFloat("_Mode") != 0)
                            {
                                material.shader = highlightAlphaShader;
                            }
                            else
                            {
                                material.shader = highlightShader;
                            }
                        }
                        else
                        {
                            material.shader = highlightShader;
                        }

                        // Stops any tweens already running on this material, so repeated SwitchOn
                        // calls do not stack loops.
                        material.DOKill();

                        if (animated)
                        {
                            // Builds a pulse range of 0.1 either side of the color's alpha,
                            // shifted to fit 0..1 while keeping its 0.2 width: alpha 0.05 gives
                            // -0.05..0.15, which becomes 0..0.2; alpha 0.95 gives 0.85..1.05,
                            // which becomes 0.8..1.0.
                            float minus = color.a - ALPHA_DELTA;
                            float plus = color.a + ALPHA_DELTA;
                            if (minus < ALPHA_MIN)
                            {
                                plus += -minus;
                                minus = ALPHA_MIN;
                            }
                            if (plus > ALPHA_MAX)
                            {
                                minus += ALPHA_MAX - plus;
                                plus = ALPHA_MAX;
                            }

                            // The property starts fully transparent and rises to the upper alpha
                            // over 0.6 s; the second tween waits 0.6 s, so once the rise ends it
                            // yo-yos toward the lower alpha forever.
                            Color normalColor = new Color(color.r, color.g, color.b, ALPHA_MIN);
                            material.SetColor(propertyName, normalColor);
                            Color minusColor = new Color(color.r, color.g, color.b, minus);
                            Color plusColor = new Color(color.r, color.g, color.b, plus);
                            material.DOColor(plusColor, propertyName, RAISE_TIME);
                            material.DOColor(minusColor, propertyName, RAISE_TIME).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(TWEEN_TIME);

                            material.SetFloat("_OutlineWidth", 0);
                            material.SetFloat("_OutlineColor", 0);
                            // Outline width grows from 0 to 10 over the same 0.6 s rise.
                            material.DOFloat(OUTLINE_WIDTH, "_OutlineWidth", RAISE_TIME);
                            Color outline = new Color(color.r, color.g, color.b, OUTLINE_ALPHA);
                            material.SetColor("_OutlineColor", outline);

                            material.SetColor("_RimCol", color);
                            // Each channel moves halfway toward 1, so red 0.2 becomes 0.6; the
                            // outline then pulses between the base color and this lighter one,
                            // both at alpha 0.6.
                            Color outlineLighter = new Color();
                            outlineLighter.r = color.r + (1f - color.r) / 2f;
                            outlineLighter.g = color.g + (1f - color.g) / 2f;
                            outlineLighter.b = color.b + (1f - color.b) / 2f;
                            outlineLighter.a = OUTLINE_ALPHA;
                            material.DOColor(outlineLighter, "_OutlineColor", RAISE_TIME).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetDelay(TWEEN_TIME);
                        }
                        else
                        {
                            // The non-animated path sets the full color and outline width in one
                            // step, with no pulsing.
                            material.SetColor(propertyName, color);
                            material.SetFloat("_OutlineWidth", OUTLINE_WIDTH);
                            material.SetColor("_OutlineColor", color);
                        }

                        // This tag is what SwitchOff checks before restoring a material.
                        material.SetOverrideTag("ShaderSwitchID", this.id);
                    }
                }
            }
        }

        public void SwitchOff(Renderer renderer)
        {
            if (renderer)
            {
                foreach (Material material in renderer.materials)
                {
                    // A material is restored only if it uses one of the highlight shaders and
                    // carries this instance's id.
                    if (material.shader == highlightShader || material.shader == highlightAlphaShader)
                    {
                        if (material.GetTag("ShaderSwitchID", false) == this.id)
                        {
                            // Tweens are killed first so the looping color and outline tweens stop
                            // writing to the material.
                            material.DOKill();

                            material.shader = normalShader;

                            // Hack to fix blendmode not updating on material when switching base from/to highlight shader
                            // http://answers.unity3d.com/questions/1175987/material-rendering-mode-standard-vs-transparentcut.html
                            if (material.shader.name == "Standard" || material.shader.name == "Standard (Specular setup)")
                            {
                                SetupMaterial.SetBlendMode(material, (SetupMaterial.BlendMode)(int)material.GetFloat("_Mode"));
                            }
                        }
                    }
                }
            }
        }
    }
}
