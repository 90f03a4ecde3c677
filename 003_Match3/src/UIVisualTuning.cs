/*
 * Groups UI look settings into five serialized parts: currency sprites, rarity colours and
 * backgrounds, crate sprites and text colours, screen-wide colours and sprites, and HUD text
 * colours. The nested classes do not declare ISerializationCallbackReceiver, so their
 * OnAfterDeserialize methods run only when this asset forwards the call, which it does for
 * currency, rarity and crates. Currency and rarity sort their lists by enum value and then index
 * the sorted list by an integer. Those lookups line up only when each list holds each value once,
 * starting from zero with no gaps.
 */
using GameServer;
using dortelor.tech;
using Malee;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New UI Visual Tuning", menuName = "Tuning/UIVisual")]
public class UIVisualTuning : ScriptableObject, ISerializationCallbackReceiver
{
    public CurrencyVisualTuning currency;
    public RarityVisualTuning rarity;
	public CrateVisualTuning crates;
    public ScreenVisualTuning screen;
    public HudVisualTuning hud;

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// Runs after Unity has filled the nested fields, so each part builds its lookup from lists
    /// that are already loaded; screen and hud have no lookup to build.
    /// </summary>
    public void OnAfterDeserialize()
    {
        currency.OnAfterDeserialize();
        rarity.OnAfterDeserialize();
        crates.OnAfterDeserialize();
    }

    [Serializable]
    public class CurrencyVisualTuning
    {
        [Serializable] public class CurrencyVisualData
        {
            public CurrencyType currencyType;

            public Sprite sprite;
        }
        [Serializable] public class CurrencyVisualList : ReorderableArray<CurrencyVisualData> { }

        [Reorderable(elementNameProperty = ("currencyType"))]
        [SerializeField]
        CurrencyVisualList rarities;

        /// <summary>
        /// Sorted copy of the serialized list, rebuilt by OnAfterDeserialize; the serialized list
        /// keeps its inspector order.
        /// </summary>
        private List<CurrencyVisualData> orderedCurrencies = new List<CurrencyVisualData>();

        public void OnBeforeSerialize() { }
        public void OnAfterDeserialize()
        {
            orderedCurrencies.Clear();
            orderedCurrencies.AddRange(rarities);
            // Subtracting the enum values orders the entries by their underlying numbers,
            // ascending.
            orderedCurrencies.Sort((a, b) => a.currencyType - b.currencyType);
        }

        /// <summary>
        /// The argument is a CurrencyType value, used as an index into the sorted list; values
        /// outside the list throw.
        /// </summary>
        public CurrencyVisualData GetVisualData(int currencyType)
        {
            // With entries for types 0, 1 and 3, index 2 returns the type-3 entry and index 3
            // throws.
            return orderedCurrencies[currencyType];
        }
        internal Sprite GetCurrencySprite(int currencyType)
        {
            return orderedCurrencies[currencyType].sprite;
        }
    }

	[Serializable]
    public class RarityVisualTuning
    {
        [Serializable] public class RarityVisualData
        {
            public CardRarities rarity;

            public Sprite backgroundSprite;

            public Color colour;
            public Color textColour;
        }
        [Serializable] public class RarityVisualList : ReorderableArray<RarityVisualData> { }

        [Reorderable(elementNameProperty = "rarity")]
        [SerializeField]
        RarityVisualList rarities;

        private List<RarityVisualData> orderedRarity = new List<RarityVisualData>();

        public void OnBeforeSerialize() { }
        /// <summary>
        /// Same sort-then-index scheme as the currencies: rarity values double as positions in
        /// orderedRarity, so a rarity missing from the list shifts every later one down by one.
        /// </summary>
        public void OnAfterDeserialize()
        {
            orderedRarity.Clear();
            orderedRarity.AddRange(rarities);
            orderedRarity.Sort((a, b) => a.rarity - b.rarity);
        }

        /// <summary>
        /// Takes the rarity as an int; a value at or beyond the number of entries throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public RarityVisualData GetVisualData(int rarity)
        {
            return orderedRarity[rarity];
        }

        internal Color GetRarityColour(int rarity)
        {
            return orderedRarity[rarity].colour;
        }

        internal Color GetRarityTextColour(int rarity)
        {
            return orderedRarity[rarity].textColour;
        }

