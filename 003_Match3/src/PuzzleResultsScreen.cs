using System.Collections.Generic;
using GameServer;
using MenuSystem;
using TMPro;
using UnityEngine;

/// <summary>
/// Screen after a match: shows the result that the server keeps and its rewards (what was
/// collected, the gacha tokens for the loot boxes and the remaining-moves bonus), claims those
/// rewards at once, and continues to the loot screen, where the tokens open the boxes.
/// </summary>
public class PuzzleResultsScreen : GameMenu<PuzzleResultsScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private RewardItemUI[] _rewardItems;

    private PuzzleResultStateData _resultData;

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }

    /// <summary>
    /// Replaces the match screen and whatever else is open.
    /// </summary>
    public static new void Show()
    {
        GameMenu<PuzzleResultsScreen>.Show();
        Instance.SetupScreen();
    }

    /// <summary>
    /// A match played outside the server (debug flow) leaves no result: the screen then shows no
    /// title or rewards and continues straight to the map.
    /// </summary>
    private void SetupScreen()
    {
        _resultData = gamestate.Puzzle.GetPuzzleResultStateData();

        foreach (RewardItemUI item in _rewardItems)
        {
            item.gameObject.SetActive(false);
        }

        if (_resultData == null)
        {
            _titleText.SetText("");
            return;
        }

        bool win = _resultData.puzzleResultDetailed == PuzzleResultDetailed.FirstWin
            || _resultData.puzzleResultDetailed == PuzzleResultDetailed.RepeatWin
            || _resultData.puzzleResultDetailed == PuzzleResultDetailed.Victory_1star;
        _titleText.SetText(Loc.Get(win ? "PUZZLE_RESULTS_WIN_TITLE" : "PUZZLE_RESULTS_LOSS_TITLE"));
        if (!win)
        {
            Singleton<AudioManager>.Instance.Events.presentation.levelCompleteFailurePopup.Play();
        }

        // Claiming clears the reward lists of the stored result, so they are read first.
        if (gamestate.Puzzle.HasUnclaimedPuzzleRewards())
        {
            CurrencyDict rewards = new CurrencyDict();
            if (_resultData.collectionRewards != null)
            {
                rewards.AddCurrency(_resultData.collectionRewards);
            }
            if (_resultData.completionBonusRewards != null)
            {
                rewards.AddCurrency(_resultData.completionBonusRewards);
            }

            ShowRewards(rewards);

            gamestate.ExecuteCommand(new CommandApi.ClaimPuzzleResultRewards());
        }
    }

    /// <summary>
    /// Only positive amounts get an item, packed from index 0; more than there are items are left
    /// out.
    /// </summary>
    private void ShowRewards(CurrencyDict rewards)
    {
        int index = 0;
        foreach (KeyValuePair<string, int> reward in rewards)
        {
            if (reward.Value <= 0 || index >= _rewardItems.Length)
                continue;

            _rewardItems[index].SetRewardItemUI(reward.Key, reward.Value);
            _rewardItems[index].gameObject.SetActive(true);
            index++;
        }
    }

    /// <summary>
    /// Back is ignored; the screen is left through Continue.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    public void OnContinueButton()
    {
        Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonClaim.Play();

        if (_resultData != null)
        {
            LootScreen.Show();
        }
        else
        {
            GameMenu<SagaMapScreen>.Show();
        }
    }
}
