// Stand-in for UnityEngine.QualitySettings (the project's quality levels and the settings in
// force), which no registry serves. Choosing a level loads that level's shadow, cascade and vSync
// values, which the code may then change one by one. The levels are the project's settings; the
// stand-in's are Low, Medium and High (the order the game's tiers name), starting at High, and the
// host or a test may replace them. Nothing renders, so the values are only kept. Called members
// only, with GetQualityLevel to read back the level.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }

    public static class QualitySettings
    {
        /// <summary>One quality level of the project, with the values it brings.</summary>
        public sealed class Level
        {
            public string name;
            public ShadowQuality shadows;
            public ShadowResolution shadowResolution;
            public int shadowCascades;
            public int vSyncCount;
        }

        private static int _vSyncCount;

        public static List<Level> levels = new List<Level>
        {
            new Level { name = "Low", shadows = ShadowQuality.Disable, shadowResolution = ShadowResolution.Low, shadowCascades = 1, vSyncCount = 0 },
            new Level { name = "Medium", shadows = ShadowQuality.HardOnly, shadowResolution = ShadowResolution.Medium, shadowCascades = 1, vSyncCount = 1 },
            new Level { name = "High", shadows = ShadowQuality.All, shadowResolution = ShadowResolution.High, shadowCascades = 2, vSyncCount = 1 }
        };

        private static int _level = -1;

        static QualitySettings()
        {
            SetQualityLevel(levels.Count - 1);
        }

        public static ShadowQuality shadows { get; set; }

        public static ShadowResolution shadowResolution { get; set; }

        public static int shadowCascades { get; set; }

        /// <summary>Frames per vertical blank: 0 (no vSync) to 4, as Unity clamps it.</summary>
        public static int vSyncCount
        {
            get { return _vSyncCount; }
            set { _vSyncCount = Mathf.Clamp(value, 0, 4); }
        }

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index)
        {
            if (index < 0 || index >= levels.Count)
            {
                Debug.LogWarning("QualitySettings.SetQualityLevel: no quality level " + index);
                return;
            }
            _level = index;
            shadows = levels[index].shadows;
            shadowResolution = levels[index].shadowResolution;
            shadowCascades = levels[index].shadowCascades;
            vSyncCount = levels[index].vSyncCount;
        }
    }
}
