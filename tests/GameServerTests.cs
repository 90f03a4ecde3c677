using System;
using System.Linq;
using GameServer;
using Match3;
using Newtonsoft.Json;
using Xunit;
using static ServerHelper;

public class NewGameStateTests
{
    [Fact]
    public void NewPlayerStartsWithTuningCurrencyEnergyStarterDoctorsAndTutorial()
    {
        NewPlayer(out var gs);

        Assert.StartsWith("Player_", gs.User.Id);
        Assert.Equal(500, gs.Currency.balance["Regular"]);
        Assert.Equal(1, gs.Currency.balance["DoctorUpgradeToken"]);
        Assert.Equal(5, gs.Currency.balance["Energy"]);
        Assert.Equal(new[] { "Doctor_001", "Doctor_002", "Doctor_003" }, gs.Doctors.Owned.Keys.OrderBy(k => k));
        var deck = gs.Doctors.Decks[gs.Doctors.ActiveDeck];
        Assert.Equal("Doctor_001", deck[CandyColor.Blue]);
        Assert.Equal("Doctor_002", deck[CandyColor.Green]);
        Assert.Equal("Doctor_003", deck[CandyColor.Red]);
        Assert.Empty(gs.Doctors.NewDoctors);
        Assert.Equal(TutorialStep.Intro, gs.Tutorial.Step);
        Assert.True(TutorialFunctions.Create(gs, ServerHelper.Tuning).IsTutorialActive());
    }

    [Fact]
    public void NewPlayerCanOpenACrateAndPlayAMatch()
    {
        var commands = NewPlayer(out var gs);

        commands.Execute(new CommandApi.AddFreeCrate());
        var crate = commands.Execute(new CommandApi.OpenFreeCrate());
        // 500 start plus 50 from the crate gives 550.
        Assert.Equal(50, crate.currency["Regular"]);
        Assert.Equal(550, gs.Currency.balance["Regular"]);

        commands.Execute(new CommandApi.StartMatch("bot", "m1", "Weekly", new CurrencyDict()));
        var match = commands.Execute(new CommandApi.EndMatch(new double[] { 2, 1 }));
        Assert.Equal(3, match.currency["Trophy"]);
        Assert.Equal(1, gs.MatchResult.result.Wins);
        // After one win giving 3 trophies, the highest count reached is 3.
        Assert.Equal(3, TrophyFunctions.Create(gs, ServerHelper.Tuning).GetMaxTrophyCount());
    }
}

public class PuzzleTests
{
    [Fact]
    public void FirstWinTakesTheCostUnlocksTheNextLevelAndKeepsTheRewards()
    {
        var commands = NewPlayer(out var gs);

        commands.Execute(new CommandApi.StartPuzzle(1));
        // Starting a level costs one energy: 5 goes to 4.
        Assert.Equal(4, gs.Currency.balance["Energy"]);
        Assert.Equal(3, gs.Puzzle.puzzleInput.doctorIds.Count);

        bool firstWin = commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict("Regular", 20), 3));
        // The puzzle has already ended, so a second end is refused.
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 3)));

        Assert.True(firstWin);
        Assert.Equal(2, gs.Puzzle.unlockedLevel);
        // A first win gives the energy back: 4 goes to 5.
        Assert.Equal(5, gs.Currency.balance["Energy"]);
        var result = PuzzleFunctions.Create(gs, ServerHelper.Tuning).GetPuzzleResultStateData();
        Assert.Equal(PuzzleResultDetailed.FirstWin, result.puzzleResultDetailed);
        Assert.Equal(2, result.collectionRewards["GachaToken"]);
        Assert.Equal(30, result.completionBonusRewards["Regular"]);
        // Two openings, one for each of the 2 collection tokens.
        Assert.Equal(2, PuzzleFunctions.Create(gs, ServerHelper.Tuning).GetRequiredLootBoxOpenings());

        commands.Execute(new CommandApi.ClaimPuzzleResultRewards());
        // Claiming adds the 20 reported with the win and the 30 completion bonus: 500 + 20 + 30 =
        // 550.
        Assert.Equal(550, gs.Currency.balance["Regular"]);
        Assert.Equal(2, gs.Currency.balance["GachaToken"]);
        Assert.False(PuzzleFunctions.Create(gs, ServerHelper.Tuning).HasUnclaimedPuzzleRewards());
    }

    [Fact]
    public void LossesAndRepeatWinsAreTold()
    {
        var commands = NewPlayer(out var gs);

        commands.Execute(new CommandApi.StartPuzzle(1));
        // A loss returns false and keeps the level locked. The energy spent stays spent, but it
        // still gives 1 token and one loot reward.
        Assert.False(commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Loss, new CurrencyDict(), 0)));
        Assert.Equal(PuzzleResultDetailed.BlockedLoss, gs.Puzzle.puzzleResult.puzzleResultDetailed);
        Assert.Equal(1, gs.Puzzle.unlockedLevel);
        Assert.Equal(4, gs.Currency.balance["Energy"]);
        Assert.Equal(1, gs.Puzzle.puzzleResult.collectionRewards["GachaToken"]);
        Assert.Single(gs.Puzzle.puzzleResult.lootRewards);

        commands.Execute(new CommandApi.StartPuzzle(1));
        commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 0));
        commands.Execute(new CommandApi.StartPuzzle(1));
        Assert.False(commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 0)));
        Assert.Equal(PuzzleResultDetailed.RepeatWin, gs.Puzzle.puzzleResult.puzzleResultDetailed);
        // Repeat wins bring no loot.
        Assert.Null(gs.Puzzle.puzzleResult.lootRewards);
        commands.Execute(new CommandApi.StartPuzzle(1));
        commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Loss, new CurrencyDict(), 0));
        Assert.Equal(PuzzleResultDetailed.RepeatLoss, gs.Puzzle.puzzleResult.puzzleResultDetailed);
    }
}

