/*
 * Camera image effect that pushes exponential-fog values to shaders before each render, then
 * post-processes the frame through a hidden shader material. Awake picks a neutral LUT when none
 * is assigned and takes the bloom and color-grading switches from the quality profile in force.
 * OnRenderImage builds the shader and material on first use, then either runs a bloom chain
 * (half-size downsample and threshold, then blur levels from a quarter down to a sixty-fourth,
 * each fed from the one above) composited with tone mapping, or a single tone-map pass.
 */
using UnityEngine;

namespace Dortelor
{
    /// <summary>
    /// Runs in the editor as well as in play mode, and the image effect is also applied to the
    /// Scene view camera.
    /// </summary>
    [ExecuteInEditMode]
    [ExecuteAlways]
    [ImageEffectAllowedInSceneView]
    public class DortelorPostProcess : MonoBehaviour
    {
        public bool UseBloom = true;
        [Range(0.0f, 2f)]
        [Tooltip("Bloom Brightness.")]
        public float BloomStrength = 0.01f;

        [Range(-1.0f, 10f)]
        [Tooltip("Cutoff Value.")]
        public float Threshold;
        [Range(-1.0f, 10f)]
        [Tooltip("Cutoff value softness.")]
        public float SoftThreshold;
        /// <summary>
        /// Exposure in stops: the shader gets 2^CameraExposure, so 1 doubles brightness, -1 halves
        /// it and 0 leaves the factor at 1.
        /// </summary>
        [Range(-10.0f, 10f)]
        [Tooltip("Exposure.")]
        public float CameraExposure;

        public Texture2D ColorGradingTexture;
        public bool useColorGrading = true;

        public bool UseExponentialFog = true;

        [Range(0.0f, 1.0f)]
        [Tooltip("Density of the fog")]
        public float Density = 0.002f;

        /// <summary>
        /// The shader receives 1 - MinOpacity, so the default 1 sends 0 in the color vector's w.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [Tooltip("Fog opacity")]
        public float MinOpacity = 1.0f;

        public float Height = 1.0f;

        /// <summary>
        /// Remapped in OnPreRender from 0..1 to a falloff of 2..-2 before use.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [Tooltip("Controls amount of distance fog vs source.height fog")]
        public float HeightFogFalloff;

        public float StartDistance = 1.0f;
        public float DistanceFogFalloff = 1.0f;

        [ColorUsage(false, true)]
        public Color FogColor;

        public float DirectionalInscatteringStartDistance = 1.0f;
        public float DirectionalInscatteringDistanceFalloff = 1.0f;

        [ColorUsage(false, true)]
        public Color DirectionalInscatteringColor;

        public float DirectionalInscatteringSourceRadius = 1.0f;

        /// <summary>
        /// Both are created on the first OnRenderImage and reused on later frames; the material is
        /// freed in OnDestroy.
        /// </summary>
        Shader PostShader;
        Material PostMaterial;

        public void Awake()
        {

            // Only fills an empty slot; if the resource cannot be found the field stays null.
            if (ColorGradingTexture == null)
            {
                Texture2D foundTexture = Resources.Load<Texture2D>("DortelorCommon/Textures/Neutral_Lut");

                if (foundTexture != null)
                {
                    ColorGradingTexture = foundTexture;
                }
            }

            // Takes the effects of the profile in force, which was applied before this existed.
            string bloom = QualitySettingsManager.Instance.GetSettingValue(QualitySettingsProfile.SettingType.PostBloomEnabled);
            // An empty string means the profile sets no value, so the inspector value stays;
            // otherwise Convert.ToBoolean accepts "True" or "False" in any case and throws
            // FormatException on other text.
            UseBloom = bloom == "" ? UseBloom : System.Convert.ToBoolean(bloom);
            string colorGrading = QualitySettingsManager.Instance.GetSettingValue(QualitySettingsProfile.SettingType.PostColorGradingEnabled);
            useColorGrading = colorGrading == "" ? useColorGrading : System.Convert.ToBoolean(colorGrading);
        }

