using System;
using System.IO;
using System.Linq;
using GameServer;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuTests;
using static PuzzlePlayTests;

/// <summary>
/// The end of a puzzle from the host's boot: a win (the end popup, the moves left turned into
/// specials, the results, the next level open on the map), a loss when the moves or the time run
/// out, and an abandon from the pause menu. Level 9 is won by the swipe (2,4) up (three Red for a
/// goal of 3 Red and a patient of 30 health, 3 moves); level 10 has a 30-second time limit.
/// </summary>
public class PuzzleEndTests : PlayedLevelTests
{
    static PuzzleResultStateData Result => Api.Puzzle.GetPuzzleResultStateData();

    static bool Interactable(int levelNum)
    {
        return Find(SagaMapScreen.Instance, "Levels/Level" + levelNum).GetComponent<Button>().interactable;
    }

    /// <summary>Runs frames until the condition holds; fails after maxFrames.</summary>
    internal static void RunUntil(Func<bool> condition, string what, int maxFrames = 1200)
    {
        for (int i = 0; i < maxFrames && !condition(); i++)
        {
            Frames(1);
        }
        Assert.True(condition(), what);
    }

    /// <summary>Boots to the map with level 9 as the newest open level (8 levels skipped).</summary>
    void BootToLevel9()
    {
        BootToMap(data);
        Tap(SagaMapScreen.Instance, "DebugButton");
        Api.ExecuteCommand(new CommandApi.Debug_SkipLevels(8));
        Tap(DebugScreen.Instance, "CloseButton");
        Assert.True(Interactable(9));
        Assert.False(Interactable(10));
    }

    static void WinLevel9()
    {
        OpenLevel(9);
        SeedBoard(9);
        Swipe(2, 4, 2, 3);
        // The level ends as the board settles, its last candy landed.
        RunUntilIdle();
        Assert.True(Match.gameFinished, "the level is not won");
    }

