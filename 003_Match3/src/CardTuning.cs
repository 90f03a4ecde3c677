/*
 * Holds the card catalogue as ten inspector-edited lists, one per field position, and answers
 * lookups by card id. After Unity deserializes the asset, OnAfterDeserialize clears the runtime
 * caches and rebuilds them from the lists: a map from id to card, a flat list of every id in
 * position-list order, and a keyed collection of id lists per position. Every per-card getter
 * reads through the id map, so the caches must be built before the first query. Per-level numbers
 * come from each card's NumericUpgrade values at the requested level, and CardUpgrades gives a
 * per-card view of those same upgrades.
 */
using GameServer;
using dortelor.tech;
using Malee;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[CreateAssetMenu(fileName = "New Card Tuning", menuName = "Tuning/Card")]
public class CardTuning : ScriptableObject, ISerializationCallbackReceiver
{
    [Reorderable]
    public SerializableCardList pitcher;

    [Reorderable]
    public SerializableCardList catcher;

    [Reorderable]
    public SerializableCardList firstbase;

    [Reorderable]
    public SerializableCardList secondbase;

    [Reorderable]
    public SerializableCardList thirdbase;

    [Reorderable]
    public SerializableCardList shortstop;

    [Reorderable]
    public SerializableCardList leftfield;

    [Reorderable]
    public SerializableCardList centerfield;

    [Reorderable]
    public SerializableCardList rightfield;

    [Reorderable]
    public SerializableCardList designatedhitter;

    /// <summary>
    /// Builds four placeholder cards for one position, with rarities Common, Common, Rare, Epic by
    /// index. Id and name are the position's ToString plus the index, and division equals the
    /// index, so index 2 gives a Rare card of division 2 whose id ends in "2".
    /// </summary>
    public SerializableCardList MakeDefaults(CardFieldPosition pos)
    {
        SerializableCardList cards = new SerializableCardList();

        CardRarities[] rarityToMake =
        { CardRarities.Common, CardRarities.Common, CardRarities.Rare, CardRarities.Epic };

        for (int i = 0; i < rarityToMake.Length; ++i)
        {
            SerializableCard card = new SerializableCard();
            card.position = pos;
            card.id = pos.ToString() + i.ToString();
            card.rarity = rarityToMake[i];
            card.cardName = card.id;
            card.division = i;
            cards.Add(card);
        }
        return cards;
    }

    [Serializable]
    public class SerializableCard
    {
        public string id = "";
        public string cardName = "Card Name";
        [TextArea]
        public string description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.";
        public bool leftHanded;                         // Left vs Right
        public int division;
        public CardRarities rarity = CardRarities.Common;

        public Sprite cardSprite;

        public CardFieldPosition position = CardFieldPosition.Invalid;

        public PitchingAttributes[] pitchingAttributes;
        public BattingAttributes battingAttributes;
        public FieldingAttributes fieldingAttributes;

        public NumericUpgrade abilityProcPercentage;
        public int cardCost;

        /// <summary>
        /// Not public and not marked for serialization, so Unity leaves it null after load;
        /// GetCardUpgrades builds it on the first call from this card's attributes, and later calls
        /// return that same instance.
        /// </summary>
        CardUpgrades upgrades;

        public CardUpgrades GetCardUpgrades()
        {
            if (upgrades == null)
            {
                upgrades = new CardUpgrades(this);
            }
            return upgrades;
        }
    }

    [Serializable]
    public class PitchingAttributes
    {
        [NumericUpgrade.CustomProperty(NumericUpgrade.ValueFormat.Int)]
        public NumericUpgrade pitchEffectiveness;       // Effect on Pitch

        public string id; // Used by CardUpgrades
    }

    [Serializable]
    public class BattingAttributes
    {
        [NumericUpgrade.CustomProperty("Batting", NumericUpgrade.ValueFormat.Int)]
        public NumericUpgrade hitDoorSize;              // Effectiveness of how often they tag the ball
    }

    [Serializable]
    public class FieldingAttributes
    {
        [NumericUpgrade.CustomProperty("Fielding", NumericUpgrade.ValueFormat.Int)]
        public NumericUpgrade fieldingChancePercentage; // - Success rate for this defender
    }

    [Serializable]
    public class ReorderableStringList : ReorderableArray<string> { }

    [Serializable]
    public class SerializableCardList : ReorderableArray<SerializableCard> { }

    public class PlayerByPositionContainer
    {
        public CardFieldPosition position;

        public List<string> cards;
    }

    /// <summary>
    /// Keyed by position, so indexing by a position with no container throws KeyNotFoundException,
    /// and adding a second container for the same position throws ArgumentException.
    /// </summary>
    public class PlayersByPosition : KeyedCollection<CardFieldPosition, PlayerByPositionContainer>
    {
        protected override CardFieldPosition GetKeyForItem(PlayerByPositionContainer item)
        {
            return item.position;
        }
    }

    /// <summary>
    /// Runtime caches that Unity does not serialize; only OnAfterDeserialize fills them.
    /// </summary>
    hhDictionary<string, SerializableCard> ById = new hhDictionary<string, SerializableCard>();
    List<string> AllCards = new List<string>();
    PlayersByPosition ByPosition = new PlayersByPosition();