        // The material is this component's own: it goes with it, in edit mode too.
        private void OnDestroy()
        {
            DestroyImmediate(PostMaterial);
        }
        /// <summary>
        /// Called before each render of the camera this is on; the values are shader globals, so
        /// any shader reading these names sees them.
        /// </summary>
        private void OnPreRender()
        {
            if (UseExponentialFog)
            {
                Shader.EnableKeyword("USE_FOG");
                // Camera.current is the camera now rendering, so the fog density follows its
                // height.
                float height = Camera.current.transform.position.y;
                // Worked values: a setting of 0 gives 1*4-2 = 2, 0.5 gives 0 and 1 gives -2.
                float realisticOffset = 1.0f - HeightFogFalloff;
                realisticOffset = (realisticOffset * 4.0f) - 2.0f;
                float heightFalloff = realisticOffset;

                // Density is scaled by 2 to the power of -falloff times the camera's height above
                // Height. Example: Density 0.002, falloff 2, camera 1 unit above Height gives
                // 0.002 * 2^-2 = 0.0005; with falloff 0 it stays 0.002 at any height.
                float fogDensity = Density * Mathf.Pow(2, -heightFalloff * (height - Height));

                // x is the density at the camera, y the falloff, z the start distance and w the
                // unscaled Density.
                Shader.SetGlobalVector("uExponentialFogParams", new Vector4(fogDensity, heightFalloff, StartDistance, Density));
                Shader.SetGlobalVector("uExponentialFogColorOpacity", new Vector4(FogColor.r, FogColor.g, FogColor.b, 1.0f - MinOpacity));
                // The source radius is clamped to 0.00001..1000 so the shader never gets zero or a
                // huge value.
                Shader.SetGlobalVector("uDirectionalInscatteringColorRadius", new Vector4(DirectionalInscatteringColor.r, DirectionalInscatteringColor.g, DirectionalInscatteringColor.b, Mathf.Max(Mathf.Min(DirectionalInscatteringSourceRadius, 1000.0f), 0.00001f)));
                // Both falloffs go as reciprocals with a small floor so a zero or negative field
                // cannot divide by zero; DistanceFogFalloff is first divided by 100, so 1 becomes
                // 1/0.01 = 100.
                Shader.SetGlobalVector("uDirectionalInscatteringStartFalloffAndInscatterFalloff", new Vector4(DirectionalInscatteringStartDistance, 1.0f / Mathf.Max(DirectionalInscatteringDistanceFalloff, 0.0001f), 1.0f / Mathf.Max((DistanceFogFalloff / 100f), 0.0001f), 0.0f));

            }
            else
            {
                Shader.DisableKeyword("USE_FOG");
            }
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Lazy setup: the shader is looked up by name and the material built from it only when
            // missing, so later frames reuse them.
            if (PostShader == null)
            {
                PostShader = Shader.Find("Hidden/DortelorPostProcessShader");
            }

            if (PostMaterial == null)
            {
                PostMaterial = new Material(PostShader);
            }

            // Set as globals for any shader that reads them; CameraExposure 1 gives uExposure 2
            // and uInverseExposure 0.5.
            Shader.SetGlobalFloat("uExposure", Mathf.Pow(2f, CameraExposure));

            Shader.SetGlobalFloat("uInverseExposure", 1f / (Mathf.Pow(2f, CameraExposure)));

            // The bloom chain runs only when the device supports the packed RGB111110Float format,
            // the source is not in the default format and bloom is on; otherwise the plain
            // tone-map pass below runs.
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB111110Float) && source.format != RenderTextureFormat.Default && UseBloom)
            {
                // Cleared here because the other branch enables it, and a global keyword stays set
                // between frames.
                Shader.DisableKeyword("USE_HDR_POSTPROCESSING");

                const int DownsamplePass = 1;
                const int BoxDownPrefilterPass = 2;
                const int BoxDownPass = 0;
                const int BloomAndToneMapPass = 3;
                RenderTextureFormat RTFormatUsed = RenderTextureFormat.RGB111110Float;

                // Integer division: a 1920x1080 source gives a 960x540 target.
                RenderTexture halfTexture = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, RTFormatUsed);
                // Downsample
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / source.width, 1.0f / source.height, 0, 0));
                PostMaterial.SetTexture("_MainTex", source);
                // The source is downsampled to half size with a texel size taken from the
                // full-size source.
                Graphics.Blit(source, halfTexture, PostMaterial, DownsamplePass);

                RenderTexture bloomRT = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, RTFormatUsed);

                // The threshold prefilter runs at half size too and writes bloomRT, the start of
                // the blur chain.
                PostMaterial.SetFloat("uThreshold", Threshold);
                PostMaterial.SetFloat("uSoftThreshold", SoftThreshold);
                PostMaterial.SetTexture("_MainTex", halfTexture);
                Graphics.Blit(halfTexture, bloomRT, PostMaterial, BoxDownPrefilterPass);
                // Each intermediate is released as soon as the blit reading it has run.
                RenderTexture.ReleaseTemporary(halfTexture);

                // Each level blurs horizontally while halving the size, then blurs vertically at
                // that size; the vertical result, the texture ending in RT2, is kept for the
                // composite and feeds the next level.
                RenderTexture quarterRT = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0, RTFormatUsed);
                //Blur horizontal
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / bloomRT.width, 0f, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", bloomRT);

                Graphics.Blit(bloomRT, quarterRT, PostMaterial, BoxDownPass);

                RenderTexture.ReleaseTemporary(bloomRT);

                //Blur Vertical
                RenderTexture quarterRT2 = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0, RTFormatUsed); ;
                PostMaterial.SetVector("uTexelSize", new Vector4(0f, 1.0f / bloomRT.height, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", quarterRT);

                Graphics.Blit(quarterRT, quarterRT2, PostMaterial, BoxDownPass);


                RenderTexture.ReleaseTemporary(quarterRT);

                // For a 1920x1080 source this level is 240x135.
                RenderTexture eighthRT = RenderTexture.GetTemporary(source.width / 8, source.height / 8, 0, RTFormatUsed);
                //Blur horizontal
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / quarterRT2.width, 0f, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", quarterRT2);

                Graphics.Blit(quarterRT2, eighthRT, PostMaterial, BoxDownPass);

                RenderTexture eighthRT2 = RenderTexture.GetTemporary(source.width / 8, source.height / 8, 0, RTFormatUsed);

                //Blur Vertical
                PostMaterial.SetVector("uTexelSize", new Vector4(0f, 1.0f / quarterRT2.height, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", eighthRT);

                Graphics.Blit(eighthRT, eighthRT2, PostMaterial, BoxDownPass);


                RenderTexture.ReleaseTemporary(eighthRT);



                RenderTexture sixteenthRT = RenderTexture.GetTemporary(source.width / 16, source.height / 16, 0, RTFormatUsed);

                //Blur horizontal
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / eighthRT2.width, 0f, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", eighthRT2);

                Graphics.Blit(eighthRT2, sixteenthRT, PostMaterial, BoxDownPass);

                RenderTexture sixteenthRT2 = RenderTexture.GetTemporary(source.width / 16, source.height / 16, 0, RTFormatUsed);
                //Blur Vertical
                PostMaterial.SetVector("uTexelSize", new Vector4(0f, 1.0f / eighthRT2.height, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", sixteenthRT);

                Graphics.Blit(sixteenthRT, sixteenthRT2, PostMaterial, BoxDownPass);

                RenderTexture.ReleaseTemporary(sixteenthRT);

                // 32
                RenderTexture thirtySecondRT = RenderTexture.GetTemporary(source.width / 32, source.height / 32, 0, RTFormatUsed);

                //Blur horizontal
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / sixteenthRT2.width, 0f, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", sixteenthRT2);

                Graphics.Blit(sixteenthRT2, thirtySecondRT, PostMaterial, BoxDownPass);

                RenderTexture thirtySecondRT2 = RenderTexture.GetTemporary(source.width / 32, source.height / 32, 0, RTFormatUsed);
                //Blur Vertical
                PostMaterial.SetVector("uTexelSize", new Vector4(0f, 1.0f / sixteenthRT2.height, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", thirtySecondRT);

                Graphics.Blit(thirtySecondRT, thirtySecondRT2, PostMaterial, BoxDownPass);

                RenderTexture.ReleaseTemporary(thirtySecondRT);

                // 64
                RenderTexture sixtyFourthRT = RenderTexture.GetTemporary(source.width / 64, source.height / 64, 0, RTFormatUsed);

                //Blur horizontal
                PostMaterial.SetVector("uTexelSize", new Vector4(1.0f / thirtySecondRT2.width, 0f, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", thirtySecondRT2);

                // The last level: 1920x1080 gives 30x16, integer division dropping the fraction.
                Graphics.Blit(thirtySecondRT2, sixtyFourthRT, PostMaterial, BoxDownPass);

                RenderTexture sixtyFourthRT2 = RenderTexture.GetTemporary(source.width / 64, source.height / 64, 0, RTFormatUsed);
                //Blur Vertical
                PostMaterial.SetVector("uTexelSize", new Vector4(0f, 1.0f / thirtySecondRT2.height, 0f, 0f));

                PostMaterial.SetTexture("_MainTex", sixtyFourthRT);

                Graphics.Blit(sixtyFourthRT, sixtyFourthRT2, PostMaterial, BoxDownPass);

                RenderTexture.ReleaseTemporary(sixtyFourthRT);

                // All five kept levels are bound at once so the final pass can read them alongside
                // the full-size source.
                PostMaterial.SetTexture("_BloomTex64", sixtyFourthRT2);
                PostMaterial.SetTexture("_BloomTex32", thirtySecondRT2);
                PostMaterial.SetTexture("_BloomTex16", sixteenthRT2);
                PostMaterial.SetTexture("_BloomTex8", eighthRT2);
                PostMaterial.SetTexture("_BloomTex4", quarterRT2);
                PostMaterial.SetFloat("uBloomStrength", BloomStrength);
                PostMaterial.SetFloat("uExposure", Mathf.Pow(2f, CameraExposure));

                // The LUT is bound only when grading is on; with the keyword off the texture slot
                // keeps whatever was last set.
                if (useColorGrading)
                {
                    PostMaterial.EnableKeyword("USE_COLOR_GRADING");
                    PostMaterial.SetTexture("_uLUTTexture", ColorGradingTexture);
                }
                else
                {
                    PostMaterial.DisableKeyword("USE_COLOR_GRADING");
                }

                PostMaterial.SetTexture("_MainTex", source);
                // Writes destination in one pass from the source and the bound bloom levels.
                Graphics.Blit(source, destination, PostMaterial, BloomAndToneMapPass);

                // The kept levels are released only now, after the pass that reads them has run.
                RenderTexture.ReleaseTemporary(sixtyFourthRT2);
                RenderTexture.ReleaseTemporary(thirtySecondRT2);
                RenderTexture.ReleaseTemporary(sixteenthRT2);
                RenderTexture.ReleaseTemporary(eighthRT2);
                RenderTexture.ReleaseTemporary(quarterRT2);

            }
            else
            {
                // Without bloom, one pass writes the source to destination with the same
                // color-grading handling.
                const int ToneMapPass = 4;

                // Enabled here and cleared in the bloom branch, so the global keyword shows
                // shaders which path this component last took.
                Shader.EnableKeyword("USE_HDR_POSTPROCESSING");

                if(useColorGrading)
                {
                    PostMaterial.EnableKeyword("USE_COLOR_GRADING");
                    PostMaterial.SetTexture("_uLUTTexture", ColorGradingTexture);
                }
                else
                {
                    PostMaterial.DisableKeyword("USE_COLOR_GRADING");
                }

                PostMaterial.SetTexture("_MainTex", source);
                Graphics.Blit(source, destination, PostMaterial, ToneMapPass);
            }

        }
    }
}
