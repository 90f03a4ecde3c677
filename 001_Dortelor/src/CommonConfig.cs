/*
 * Asset that holds one quality-settings rule set each for Android, iOS and any other platform,
 * plus an override location path; empty rule set slots are filled from Resources when the asset is
 * enabled.
 */
using UnityEngine;

namespace Dortelor
{
	public class CommonConfig : ScriptableObject
	{
        [Header("Quality Settings Rules")]
        public QualitySettingsMatchRuleSet AndroidRules;
        public QualitySettingsMatchRuleSet IOSRules;
        public QualitySettingsMatchRuleSet DefaultRules;

        public string QualitySettingsOverrideLocation = "Assets/Resources/QualitySettings/Overrides";

		private CommonConfig()
		{
		}

        /// <summary>
        /// Only null fields are loaded, so a rule set assigned in the asset is kept; a missing
        /// resource leaves the field null.
        /// </summary>
        void OnEnable()
        {
            if(AndroidRules == null) AndroidRules = Resources.Load<QualitySettingsMatchRuleSet>("QualitySettings/RuleSets/AndroidQualityRules");
            if(IOSRules == null) IOSRules = Resources.Load<QualitySettingsMatchRuleSet>("QualitySettings/RuleSets/IOSQualityRules");
            if(DefaultRules == null) DefaultRules = Resources.Load<QualitySettingsMatchRuleSet>("QualitySettings/RuleSets/DefaultQualityRules");
        }
	}
}
