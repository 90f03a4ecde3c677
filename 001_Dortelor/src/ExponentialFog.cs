/*
 * Sets global exponential-fog shader values from its fields before each camera render, or clears
 * the USE_FOG keyword when fog is off. It computes the same four vectors as
 * DortelorPostProcess.OnPreRender, except that HeightFogFalloff goes to the shader unchanged
 * rather than being remapped into -2..2.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dortelor
{
    [ExecuteInEditMode]
    [ExecuteAlways]
    public class ExponentialFog : MonoBehaviour
    {
        
        public bool UseExponentialFog = true;

        [Range(0.0f, 1.0f)]
        [Tooltip("Density of the fog")]
        public float Density = 0.002f;

        [Range(0.0f, 1.0f)]
        [Tooltip("Fog opacity")]
        public float MinOpacity = 1.0f;

        public float Height = 1.0f;

        /// <summary>
        /// Used directly as the height exponent, so the range keeps it positive: density thins
        /// above Height and thickens below it.
        /// </summary>
        [Range(0.01f, 2.0f)]
        [Tooltip("Controls amount of distance fog vs source.height fog")]
        public float HeightFogFalloff = 1.0f;

        public float StartDistance = 1.0f;
        public float DistanceFogFalloff = 1.0f;

        [ColorUsage(false, true)]
        public Color FogColor;

        public float DirectionalInscatteringStartDistance = 1.0f;
        public float DirectionalInscatteringDistanceFalloff = 1.0f;

        [ColorUsage(false, true)]
        public Color DirectionalInscatteringColor;

        public float DirectionalInscatteringSourceRadius = 1.0f;
        
      

        Shader PostShader;
        Material PostMaterial;
        private void OnPreRender()
        {
            if (UseExponentialFog)
            {
                Shader.EnableKeyword("USE_FOG");
                float height = Camera.current.transform.position.y;
                float heightFalloff = HeightFogFalloff;

                // Example: Density 0.002, falloff 1, camera 3 units above Height gives 0.002 *
                // 2^-3 = 0.00025; 3 units below gives 0.016.
                float fogDensity = Density * Mathf.Pow(2, -heightFalloff * (height - Height));

                Shader.SetGlobalVector("uExponentialFogParams", new Vector4(fogDensity, heightFalloff, StartDistance, Density));
                Shader.SetGlobalVector("uExponentialFogColorOpacity", new Vector4(FogColor.r, FogColor.g, FogColor.b, 1.0f - MinOpacity));
                Shader.SetGlobalVector("uDirectionalInscatteringColorRadius", new Vector4(DirectionalInscatteringColor.r, DirectionalInscatteringColor.g, DirectionalInscatteringColor.b, Mathf.Max(Mathf.Min(DirectionalInscatteringSourceRadius, 1000.0f), 0.00001f)));
                // Falloffs go as reciprocals with a small floor so a zero field cannot divide by
                // zero; DistanceFogFalloff 1 becomes 1/0.01 = 100.
                Shader.SetGlobalVector("uDirectionalInscatteringStartFalloffAndInscatterFalloff", new Vector4(DirectionalInscatteringStartDistance, 1.0f / Mathf.Max(DirectionalInscatteringDistanceFalloff, 0.0001f), 1.0f / Mathf.Max((DistanceFogFalloff / 100f), 0.0001f), 0.0f));

            }
            else
            {
                Shader.DisableKeyword("USE_FOG");
            }
        }
    }
}