public class LootTests
{
    static CommandSystem WinFirstLevel(out GameStateData gs)
    {
        var commands = NewPlayer(out gs);
        commands.Execute(new CommandApi.StartPuzzle(1));
        commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 0));
        return commands;
    }

    [Fact]
    public void LootBoxesOpenForTokensAndGrantCurrencyAndDoctors()
    {
        var commands = WinFirstLevel(out var gs);
        commands.Execute(new CommandApi.ClaimPuzzleResultRewards());

        // Each free opening spends one token: 2, then 1, then 0.
        var first = commands.Execute(new CommandApi.OpenNextLootBox());
        Assert.Equal(100, first.Currency["Regular"]);
        Assert.Equal(600, gs.Currency.balance["Regular"]);
        Assert.Equal(1, gs.Currency.balance["GachaToken"]);

        commands.Execute(new CommandApi.OpenNextLootBox());
        Assert.Equal(0, gs.Currency.balance["GachaToken"]);
        Assert.Equal("Doctor_004", gs.Doctors.Decks[0][CandyColor.Yellow]);
        Assert.True(DoctorFunctions.Create(gs, ServerHelper.Tuning).IsNewDoctor("Doctor_004"));
        commands.Execute(new CommandApi.ViewedNewDoctor("Doctor_004"));
        Assert.Empty(gs.Doctors.NewDoctors);

        // No tokens are left, so a third free opening is refused unless it is paid in Regular.
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.OpenNextLootBox()));

        var paid = commands.Execute(new CommandApi.OpenNextLootBox(useRegularCurrency: true));
        Assert.NotNull(paid);
        // The paid box's price and contents aren't fixed here, so only a lower bound is checked.
        Assert.True(gs.Currency.balance["Regular"] >= 550);

        commands.Execute(new CommandApi.ClaimLootRewards());
        // Claiming the loot ends the puzzle: both its result and its input are cleared.
        Assert.Null(gs.Puzzle.puzzleResult);
        Assert.Null(gs.Puzzle.puzzleInput);
    }

    [Fact]
    public void ClaimingLootGrantsTheUnopenedBoxes()
    {
        var commands = WinFirstLevel(out var gs);

        // Claiming without opening grants what the two boxes would have given: the same 600
        // Regular and Doctor_004 as in the test above.
        commands.Execute(new CommandApi.ClaimLootRewards());

        Assert.Equal(600, gs.Currency.balance["Regular"]);
        Assert.True(gs.Doctors.Owned.ContainsKey("Doctor_004"));
    }

    [Fact]
    public void LootDrawsFollowSubPools()
    {
        var commands = NewPlayer(out var gs);
        var items = Enumerable.Range(0, 40).SelectMany(i => commands.Execute(new CommandApi.DoLootDraw("Common"))).ToList();

        // 40 draws giving 40 items means each draw yields exactly one item.
        Assert.Equal(40, items.Count);
        Assert.All(items, item => Assert.True(item.Currency != null || item.Doctors != null));
        Assert.Contains(items, item => item.Doctors != null);
    }
}

