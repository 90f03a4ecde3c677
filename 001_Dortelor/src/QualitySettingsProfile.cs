/*
 * Describes a quality profile asset: a built-in quality tier plus setting values stored as
 * strings, optionally inheriting from a parent profile. The manager applies a parent chain from
 * the root down, so a child's values override its ancestors'. Each string is converted to the type
 * its setting needs when applied.
 */
using System;
using Malee;
using UnityEngine;


namespace Dortelor
{
    [CreateAssetMenu(fileName = "Profile", menuName="Dortelor/Rendering/Quality Settings Profile")]
    public class QualitySettingsProfile : ScriptableObject
    {
        public enum QualitySettingsTier
        {
            /// <summary>
            /// The tier's number is passed straight to QualitySettings.SetQualityLevel, so it
            /// indexes the project's quality levels.
            /// </summary>
            Low = 0,
            Medium = 1,
            High = 2
        }
        
        public enum SettingType
        {
            ScreenResolution,
            ShadowsEnabled,
            ShadowResolution,
            ShadowNumCascades,
            PostBloomEnabled,
            PostColorGradingEnabled,
            TargetFramerate,
            VsyncEnabled
        };
        
        [Serializable]
        public struct QualitySetting
        {
            public SettingType Setting;
            public string Value;
        }
        
        [Serializable]
        public class QualitySettingList : ReorderableArray<QualitySetting> { }
        
        
        public QualitySettingsProfile ParentProfile;
        public QualitySettingsTier BaseQualityTier = QualitySettingsTier.Medium;
        
        [Reorderable(elementNameProperty = "Setting", singleLine = true)]
        public QualitySettingList QualitySettings;
    }
}
