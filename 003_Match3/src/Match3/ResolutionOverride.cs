/*
 * Named screen size paired with the zoom level and canvas scaling match to apply for it.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Match3
{
    [Serializable]
    public class ResolutionOverride
    {
        public string name;
        public int width;
        public int height;

        public float zoomLevel;
        public float canvasScalingMatch;
    }
}