public class DoctorTests
{
    [Fact]
    public void EquipReplacesTheDoctorOfThatColour()
    {
        var commands = NewPlayer(out var gs);
        commands.Execute(new CommandApi.Debug_GrantAllDoctors());

        commands.Execute(new CommandApi.EquipDoctor("Doctor_007"));

        // Doctor_007 takes the blue slot, so it replaces Doctor_001.
        Assert.Equal("Doctor_007", gs.Doctors.Decks[0][CandyColor.Blue]);
        Assert.True(DoctorFunctions.Create(gs, ServerHelper.Tuning).IsInActiveDeck("Doctor_007"));
        Assert.False(DoctorFunctions.Create(gs, ServerHelper.Tuning).IsInActiveDeck("Doctor_001"));
    }

    [Fact]
    public void LevelUpSpendsDuplicatesAndCurrencyOrIsRefused()
    {
        var commands = NewPlayer(out var gs);
        // A new player has no duplicates, so the level-up is refused.
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_001")));

        commands.Execute(new CommandApi.Debug_GrantAllDoctors());
        var result = commands.Execute(new CommandApi.LevelUpDoctor("Doctor_001"));

        Assert.Equal(2, result.NewDoctorLevel);
        Assert.Equal(0, gs.Doctors.Owned["Doctor_001"].Duplicates);
        // 500 - 50 = 450 Regular.
        Assert.Equal(450, gs.Currency.balance["Regular"]);
        Assert.Equal(10, gs.Currency.balance["UpgradeA"]);
        Assert.Equal(12, DoctorFunctions.Create(gs, ServerHelper.Tuning).GetHealingPower("Doctor_001"));

        // Brings Regular to 0, so the next level-up can't be afforded.
        commands.Execute(new CommandApi.Debug_AddCurrency("Regular", -450));
        Assert.False(DoctorFunctions.Create(gs, ServerHelper.Tuning).CanAffordCurrencyForUpgrade("Doctor_002"));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_002")));
        Assert.Equal(1, gs.Doctors.Owned["Doctor_002"].DoctorLevel);
    }

    [Fact]
    public void LevelUpConvertsMissingCurrencyToRegular()
    {
        var commands = NewPlayer(out var gs);
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_002", RegularConversion: true)));
        Assert.Equal(1, gs.Doctors.Owned["Doctor_002"].DoctorLevel);
        commands.Execute(new CommandApi.Debug_GrantAllDoctors());
        // Takes UpgradeA to 0 after the grant, so only the conversion can pay for it.
        commands.Execute(new CommandApi.Debug_AddCurrency("UpgradeA", -16));

        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_002")));
        commands.Execute(new CommandApi.LevelUpDoctor("Doctor_002", RegularConversion: true));

        Assert.Equal(2, gs.Doctors.Owned["Doctor_002"].DoctorLevel);
        Assert.Equal(0, gs.Currency.balance["UpgradeA"]);
        // 50 for the level-up and 30 as the Regular price of the missing UpgradeA.
        Assert.Equal(500 - 50 - 30, gs.Currency.balance["Regular"]);
    }

    [Fact]
    public void TheUpgradeTokenPaysForOneLevelWithoutDuplicates()
    {
        var commands = NewPlayer(out var gs);

        // The token pays the whole level. The duplicate and the Regular balance are untouched.
        commands.Execute(new CommandApi.LevelUpDoctor("Doctor_003", UseDoctorUpgradeToken: true));

        Assert.Equal(2, gs.Doctors.Owned["Doctor_003"].DoctorLevel);
        Assert.Equal(1, gs.Doctors.Owned["Doctor_003"].Duplicates);
        Assert.Equal(0, gs.Currency.balance["DoctorUpgradeToken"]);
        Assert.Equal(500, gs.Currency.balance["Regular"]);
        // The only token is spent, so a second use is refused.
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_003", UseDoctorUpgradeToken: true)));
    }
}

public class CurrencyAndEnergyTests
{
    [Fact]
    public void ConversionRoundsUpToTensAndCanAffordChecksEveryCurrency()
    {
        NewPlayer(out var gs);
        var currency = CurrencyFunctions.Create(gs, ServerHelper.Tuning);

        // Each conversion rounds up to a multiple of ten. Energy can't be converted, which gives
        // -1.
        Assert.Equal(20, currency.GetConvertedRegularCurrencyAmount("UpgradeA", 3));
        Assert.Equal(60, currency.GetConvertedRegularCurrencyAmount("UpgradeB", 3));
        Assert.Equal(-1, currency.GetConvertedRegularCurrencyAmount("Energy", 1));

        Assert.True(currency.CanAfford(new CurrencyDict()));
        Assert.True(currency.CanAfford(new CurrencyDict("Regular", 500)));
        Assert.False(currency.CanAfford(new CurrencyDict("Regular", 501)));
        var mixed = new CurrencyDict("Regular", 10);
        mixed.Add("UpgradeB", 6);
        // 10 Regular is affordable, but the UpgradeB part is not, so the whole check fails.
        Assert.False(currency.CanAfford(mixed));
        Assert.False(currency.CanAfford("Unknown", 1));
    }

