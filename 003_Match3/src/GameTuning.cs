/*
 * Inspector-editable settings for the match-3 game: configuration arrays for skills, collectables
 * and UI lookups, two on/off switches, and numeric delays, durations, scales and counts. The class
 * has no logic, and each value is read exactly as stored.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Game Tuning", menuName = "Tuning/Game")]
public class GameTuning : ScriptableObject
{
    /// <summary>
    /// Arrays of Config types nested in other classes, filled in the inspector.
    /// </summary>
    public Skill.Config[] skillsConfig;
    public Match3.Collectable.Config[] collectablesConfig;
    public UILookUp.CurrencyUIConfig[] currencyUIConfig;
    public UILookUp.SkillUIConfig[] skillUIConfig;
    public UILookUp.CandyColorUIConfig[] candyColorUIConfig;

    /// <summary>
    /// Nothing here checks ranges, so a zero or negative time, scale or count is stored and handed
    /// on unchanged. The field initializers only set the values that a new asset starts with.
    /// </summary>
    public bool spawnSpecialsOnMatch = true;
    public bool autoTriggerSkills = true;
    public float gravityStartDelay = 0.5f;
    public float gravityDuration = 0.15f;
    public float gravityEndDelay = 1.5f;
    public float timeBetweenMatchSuggestions = 5.0f;
    public float timeBetweenLevelRegeneration = 2.0f;
    public float shuffleTime = 0.25f;
    public float matchHighlightTime = 0.3f;
    public float rewardedCandiesCreationTime = 0.5f;
    public float rewardedCandiesExplosionTime = 1.0f;
    public int maxConsecutiveReshuffleCount = 2;
    public float ExplodeGeneratedTilesAsyncDelay = 1.5f;
    public float candyScalingTime = 0.5f;
    public float candyScale = 2;
    public float candyCollectingTime = 1.0f;
    public float timeBetweenCandyCollecting = 0.1f;
    public float maxCollectingTime = 1.0f;
    public float candyConsumingTime = 1.0f;
    public float timeBetweenCandyConsuming = 0.1f;
    public float maxConsumingTime = 1.0f;
    public float candyHoldingTime = 1.0f;
    public float goalCollectingTime = 1.0f;
    public float timeBetweenGoalCollecting = 0.1f;
    public float gameEndEarlyOutDelay = 5f;
    public int defaultHeal = 50;
    public float directHealParticleTime = 1.5f;
    public float directHealParticleScale = 350f;
    public float doctorUnlockAnimWaitTime = 1.0f;
    public float goalMoveMaxScale = 2.0f;
    public float goalTargetPunchScale = 0.2f;
    public float goalTargetPunchTime = 0.3f;

    public float puzzleEndPopupScreenDuration = 2.0f;
}
