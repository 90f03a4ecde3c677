using GameServer;
using Xunit;
using static MenuTests;
using static PuzzleEndTests;
using static PuzzlePlayTests;

/// <summary>
/// After a puzzle, from the host's boot through the views' buttons: the results and their rewards,
/// the loot screen's boxes (one gacha token each), the new-doctor popup, Continue and Restart. The
/// match screen's debug buttons end a level as won or lost (a debug win skips the win
/// presentation). Level 1's first win gives two boxes: 100 Regular and Doctor_004, whom a new
/// player does not own.
/// </summary>
public class AfterPuzzleTests : PlayedLevelTests
{
    static LootScreen Loot { get { return LootScreen.Instance; } }

    static int Balance(string currency) { return Api.Currency.GetBalance(currency); }

    static bool Shown(string path) { return Find(Loot, path).gameObject.activeSelf; }

    /// <summary>Ends the open level through the match screen's debug button; the results show.</summary>
    static void EndLevel(string debugButton)
    {
        Tap(Match, "Hud/" + debugButton);
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results");
    }

    [Fact]
    public void AWonFirstPuzzleCreditsItsTokensAndEachLootBoxGrantsItsRewardThenContinueGoesToTheMap()
    {
        BootToMap(data);
        int regular = Balance(StaticCurrencies.Regular);
        OpenLevel(1);
        EndLevel("DebugWinButton");

        // The results: the first win's two tokens and the bonus of 20 moves left, credited at once.
        var results = PuzzleResultsScreen.Instance;
        Assert.Equal("Victory", Text(results, "Title"));
        Assert.Equal("x2", Text(results, "Rewards/Reward1/Quantity"));
        Assert.Equal("x200", Text(results, "Rewards/Reward2/Quantity"));
        Assert.False(Find(results, "Rewards/Reward3").gameObject.activeSelf);
        Assert.Equal(2, Balance(StaticCurrencies.GachaToken));
        Assert.Equal(regular + 200, Balance(StaticCurrencies.Regular));

        Tap(results, "ContinueButton");
        Assert.True(Loot.isShown && Loot.gameObject.activeInHierarchy);
        Assert.False(Shown("ContinueButton") || Shown("RestartButton"));

        // The first box: a token for 100 Regular; an opened box takes no more taps.
        Tap(Loot, "LootBoxes/LootBox1");
        Assert.Equal(1, Balance(StaticCurrencies.GachaToken));
        Assert.Equal(regular + 300, Balance(StaticCurrencies.Regular));
        Assert.True(Shown("LootBoxes/LootBox1/Opened/Reward"));
        Assert.Equal("x100", Text(Loot, "LootBoxes/LootBox1/Opened/Reward/Quantity"));
        Tap(Loot, "LootBoxes/LootBox1");
        Assert.Equal(1, Balance(StaticCurrencies.GachaToken));
        Assert.False(Shown("ContinueButton"));

        // The second: a new doctor, shown in the box and in the new-doctor popup, now owned.
        Assert.DoesNotContain("Doctor_004", Api.Doctors.OwnedDoctors());
        Tap(Loot, "LootBoxes/LootBox2");
        Assert.Equal(0, Balance(StaticCurrencies.GachaToken));
        Assert.Contains("Doctor_004", Api.Doctors.OwnedDoctors());
        Assert.True(Api.Doctors.IsNewDoctor("Doctor_004"));
        Assert.True(Shown("LootBoxes/LootBox2/Opened/Doctor"));
        Assert.False(Shown("LootBoxes/LootBox2/Opened/Reward"));
        string name = GameServerManager.Tuning.doctors.Doctors["Doctor_004"].Name.Replace('\n', ' ');
        Assert.Equal(name, Text(Loot, "LootBoxes/LootBox2/Opened/DoctorName"));
        Assert.True(DoctorUnlockedPopupScreen.Instance.isShown);
        Tap(DoctorUnlockedPopupScreen.Instance, "CloseButton");
        // Closed before its reaction's wait has passed: the reaction plays on the closed popup, no error.
        Frames(70);
        Assert.False(DoctorUnlockedPopupScreen.Instance.isShown || GenericPopupScreen.Instance.isShown);

        // No box is left to open: Continue and, after a win, Restart.
        Assert.True(Shown("ContinueButton") && Shown("RestartButton"));
        Assert.True(Shown("LootBoxes/LootBox3/Closed"));

        Tap(Loot, "ContinueButton");
        Frames(2);
        Assert.True(SagaMapScreen.Instance.isShown && !Loot.isShown);
        Assert.True(Find(SagaMapScreen.Instance, "Levels/Level2").GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.Null(Api.Puzzle.GetPuzzleResultStateData());
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void ARepeatWinNeedsNoOpeningAndRestartOffersTheSameLevel()
    {
        BootToMap(data, "UnlockAllLevelsButton");
        OpenLevel(3);
        EndLevel("DebugWinButton");
        Assert.Equal(PuzzleResultDetailed.RepeatWin, Api.Puzzle.GetPuzzleResultStateData().puzzleResultDetailed);

        // The loot screen's first show, with nothing to open: both buttons at once.
        Tap(PuzzleResultsScreen.Instance, "ContinueButton");
        Assert.True(Loot.isShown);
        Assert.True(Shown("ContinueButton") && Shown("RestartButton"));

        Tap(Loot, "RestartButton");
        var popup = PuzzleSelectPopupScreen.Instance;
        Assert.True(popup.isShown);
        Assert.Equal(3, popup.LevelNum);
        Assert.Equal("Episode 3", Text(popup, "Title"));

        // Play starts the level again.
        Tap(popup, "PlayButton");
        RunUntilIdle();
        Assert.True(Match.isShown && !Match.gameFinished);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void ALostPuzzleOnTheNewestLevelGivesOneLootBoxAndABoxWithoutATokenStaysShut()
    {
        BootToMap(data);
        int currencies = Balance(StaticCurrencies.Regular) + Balance(StaticCurrencies.UpgradeA);
        OpenLevel(1);
        EndLevel("DebugLossButton");

        var results = PuzzleResultsScreen.Instance;
        Assert.Equal(PuzzleResultDetailed.BlockedLoss, Api.Puzzle.GetPuzzleResultStateData().puzzleResultDetailed);
        Assert.Equal("Defeat", Text(results, "Title"));
        Assert.Equal("x1", Text(results, "Rewards/Reward1/Quantity"));
        Assert.False(Find(results, "Rewards/Reward2").gameObject.activeSelf);
        Assert.Equal(1, Balance(StaticCurrencies.GachaToken));

        // The one box: 30 Regular or 3 UpgradeA (the blocked-loss pool); no Restart after a loss.
        Tap(results, "ContinueButton");
        Tap(Loot, "LootBoxes/LootBox1");
        Assert.Equal(0, Balance(StaticCurrencies.GachaToken));
        int gained = Balance(StaticCurrencies.Regular) + Balance(StaticCurrencies.UpgradeA) - currencies;
        Assert.True(gained == 30 || gained == 3, "gained " + gained);
        Assert.True(Shown("ContinueButton"));
        Assert.False(Shown("RestartButton"));

        // Another box without a token: nothing opens; the popup tells what the tokens are for.
        Tap(Loot, "LootBoxes/LootBox2");
        Assert.True(Shown("LootBoxes/LootBox2/Closed"));
        Assert.True(GenericPopupScreen.Instance.isShown);
        Assert.Equal("<sprite name=\"GachaToken\">", Text(GenericPopupScreen.Instance, "Header/Title"));
        Assert.Equal("Each token opens one loot box.", Text(GenericPopupScreen.Instance, "Message"));
        Tap(GenericPopupScreen.Instance, "OkButton");

        Tap(Loot, "ContinueButton");
        Assert.True(SagaMapScreen.Instance.isShown);
        Assert.Equal(1, Api.Puzzle.GetNextLevel());
        Frames(2);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