    [Fact]
    public void EnergyRefillsByElapsedTime()
    {
        var start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        GameStateData gs;
        CommandSystem commands;
        using (new ServerTime.FreezeGun(start))
        {
            commands = NewPlayer(out gs);
            commands.Execute(new CommandApi.StartPuzzle(1));
            commands.Execute(new CommandApi.StartPuzzle(1));
        }
        // Two starts: 5 - 2 = 3. The next energy comes 10 minutes after the start time.
        Assert.Equal(3, gs.Currency.balance["Energy"]);
        Assert.Equal(start.AddMinutes(10), EnergyFunctions.Create(gs, ServerHelper.Tuning).GetNextEnergyTime());

        using (new ServerTime.FreezeGun(start.AddMinutes(10).AddSeconds(-5)))
        {
            // At 9:55, no refill is due yet, so claiming one is refused.
            Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.SetEnergyCount(1)));
        }
        using (new ServerTime.FreezeGun(start.AddMinutes(25)))
        {
            // At 25 minutes, two refills are due (at 10 and 20). The claimed count must match: 1
            // is refused and 2 is taken, giving 3 + 2 = 5.
            Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.SetEnergyCount(1)));
            commands.Execute(new CommandApi.SetEnergyCount(2));
        }
        Assert.Equal(5, gs.Currency.balance["Energy"]);
        // The timer restarts from the claim: 25 + 10 = 35 minutes.
        Assert.Equal(start.AddMinutes(35), EnergyFunctions.Create(gs, ServerHelper.Tuning).GetNextEnergyTime());

        using (new ServerTime.FreezeGun(start.AddMinutes(55)))
        {
            commands.Execute(new CommandApi.SetEnergyCount(3));
        }
        // Already at 5, the balance stays 5 even though the claim of 3 is accepted.
        Assert.Equal(5, gs.Currency.balance["Energy"]);
    }
}

public class ProfileAndTutorialTests
{
    [Fact]
    public void NameIsCutTo24AndTheSurveyPipShowsAfterTheLastLevelUntilClicked()
    {
        var commands = NewPlayer(out var gs);
        var user = UserFunctions.Create(gs);

        var result = commands.Execute(new CommandApi.UpdatePlayerName("Doctor Who Has A Very Long Name"));
        // Cut to the first 24 characters.
        Assert.Equal("Doctor Who Has A Very Lo", result.name);
        Assert.Equal(result.name, user.GetName());
        Assert.True(user.HasChangedName());

        Assert.False(user.ShowSurveyPip());
        // Levels up to 9 skipped. Only the win on level 10 shows the pip.
        commands.Execute(new CommandApi.Debug_SkipLevels(9));
        Assert.False(user.ShowSurveyPip());
        commands.Execute(new CommandApi.StartPuzzle(10));
        commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 0));
        Assert.True(user.ShowSurveyPip());
        commands.Execute(new CommandApi.SurveyClicked());
        Assert.False(user.ShowSurveyPip());
    }

    [Fact]
    public void TutorialAdvancesRollsBackToTheKeyStepAndCompletes()
    {
        var commands = NewPlayer(out var gs);
        var tutorial = TutorialFunctions.Create(gs, ServerHelper.Tuning);

        // At Intro there is no earlier key step, so the step does not change.
        commands.Execute(new CommandApi.SetTutorialSequenceLastKeyStep());
        Assert.Equal(TutorialStep.Intro, gs.Tutorial.Step);

        for (int i = 0; i < 4; i++) { commands.Execute(new CommandApi.AdvanceTutorialStep()); }
        Assert.Equal("UpgradeCurrencyIntro", tutorial.GetCurrentSequenceName());
        Assert.Equal("LootScreen", tutorial.GetCurrentSequenceScreen());
        Assert.Equal(1, tutorial.GetCurrentSequenceLevelNum());
        Assert.False(tutorial.IsCurrentStepKey());

        // Rolls back to the key step of the current sequence.
        commands.Execute(new CommandApi.SetTutorialSequenceLastKeyStep());
        Assert.Equal(TutorialStep.LootScreenIntro, tutorial.GetCurrentSequenceStep());
        Assert.NotEmpty(tutorial.GetTilePositionsToFocus("MatchBlocksIntro"));

        // Ends only if advancing reaches Complete. Every step on the way must have dialogs.
        while (gs.Tutorial.Step != TutorialStep.Complete)
        {
            Assert.NotEmpty(tutorial.GetCurrentSequenceDialogs());
            commands.Execute(new CommandApi.AdvanceTutorialStep());
        }
        Assert.True(tutorial.IsTutorialComplete());
        Assert.False(tutorial.IsTutorialActive());
        Assert.Null(tutorial.GetCurrentSequenceName());
    }

    [Fact]
    public void StorySequencesShowUntilViewedAndQueueForTheSagaMap()
    {
        var commands = NewPlayer(out var gs);
        var tutorial = TutorialFunctions.Create(gs, ServerHelper.Tuning);
        TutorialFunctions.StoryTriggerCondition onSagaMapLevel3 = d => d.LevelNum == 3 && d.Screen == "SagaMapScreen";

        var (story, dialog) = tutorial.GetActiveStoryDialog(onSagaMapLevel3);
        Assert.Equal("Story_Level3", story);
        Assert.NotEmpty(dialog.DialogDescriptions);

        commands.Execute(new CommandApi.SetQueuedSagaMapStorySequence(story));
        Assert.Equal(story, tutorial.GetQueuedSagaMapStorySequence());
        commands.Execute(new CommandApi.MarkStorySequenceViewed(story));
        // Null clears the queued sequence.
        commands.Execute(new CommandApi.SetQueuedSagaMapStorySequence(null));

        Assert.Null(tutorial.GetActiveStoryDialog(onSagaMapLevel3).Item1);
        Assert.Null(tutorial.GetQueuedSagaMapStorySequence());
    }
}