    public int CardsCount()
    {
        return AllCards.Count;
    }

    /// <summary>
    /// Returns the cache list itself, not a copy, so a caller that changes it changes what the
    /// catalogue reports until the next rebuild.
    /// </summary>
    public List<string> GetAllCards()
    {
        return AllCards;
    }

    public void OnBeforeSerialize()
    {

    }

    /// <summary>
    /// Adds one position list to all three caches. The position key comes from the first card only,
    /// so a list whose cards carry mixed positions is filed under its first card's position. An
    /// empty list adds no container, which leaves that position absent from ByPosition.
    /// </summary>
    void AddToById(SerializableCardList cards)
    {
        List<string> ids = new List<string>();

        for (int i = 0; i < cards.Length; ++i)
        {
            ids.Add(cards[i].id);
            AllCards.Add(cards[i].id);
            ById.Add(cards[i].id, cards[i]);
        }

        if (cards.Length > 0)
        {
            ByPosition.Add(new PlayerByPositionContainer { position = cards[0].position, cards = ids });
        }
    }

    public void OnAfterDeserialize()
    {
        // Clearing first keeps a repeated deserialization from adding the same ids twice; the call
        // order below fixes the order of AllCards, with pitchers first and designated hitters
        // last.
        ById.Clear();
        AllCards.Clear();
        ByPosition.Clear();

        AddToById(pitcher);
        AddToById(catcher);
        AddToById(firstbase);
        AddToById(secondbase);
        AddToById(thirdbase);
        AddToById(shortstop);
        AddToById(leftfield);
        AddToById(centerfield);
        AddToById(rightfield);
        AddToById(designatedhitter);
    }

    /// <summary>
    /// Throws for a position whose list was empty, since no container was added for it.
    /// </summary>
    public List<string> GetCardListForPosition(CardFieldPosition pos)
    {
        return ByPosition[pos].cards;
    }

    public string GetCardName(string id)
    {
        return ById[id].cardName;
    }

    public string GetCardDescription(string id)
    {
        return ById[id].description;
    }

    public bool IsCardLeftHanded(string id)
    {
        return ById[id].leftHanded;
    }

    public float GetHitDoorSize(string id, int level = 1)
    {
        return ById[id].battingAttributes.hitDoorSize.GetUpgradeValue(level);
    }

    public float GetFieldingChancePercentage(string id, int level = 1)
    {
        return ById[id].fieldingAttributes.fieldingChancePercentage.GetUpgradeValue(level);
    }

    public int GetPitchesCount(string id)
    {
        var pitches = ById[id].pitchingAttributes;
        return pitches.Length;
    }

    /// <summary>
    /// One value per pitch, in the card's array order, all at the same level; a card with no
    /// pitches gives an empty array.
    /// </summary>
    public float[] GetEffectivenessValues(string id, int level = 1)
    {
        var pitches = ById[id].pitchingAttributes;
        var effects = new float[pitches.Length];

        for (int index = 0; index < effects.Length; index++)
        {
            effects[index] = pitches[index].pitchEffectiveness.GetUpgradeValue(level);
        }

        return effects;
    }

    /// <summary>
    /// The index picks a pitch in array order and must be below GetPitchesCount for the same card.
    /// </summary>
    public float GetPitchEffectivenessByIndex(string id, int level = 1, int index = 0)
    {
        var pitches = ById[id].pitchingAttributes;
        return pitches[index].pitchEffectiveness.GetUpgradeValue(level);
    }

    public PitchingAttributes[] GetPitchingAttributes(string id)
    {
        return ById[id].pitchingAttributes;
    }

    public float GetAbilityProcChance(string id, int level)
    {
        return ById[id].abilityProcPercentage.GetUpgradeValue(level);
    }

    public Sprite GetCardSprite(string id)
    {
        return ById[id].cardSprite;
    }

    public int GetCardCost(string id)
    {
        return ById[id].cardCost;
    }

    internal int GetCardDivision(string id)
    {
        return ById[id].division;
    }

    internal CardRarities GetCardRarity(string id)
    {
        return ById[id].rarity;
    }

    public CardUpgrades GetCardUpgrades(string id)
    {
        return ById[id].GetCardUpgrades();
    }

    internal CardFieldPosition GetCardPosition(string id)
    {
        return ById[id].position;
    }

    private List<CardFieldPosition> cardFieldPositionList;

    /// <summary>
    /// Casts the integers 0 through 9, giving ten entries, and caches the result; a null or empty
    /// cache is rebuilt on the next call. All callers share the one cached list.
    /// </summary>
    public List<CardFieldPosition> GetCardFieldPositionAsList()
    {
        if (cardFieldPositionList == null || cardFieldPositionList.Count == 0)
        {
            cardFieldPositionList = new List<CardFieldPosition>();
            for (int i = 0; i < 10; i++)
            {
                cardFieldPositionList.Add((CardFieldPosition)i);
            }
        }
        return cardFieldPositionList;
    }
}
