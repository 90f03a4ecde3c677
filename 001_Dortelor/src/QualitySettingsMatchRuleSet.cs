/*
 * Holds an ordered list of device-matching rules as an asset. The quality manager tests them top
 * to bottom and uses the first that matches.
 */
using System;
using Malee;
using UnityEngine;

namespace Dortelor
{
    [Serializable]
    [CreateAssetMenu(fileName = "RuleSet", menuName="Dortelor/Rendering/Quality Settings Rule Set")]
    public class QualitySettingsMatchRuleSet : ScriptableObject
    {
        [Serializable]
        public class MatchRuleList : ReorderableArray<QualitySettingsMatchRule> { }


        [Reorderable(elementNameProperty = "Name")]
        public MatchRuleList RulesInOrder = new MatchRuleList();
    }
}