public class CommandErrorTests
{
    [Fact]
    public void CommandsRefuseWhatIsNotOwnedOrAffordable()
    {
        var commands = NewPlayer(out var gs);

        // None of these are owned, new, started or pending for a new player, so each command is
        // refused.
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.EquipDoctor("Doctor_006")));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.LevelUpDoctor("Doctor_006")));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.ViewedNewDoctor("Doctor_001")));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict(), 0)));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.ClaimPuzzleResultRewards()));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.ClaimLootRewards()));

        // Five starts use all 5 energy. The sixth is refused, and the balance stays at 0 rather
        // than going negative.
        for (int i = 0; i < 5; i++) { commands.Execute(new CommandApi.StartPuzzle(1)); }
        Assert.False(PuzzleFunctions.Create(gs, ServerHelper.Tuning).GetCanAfford(1));
        Assert.Throws<InvalidCommandException>(() => commands.Execute(new CommandApi.StartPuzzle(1)));
        Assert.Equal(0, gs.Currency.balance["Energy"]);
    }
}

public class SaveLoadTests
{
    [Fact]
    public void AGameStateSavedAndLoadedWithTheSerializerSettingsIsTheSame()
    {
        var commands = NewPlayer(out var gs);
        commands.Execute(new CommandApi.StartPuzzle(1));
        commands.Execute(new CommandApi.EndPuzzle(PuzzleResult.Win, new CurrencyDict("Regular", 5), 2));
        commands.Execute(new CommandApi.AdvanceTutorialStep());
        commands.Execute(new CommandApi.MarkStorySequenceViewed("Story_Level2"));

        string saved = JsonConvert.SerializeObject(gs, SerializerSettings.WriterSettings);
        var loaded = JsonConvert.DeserializeObject<GameStateData>(saved, SerializerSettings.ReaderSettings);

        // A save-load-save round trip must give identical JSON.
        Assert.Equal(saved, JsonConvert.SerializeObject(loaded, SerializerSettings.WriterSettings));
        Assert.Equal(2, loaded.Puzzle.unlockedLevel);
        Assert.Equal("Doctor_001", loaded.Doctors.Decks[0][CandyColor.Blue]);
        // Two loot rewards, from the first win, survive the round trip.
        Assert.Equal(2, loaded.Puzzle.puzzleResult.lootRewards.Count);
        Assert.Equal(EnergyFunctions.Create(gs, ServerHelper.Tuning).GetNextEnergyTime(), EnergyFunctions.Create(loaded, ServerHelper.Tuning).GetNextEnergyTime());

        var reloaded = new CommandSystem(loaded, CommandContext.Create(3, ServerHelper.Tuning));
        // The loaded state can still be claimed, which grants Doctor_004.
        reloaded.Execute(new CommandApi.ClaimPuzzleResultRewards());
        reloaded.Execute(new CommandApi.ClaimLootRewards());
        Assert.True(loaded.Doctors.Owned.ContainsKey("Doctor_004"));
    }
}
