/*
 * Doctor configuration: definitions keyed by doctor id, each with rarity, skill cost and skill
 * type, base healing power and candy colour, plus supported and starter doctor lists,
 * healing-power multipliers, and nested upgrade requirements giving duplicates and price for each
 * step.
 */
using System.Collections.Generic;
using Match3;
using dortelor.tech;

namespace GameServer
{
    public class DoctorsTuningData
    {
        public class LevelUpgradeRequirements
        {
            public int          Duplicates;
            public CurrencyDict Price;
        }
        
        public class DoctorDef
        {
            /// <summary>
            /// Doctors count as enabled unless the data sets this to false.
            /// </summary>
            public bool   Enabled     = true;
            public string DoctorId;
            public string Name;
            public Rarity Rarity;
            public int    SkillCost;
            public int    BaseHealingPower;
            public CandyColor Color;
            public Match3.BoosterType SkillType;
        }
        
        public List<string>                                         SupportedDoctors;
        public List<List<LevelUpgradeRequirements>>                 UpgradeRequirements;
        public List<float>                                          HealingPowerMultipliers;
        public hhDictionary<string, DoctorDef>                      Doctors;
        public List<string>                                         StarterDoctors;
    }
}