        internal Sprite GetRarityBackgroundSprite(int rarity)
        {
            return orderedRarity[rarity].backgroundSprite;
        }
    }

    [Serializable]
    public class CrateVisualTuning
    { 
        [Serializable]
        public class CrateVisualData
        {
            public CrateType crateType;

            public Sprite regularSprite;
            public Sprite largeSprite;
        }

        [Serializable]
        public class CrateVisualList : ReorderableArray<CrateVisualData> { }

        public enum CrateType
        {
             Free = 0,
             Destruction = 1
        }

        [Reorderable(elementNameProperty = ("crateType"))]
        [SerializeField]
        CrateVisualList crates;

        [SerializeField]
        Color countdownTextColor = Color.white;

        [SerializeField]
        Color readyTextColor = Color.white;

        /// <summary>
        /// Built from crates once the parent asset forwards OnAfterDeserialize, and empty until
        /// then.
        /// </summary>
        hhDictionary<CrateType, CrateVisualData> crateByType = new hhDictionary<CrateType, CrateVisualData>();

        public void OnBeforeSerialize() {}

        /// <summary>
        /// Entries are stored by crate type rather than by position, so the order of the inspector
        /// list does not matter here.
        /// </summary>
        public void OnAfterDeserialize()
        {
            crateByType.Clear();
            foreach (CrateVisualData cv in crates)
            {
                crateByType.Add(cv.crateType, cv);
            }
        }

        /// <summary>
        /// The two text colours are stored outside the list and default to white.
        /// </summary>
        public Color GetCountdownTextColour()
        {
            return countdownTextColor;
        }
        public Color GetReadyTextColour()
        {
            return readyTextColor;
        }
    }

    /// <summary>
    /// Plain serialized groups of sprites, materials and colours with no lookup or callback;
    /// inspector values are read directly through the public fields.
    /// </summary>
    [Serializable]
    public class ScreenVisualTuning
    {
        [Serializable]
        public class Sprites
        {
            [Serializable]
            public class Buttons
            {
                [SerializeField]
                public Sprite yellowSprite;
                [SerializeField]
                public Sprite darkBlueSprite;
                [SerializeField]
                public Sprite lightBlueSprite;
                [SerializeField]
                public Sprite disabledSprite;
            }

            [Serializable]
            public class ProgressBars
            {
                [SerializeField]
                public Sprite yellowSprite;
                [SerializeField]
                public Sprite blueSprite;
                [SerializeField]
                public Sprite greenSprite;
            }

            public Buttons buttons;

            public ProgressBars progressBars;
        }

        [Serializable]
        public class UpgradeButton
        {
            [Serializable]
            public class UpgradeState
            {
                public Sprite buttonSprite;
                public Color textColor = Color.white;
                public Color costTextColor = Color.white;
            }

            public Sprite normalProgress;
            public Sprite readyProgress;

            public UpgradeState ready;
            public UpgradeState insufficent;
        }

        [Serializable]
        public class Leaderboard
        {
            public Material EntryUserFontMaterial;
            public Material EntryFontMaterial;
            public Color EntryBgColor = Color.white;
            public Color EntryBgUserColor = Color.white;
            public Color EntryTextColor = Color.white;
            public Color EntryTextUserColor = Color.white;
        }

        [SerializeField]
        public Color winTextColor;
        [SerializeField]
        public Color loseTextColor;
        [SerializeField]
        public Color drawTextColor;
        [SerializeField]
        public Color highlightTextColor;
        [SerializeField]
        public Color defaultTextColor = Color.white;
        [SerializeField]
        public Color errorTextColor = Color.red;

        public Sprites sprites;

        public UpgradeButton upgradeButton;

        public Leaderboard leaderboard;
    }

    /// <summary>
    /// Only serialized colours, with no callback or derived state.
    /// </summary>
    [Serializable]
    public class HudVisualTuning
    {
        [SerializeField]
        public Color userTextColour;
        [SerializeField]
        public Color opponentTextColour;
        [SerializeField]
        public Color disabledTextColour;

        [SerializeField]
        public Color shootButtonTextColour;

        [SerializeField]
        public Color activePlayerTextColour;
        [SerializeField]
        public Color defaultPlayerTextColour;
    }
}
