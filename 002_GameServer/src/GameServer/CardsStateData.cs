/*
 * Holds a player's card collection, a batting order and the card lists of each deck; Create resets
 * all of them to empty and sets up exactly two decks.
 */
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    public class CardsStateData
    {
        public List<int> BattingOrder;

        public hhDictionary<string, Card> Owned;
        public class Card
        {
            public string CardId;
            public int Duplicates;
            public int PlayCount;
            public int Level = 1;
        }

        public List<List<string>> Decks;

        /// <summary>
        /// Index into Decks; Create leaves it at 0, so the first deck starts active.
        /// </summary>
        public int ActiveDeck;

        internal void Create(CommandContext context)
        {
            Owned = new hhDictionary<string, Card>();
            BattingOrder = new List<int>();
            Decks = new List<List<string>>()
            {
                new List<string>(),
                new List<string>(),
            };
        }
    }
}
