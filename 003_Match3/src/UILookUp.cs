/*
 * Maps currency ids, skill types and candy colors to sprites, colors and prefabs from the tuning
 * data in Tuning.game. Each table is a static dictionary built on first use from the matching
 * config array and kept for the rest of the run, so later changes to that data are not picked up.
 * Every getter indexes its table directly.
 */
using Match3;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILookUp
{
    [Serializable]
    public struct CandyColorUIConfig {
        public CandyColor candyColor;
        public Color32 bgColor;
        public Color32 color;
        public Sprite bgSprite;
        public GameObject healingParticlePrefab;
    }

    [Serializable]
    public struct SkillUIConfig {
        public BoosterType type;
        public Sprite icon;
        public Sprite infoGraphic;
        public GameObject propPrefab;
        public GameObject directHealPrefab;
    }

    [Serializable]
    public struct CurrencyUIConfig {
        public string id;
        public Sprite texture;
    }

    //building a lookup table is much faster than search linearly
    private static Dictionary<string, Sprite> _currencyUILookup;
    private static Dictionary<BoosterType, SkillUIConfig> _skillUILookup;
    private static Dictionary<CandyColor, CandyColorUIConfig> _candyColorUILookup;

    public static Sprite GetCurrencyUIFor(string id) {
        if (_currencyUILookup == null) {
            _currencyUILookup = new Dictionary<string, Sprite>();
            foreach (var iconConfig in Tuning.game.currencyUIConfig) {
                // When two entries share an id the later one wins; an id missing from the config
                // makes the indexer below throw KeyNotFoundException.
                _currencyUILookup[iconConfig.id] = iconConfig.texture;
            }
        }
        return _currencyUILookup[id];
    }

    /// <summary>
    /// Each skill getter calls this first, so whichever runs first builds the table.
    /// </summary>
    private static void InitSkillLookUp () {
        if (_skillUILookup == null) {
            _skillUILookup = new Dictionary<BoosterType, SkillUIConfig>();
            foreach (var iconConfig in Tuning.game.skillUIConfig) {
                _skillUILookup[iconConfig.type] = iconConfig;
            }
        }
    }

    public static Sprite GetSkillIconFor (BoosterType type) {
        InitSkillLookUp();
        return _skillUILookup[type].icon;
    }

    public static Sprite GetSkillInfoGraphicFor (BoosterType type) {
        InitSkillLookUp();
        return _skillUILookup[type].infoGraphic;
    }

    public static GameObject GetSkillPropPrefabFor (BoosterType type) {
        InitSkillLookUp();
        return _skillUILookup[type].propPrefab;
    }

    public static GameObject GetDirectHealParticlePrefabFor (BoosterType type) {
        InitSkillLookUp();
        return _skillUILookup[type].directHealPrefab;
    }

    /// <summary>
    /// Shared by all four candy color getters; the table holds the whole config struct, so one
    /// entry serves color, background color, sprite and particle prefab.
    /// </summary>
    private static void InitCandyColorLookUp () {
        if (_candyColorUILookup == null) {
            _candyColorUILookup = new Dictionary<CandyColor, CandyColorUIConfig>();
            foreach (var iconConfig in Tuning.game.candyColorUIConfig) {
                _candyColorUILookup[iconConfig.candyColor] = iconConfig;
            }
        }
    }

    public static Color32 GetColor32For (CandyColor candyColor) {
        InitCandyColorLookUp();
        return _candyColorUILookup[candyColor].color;
    }

    public static Color32 GetBGColor32For (CandyColor candyColor) {
        InitCandyColorLookUp();
        return _candyColorUILookup[candyColor].bgColor;
    }

    public static Sprite GetBGSpriteFor(CandyColor candyColor)
    {
        InitCandyColorLookUp();
        return _candyColorUILookup[candyColor].bgSprite;
    }

    [Obsolete]
    public static GameObject GetHealingParticlePrefabFor (CandyColor candyColor) {
        InitCandyColorLookUp();
        return _candyColorUILookup[candyColor].healingParticlePrefab;
    }
}