    [Fact]
    public void AFirstWinShowsTheEndPopupTurnsTheMovesLeftIntoSpecialsShowsTheResultsAndOpensTheNextLevel()
    {
        BootToLevel9();
        int energy = Api.Currency.GetBalance(StaticCurrencies.Energy);
        int regular = Api.Currency.GetBalance(StaticCurrencies.Regular);

        WinLevel9();

        Assert.Equal(PuzzleResultDetailed.FirstWin, Result.puzzleResultDetailed);
        Assert.True(PuzzleMatchManager.instance.unlockedNextLevel);
        Assert.Equal(10, Api.Puzzle.GetNextLevel());
        Assert.Equal(2, Board.currentLimit);

        // The end popup: the two first-win loot boxes as gacha tokens, no OK button; it closes by
        // itself.
        var popup = PuzzleEndPopupScreen.Instance;
        RunUntil(() => popup.isShown, "no end popup");
        Assert.Equal("Patient healed!", Text(popup, "Title"));
        Assert.Equal("Well done, doctor.\nFirst win rewards", Text(popup, "Message"));
        Assert.True(Find(popup, "FirstWinRewards").gameObject.activeSelf);
        Assert.Equal("x2", Text(popup, "FirstWinRewards/Count"));
        Assert.False(Find(popup, "OkButton").gameObject.activeSelf);
        RunUntil(() => !popup.isShown, "the end popup stays", 2 * 60 + 5);

        // Each move left becomes a wrapped candy (the level's award), and they go off.
        RunUntil(() => Board.currentLimit == 0, "the moves left are not awarded");
        Assert.Equal("0", Text(Match, "Hud/MoveCount/Text"));
        Assert.Equal(2, Board.Tiles.Count(t => t != null && t.GetComponent<WrappedCandy>() != null));
        RunUntil(() => Board.Tiles.All(t => t == null || t.GetComponent<WrappedCandy>() == null), "the specials do not go off");

        // The results: the tokens and the bonus of the 2 moves left, claimed at once.
        var results = PuzzleResultsScreen.Instance;
        RunUntil(() => results.isShown, "no results");
        Assert.False(Match.isShown);
        Assert.Equal("Victory", Text(results, "Title"));
        Assert.Equal(new[] { "x2", "x40", "x2" }, Enumerable.Range(1, 3).Select(i => Text(results, "Rewards/Reward" + i + "/Quantity")));
        Assert.Equal(regular + 40, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.Equal(energy, Api.Currency.GetBalance(StaticCurrencies.Energy));

        // Back on the map, level 10 is open.
        Tap(BottomPanelWidget.Instance, "SagaMapButton");
        RunUntil(() => SagaMapScreen.Instance.isShown, "no map");
        Assert.True(Interactable(10));

        // Playing level 9 again and winning is a repeat win: nothing unlocks, no first-win rewards.
        WinLevel9();
        Assert.Equal(PuzzleResultDetailed.RepeatWin, Result.puzzleResultDetailed);
        Assert.False(PuzzleMatchManager.instance.unlockedNextLevel);
        RunUntil(() => popup.isShown, "no end popup");
        Assert.False(Find(popup, "FirstWinRewards").gameObject.activeSelf);
        Assert.Equal("Well done, doctor.", Text(popup, "Message"));
        RunUntil(() => results.isShown, "no results");
        Assert.Equal(10, Api.Puzzle.GetNextLevel());
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void WhenTheMovesRunOutWithoutTheGoalTheLevelIsLost()
    {
        BootToLevel9();
        OpenLevel(9);
        SeedBoard(9);

        // Purple, green, then blue and green lines: the patient is healed, but no Red is collected.
        Swipe(1, 1, 1, 0);
        RunUntilIdle();
        Swipe(2, 1, 2, 2);
        RunUntilIdle();
        Assert.True(Match.Patient.IsFullHealth());
        Assert.False(Match.gameFinished);
        Swipe(6, 4, 7, 4);
        RunUntilIdle();
        Assert.True(Match.gameFinished, "the level does not end");

        Assert.Equal(0, Board.currentLimit);
        Assert.Equal(PuzzleResultDetailed.BlockedLoss, Result.puzzleResultDetailed);
        Assert.False(PuzzleMatchManager.instance.unlockedNextLevel);
        Assert.Equal(9, Api.Puzzle.GetNextLevel());

        var results = PuzzleResultsScreen.Instance;
        RunUntil(() => results.isShown, "no results");
        Assert.False(PuzzleEndPopupScreen.Instance.isShown);
        Assert.Equal("Defeat", Text(results, "Title"));
        Assert.Equal("x1", Text(results, "Rewards/Reward1/Quantity"));
        Assert.False(Find(results, "Rewards/Reward2").gameObject.activeSelf);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void ATimeLimitCountsDownOnTheMoveCounterAndEndsTheLevelWhenItRunsOut()
    {
        // Level 10 opened as the newest level (no longer the last one), so its loss is a blocked loss.
        BootToMap(data);
        Api.ExecuteCommand(new CommandApi.Debug_SkipLevels(9));
        OpenLevel(10);
        SeedBoard(10);

        Assert.Equal("30", Text(Match, "Hud/MoveCount/Text"));
        Frames(60);
        Assert.Equal("29", Text(Match, "Hud/MoveCount/Text"));
        // The pause menu stops the clock.
        Tap(Match, "Hud/PauseButton");
        Frames(2 * 60);
        Tap(SettingsScreen.Instance, "ResumeButton");
        Assert.Equal("29", Text(Match, "Hud/MoveCount/Text"));
        Frames(28 * 60);
        Assert.Equal("1", Text(Match, "Hud/MoveCount/Text"));
        Assert.False(Match.gameFinished);
        Frames(60);
        Assert.Equal("0", Text(Match, "Hud/MoveCount/Text"));
        Assert.True(Match.gameFinished);
        Assert.Equal(PuzzleResultDetailed.BlockedLoss, Result.puzzleResultDetailed);
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results");
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void AbandonInThePauseMenuEndsThePuzzleAtOnce()
    {
        BootToLevel9();
        OpenLevel(9);

        Tap(Match, "Hud/PauseButton");
        Tap(SettingsScreen.Instance, "AbandonButton");

        // Abandon goes to the results in the same tap; a loss waits for its presentation first.
        Assert.True(Match.gameFinished);
        Assert.False(SettingsScreen.Instance.isShown || Match.isShown);
        Assert.True(PuzzleResultsScreen.Instance.isShown);
        Assert.Equal("Defeat", Text(PuzzleResultsScreen.Instance, "Title"));
        Assert.Equal(PuzzleResultDetailed.BlockedLoss, Result.puzzleResultDetailed);
        Assert.Equal(3, Result.remainingMoves);
        Assert.False(PuzzleMatchManager.instance.unlockedNextLevel);
        Frames(60);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
