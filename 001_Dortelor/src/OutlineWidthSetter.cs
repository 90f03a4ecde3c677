using System;
using UnityEngine;

namespace Dortelor
{
    /// <summary>
    /// Component to set the outline width for the unlit post process outline material.
    /// </summary>
    [ExecuteAlways, ExecuteInEditMode]
    public class OutlineWidthSetter : MonoBehaviour
    {
        /// <summary>
        /// Width in pixels read globally by the outline material; the inspector limits it to 1..10.
        /// </summary>
        [Range(1, 10)]
        public float OutlineWidth = 4;

        /// <summary>
        /// Set before each render so the value follows this component when several cameras differ.
        /// </summary>
        void OnPreRender()
        {
            // Set the width of the outline based on this component.
            Shader.SetGlobalFloat("_OutlinePixelWidth", OutlineWidth);
        }
    }
}
