/*
 * Describes one device-matching rule: a list of conditions on the GPU as reported by SystemInfo,
 * the quality profiles to offer when it matches, and which of them to start with.
 * IsMatchForCurrentPlatform reads each condition's chosen field as text and compares it with the
 * pattern. All conditions must pass, and a rule with no conditions matches every device.
 */
using System;
using Malee;
using UnityEngine;


namespace Dortelor
{
    [Serializable]
    public class QualitySettingsMatchRule
    {
        public enum CompareField
        {
            DeviceName,
            DeviceVendor,
            DeviceVersion,
            DeviceType,
            ShaderLevel,
            MemorySize
        }

        public enum RuleCompareType
        {
            Equal,
            NotEqual,
            Regex
        }


        [Serializable]
        public class QualityProfileList : ReorderableArray<QualitySettingsProfile> {}

        [Serializable]            
        public class MatchRuleList : ReorderableArray<MatchRule> {}



        /// <summary>
        /// One condition. Pattern is literal text for Equal and NotEqual, and a regular expression
        /// for Regex.
        /// </summary>
        [Serializable]
        public struct MatchRule
        {
            public string Pattern;
            
            public RuleCompareType CompareType;
            public CompareField CompareField;
        };
        
        public string Name = "MatchRuleName";

        /// <summary>
        /// Index into QualityProfiles applied at startup when this rule matches. An out-of-range
        /// index leaves the settings unapplied.
        /// </summary>
        public int DefaultProfileIndex;
        
        [Reorderable(elementNameOverride = "Profile ", singleLine = true)]
        public QualityProfileList QualityProfiles = new QualityProfileList();
        
        [Reorderable(elementNameProperty = "Pattern", sortable = false, singleLine = true)]
        public MatchRuleList MatchRules = new MatchRuleList();

        public virtual bool IsMatchForCurrentPlatform()
        {
            // if no rule specified, that's a match
            foreach (MatchRule rule in MatchRules)
            {
                // Numeric fields are compared as decimal text. For example, a shader level of 45
                // is the string "45", and memory size is the megabyte count.
                string compareFieldString = "";

                switch (rule.CompareField)
                {
                    case CompareField.DeviceName:
                        compareFieldString = SystemInfo.graphicsDeviceName;
                        break;
                    case CompareField.DeviceVendor:
                        compareFieldString = SystemInfo.graphicsDeviceVendor;
                        break;
                    case CompareField.DeviceVersion:
                        compareFieldString = SystemInfo.graphicsDeviceVersion;
                        break;
                    case CompareField.DeviceType:
                        compareFieldString = SystemInfo.graphicsDeviceType.ToString();
                        break;
                    case CompareField.ShaderLevel:
                        compareFieldString = SystemInfo.graphicsShaderLevel.ToString();
                        break;
                    case CompareField.MemorySize:
                        compareFieldString = SystemInfo.graphicsMemorySize.ToString();
                        break;
                }
                
                Debug.LogFormat("Quality Settings: Testing field '{0}' = '{1}' with pattern '{2}' with comparison '{3}'", 
                    rule.CompareField.ToString(), compareFieldString, rule.Pattern, rule.CompareType);
               
                switch (rule.CompareType)
                {
                    case RuleCompareType.Equal:
                        // String Equals is exact and case-sensitive, so "45" does not equal " 45".
                        if (!compareFieldString.Equals(rule.Pattern))
                        {
                            // The first failing condition ends the check, so all conditions are
                            // combined with AND.
                            return false;
                        }
                        break;
                    case RuleCompareType.NotEqual:
                        if (compareFieldString.Equals(rule.Pattern))
                        {
                            return false;
                        }
                        break;
                    case RuleCompareType.Regex:
                        // Match succeeds on any substring unless the pattern is anchored. For
                        // example, pattern "5" on ShaderLevel matches both 35 and 50, while "^5"
                        // matches only levels that start with 5.
                        if (!System.Text.RegularExpressions.Regex.Match(compareFieldString, rule.Pattern).Success)
                        {
                            return false;
                        }
                        break;
                }
            }
        
            // no rules to fail and return false, so just return true (a match is resulting)
            return true;
        }
    }

}
