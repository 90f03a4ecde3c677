/*
 * Inventory card icon that takes a game state and card id in SetCardId and from them sets cost,
 * art, level text, rarity colors, progress bar, upgrade, swap, locked and found overlays. Most
 * setters skip work when their optional UI reference is unassigned. Several setters share the
 * Selectable's interactable flag, so the last one applied wins: in SetCardId the locked state
 * comes last and decides it. Animate methods return their tween duration so callers can time
 * follow-up steps.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using GameEvents;

public class TestInventoryIcon : MonoBehaviour
{
    private enum State
    {
        Default,
        Swap,
        NotFound,
        Locked,
        UpgradeReady,
    }

    [SerializeField]
    private TextMeshProUGUI CountText;
    [SerializeField]
    private TextMeshProUGUI LevelText;
    [SerializeField]
    private TextMeshProUGUI CostText;
    [SerializeField]
    private GameObject RosterPlayer;
    [SerializeField]
    private Image LevelTextImage;

    [SerializeField]
    private GameObject swapState;
    [SerializeField]
    private GameObject lockedState;
    [SerializeField]
    private GameObject foundState;
    [SerializeField]
    private GameObject upgradeState;

    [SerializeField]
    private Image rarityBackgroundImage;

    [SerializeField]
    private Image playerImage;

    [SerializeField]
    private Image newBadge;

    [SerializeField]
    private ProgressBar progressBar;

    [SerializeField]
    private OverrideShader blackAndWhiteShaderOverride;

    [SerializeField]
    private GameObject beginnerPlayer;

    /// <summary>
    /// Set in Awake from this object's components; null means interactability changes are ignored.
    /// </summary>
    private Selectable selectable;
    /// <summary>
    /// The game state and cardId stay null until SetCardId; Refresh and DecrementCardLevelProgress
    /// need them set.
    /// </summary>
    private GameServerManager.GameStateApi gamestate;
    private string cardId;

    private void Awake()
    {
        // Default look before any card is assigned; with no game state yet, SetSwapState treats
        // the card as not found.
        SetSwapState(false);
        SetLockedState(false);
        SetFoundState(true);
        SetUpgradeState(false);
        selectable = GetComponent<Selectable>();
    }

    public void SetCardCost(int cost)
    {
        if (CostText != null)
        {
            CostText.gameObject.SetActive(cost != 0);
            // The first dollar sign is literal text, so a cost of 5 shows "$5"; a cost of 0 hides
            // the text.
            CostText.text = string.Format($"${cost}");
        }
    }

    public void SetCardLevelProgress(int duplicates, int required)
    {
        if (progressBar != null)
        {
            // required can be -1 if card is max level so animate progress bar to full.
            if (required == -1)
            {
                progressBar.SetProgress(1);
                progressBar.SetProgressText("MAX");
                return;
            }

            progressBar.SetProgress(duplicates, required);
        }
    }

    public void DecrementCardLevelProgress(int decrementBy)
    {
        // Reads the game state before the null check on the bar, so this needs SetCardId to have
        // run first.
        var progressData = gamestate.Cards.GetCardLevelProgress(cardId);
        if (progressBar != null)
        {
            // required can be -1 if card is max level so animate progress bar to full.
            if (progressData.required == -1)
            {
                progressBar.SetProgress(1);
                progressBar.SetProgressText("MAX");
                return;
            }

            // Shows the stored progress minus decrementBy, so 7 of 10 with decrementBy 3 shows 4
            // of 10.
            progressBar.SetProgress(progressData.duplicates - decrementBy, progressData.required);
        }
    }

    public float AnimateCardLevelProgress(int duplicates, int required, float timeToAnimateFull, Action onFullCallback = null)
    {
        if (progressBar != null)
        {
            return progressBar.AnimateProgress(
                duplicates,
                required,
                timeToAnimateFull,
                onFullCallback
            );
        }

        // Zero duration when there is no bar, so callers waiting on the result do not wait.
        return 0f;
    }

    public void SetCardCount(int duplicates)
    {
        if (CountText != null)
        {
            // A duplicate count of 3 shows "+3".
            CountText.SetText(string.Format("+{0}", duplicates.ToString()));
        }
    }

    public void SetRosterPlayer(bool active)
    {
        if (RosterPlayer != null)
        {
            RosterPlayer.SetActive(active);
        }
    }

    public void SetNewBadge(bool show)
    {
        if (newBadge != null)
        {
            newBadge.gameObject.SetActive(show);
        }
    }

    public float AnimateNewBadge()
    {
        SetNewBadge(true);
        var animationTime = 0f;
        if (newBadge != null)
        {
            animationTime = .2f;
            // A zero-duration scale snaps the badge to nothing, then it grows to full size over
            // 0.2 seconds with an overshooting ease.
            newBadge.transform.DOScale(0, 0);
            newBadge.transform.DOScale(1, animationTime).SetEase(Ease.OutBack);
        }

        return animationTime;
    }

    public void SetCardLevelText(int level)
    {
        if (LevelText != null)
        {
            LevelText.SetText($"Level {level}");
        }
    }

    public float AnimateCardLevelText(int level)
    {
        SetCardLevelText(level);
        var animationTime = 0f;
        if (LevelText != null)
        {
            animationTime = 0.2f;
            // Punches the scale by half a unit with 10 vibrations while the new level text is
            // shown.
            LevelText.transform.DOPunchScale((Vector2.one * 0.5f), animationTime, 10);
        }

        return animationTime;
    }


    public void SetCardRarity(int rarity)
    {
        if (rarityBackgroundImage != null)
        {
            rarityBackgroundImage.sprite = Tuning.uiVisual.rarity.GetRarityBackgroundSprite(rarity);
        }
    }

    public void SetSwapState(bool active)
    {
        // Without a game state the card counts as not found, so the swap overlay stays hidden.
        var found = gamestate != null ? gamestate.Cards.IsCardFound(cardId) : false;
        if (swapState != null)
        {
            swapState.SetActive(active && found);
            if (active && active && found)
            {
                // Loops forever (-1 loops) until the else branch or a later call kills the tweens
                // on this transform.
                swapState.transform.DOShakeRotation(1f, new Vector3(0f, 0f, 20f), 10, 90, true).SetLoops(-1);
            }
            else
            {
                DOTween.Kill(swapState.transform);
            }
        }

        // Only a swap on a card not yet found makes the icon non-interactable; otherwise this
        // enables it.
        SetInteractable(!active || found);
        if (progressBar != null)
        {
            // The progress bar is hidden for the whole swap and shown again when the swap ends.
            progressBar.gameObject.SetActive(!active);
        }

        // Can't do level ups when swapping
        if (active)
        {
            SetUpgradeState(false);
        }
    }

    public void SetLockedState(bool locked)
    {
        if (lockedState != null)
        {
            lockedState.SetActive(locked);
        }
        if (blackAndWhiteShaderOverride != null)
        {
            blackAndWhiteShaderOverride.ApplyOverride(locked);
        }
        if (LevelTextImage != null)
        {
            LevelTextImage.gameObject.SetActive(!locked);
        }
        SetInteractable(!locked);
    }

    /// <summary>
    /// The foundState object is shown only when the card is not found, so Awake's call with true
    /// hides it.
    /// </summary>
    private void SetFoundState(bool found)
    {
        if (foundState != null)
        {
            foundState.SetActive(!found);
        }
    }

    public void ToggleBlackAndWhiteShader(bool active)
    {
        if (blackAndWhiteShaderOverride != null)
        {
            blackAndWhiteShaderOverride.ApplyOverride(active);
        }
    }

    public void SetUpgradeState(bool upgradeReady)
    {
        if (upgradeState != null)
        {
            upgradeState.SetActive(upgradeReady);
            if (!upgradeReady)
            {
                // Hiding the upgrade state also stops any tweens running on its transform.
                DOTween.Kill(upgradeState.transform);
            }
        }
    }

    public void SetInteractable(bool interactable)
    {
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }
    }

    public void SetCardId(GameServerManager.GameStateApi gs, string cardId)
    {
        // Stored first because the setters below, such as SetSwapState, read the game state and
        // card id.
        this.gamestate = gs;
        this.cardId = cardId;

        SetNewBadge(false);
        SetInteractable(true);
        SetRosterPlayer(false);

        var cost = gamestate.Cards.GetCardSalaryCost(cardId);
        var rarity = gamestate.Cards.GetCardRarity(cardId);
        var progressData = gamestate.Cards.GetCardLevelProgress(cardId);

        SetCardCost(cost);
        playerImage.sprite = Tuning.cards.GetCardSprite(cardId);
        SetCardLevelText(gamestate.Cards.GetCardLevel(cardId));
        SetCardRarity(rarity);
        // Ends any swap overlay and restores the progress bar before the upgrade and locked states
        // are applied.
        SetSwapState(false);
        SetUpgradeState(gamestate.Cards.CanAffordUpgrade(cardId));

        // Beginner status is taken from tuning data, while the rarity for colors and background
        // comes from the game state.
        var isBeginnerCard = Tuning.cards.GetCardRarity(cardId) == CardRarities.Beginner;
        if (beginnerPlayer != null)
        {
            beginnerPlayer.SetActive(isBeginnerCard);
        }

        if (LevelTextImage != null)
        {
            LevelTextImage.color = Tuning.uiVisual.rarity.GetRarityColour(rarity);
        }

        if (LevelText != null)
        {
            LevelText.color = Tuning.uiVisual.rarity.GetRarityTextColour(rarity);
        }

        if (progressBar != null)
        {
            SetCardLevelProgress(progressData.duplicates, progressData.required);
        }

        var locked = gamestate.Cards.IsCardLocked(cardId);
        // Applied after SetSwapState, so the final interactable value is simply not locked.
        SetLockedState(locked);
        SetFoundState(gamestate.Cards.IsCardFound(cardId));
    }

    internal string GetCardId()
    {
        return cardId;
    }

    /// <summary>
    /// Reapplies everything from the stored game state and id; valid only after SetCardId has run.
    /// </summary>
    internal void Refresh()
    {
        SetCardId(gamestate, cardId);
    }
}
