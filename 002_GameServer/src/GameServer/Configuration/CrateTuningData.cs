/*
 * Crate configuration: crate types with a wait time, queue size, default and per-division string
 * lists; crate templates keyed by id; and a schedule mapping string keys to string lists. A
 * template's rewards mix fixed cards and currency with random currency amounts and random cards
 * drawn from optional and guaranteed card pools.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    public class CrateTuningData
    {
        public class RandomCurrency
        {
            public float      Probability;
            public List<int>  Range;
        }
        
        public class CardPool
        {
            public List<Tuple<int,int>> Probabilities;
            public List<List<int>>      RarityCount;
            
            /// <summary>
            /// A pool with no Probabilities list counts as guaranteed, so leaving that field out of
            /// the data changes how the pool is treated.
            /// </summary>
            public bool IsGuaranteed =>  Probabilities == null; 
        }
        
        public class RandomCards
        {
            public string   Division;
            public CardPool Optional;
            public CardPool Guaranteed;
            
            /// <summary>
            /// A null or empty Division means the player's own division is used instead of a fixed
            /// one.
            /// </summary>
            public bool UsePlayerDivision => string.IsNullOrEmpty(Division);
        }
        
        
        public class CrateRewards
        {
            public RandomCards                     CardsRandom;
            public List<Tuple<string,int>>         Cards;
            public Dictionary<string,RandomCurrency>    CurrencyRandom;
            public CurrencyDict                    Currency;
        }
        
        
        public class CrateTemplate
        {
            public string         Type;
            public string         Name;
            public string         Asset;
            public string         IconAsset;
            public string         UnlockTime;
            public CurrencyDict   SkipCost;
            public CrateRewards   Rewards;
        }
        
        public class CrateType
        {
            public TimeSpan     WaitTime;
            public int          QueueSize;
            public string       Default;
            public List<string> ByDivision;
        }
        
        public Dictionary<string, CrateType>               CrateTypes;
        public Dictionary<string, CrateTemplate>           Crates;
        public Dictionary<string, List<string>>   CrateSchedule;

    }


}
