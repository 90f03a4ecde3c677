/*
 * Card configuration: per-card definitions keyed by card id, their listing order, starter and
 * per-position card lists, deck sizes, and nested lists of upgrade requirements giving duplicates,
 * price and XP for each step.
 */
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    public class CardsTuningData
    {
        public class LevelUpgradeRequirements
        {
            public int            Duplicates;
            public CurrencyDict   Price;
            public int            XP;
        }
        
        public class CardDef
        {
            /// <summary>
            /// Cards count as enabled unless the data sets this to false.
            /// </summary>
            public bool Enabled = true;
            public int  Division;
            public int  Rarity;
            public int  Position;
            public int  SalaryCost;
        }
        
        public List<List<LevelUpgradeRequirements>> UpgradeRequirements;
            
        public List<string>                         CardsInOrder;           
        public hhDictionary<string, CardDef>        Cards;
        public List<string>                         StarterCards;
        public hhDictionary<string, List<string>>   CardsByPosition;
        public DeckInfo                             Deck;
    }
    
    public class DeckInfo
    {
        public int Size;
        public int MatchSize;
    }
}
