using System.Linq;
using GameServer;
using Host;
using UnityEngine;
using Xunit;
using static MenuTests;
using static PuzzleEndTests;
using static PuzzlePlayTests;

/// <summary>
/// The tutorial off the board, with the tutorial active, from the host's boot through the views'
/// buttons: the saga map's intro, the loot screen's two steps after level 1, the doctor upgrade
/// from level 2's puzzle-select popup to the profile's free upgrade and its summary, and the
/// story that a won level queues for the map (the last level's, with the survey popup).
/// </summary>
public class TutorialMetaTests : PlayedLevelTests
{
    static string Step { get { return Api.Tutorial.GetCurrentSequenceName(); } }

    static bool Active(Component root, string path) { return Find(root, path).gameObject.activeSelf; }

    static string Tooltip(Component screen) { return Text(screen, "TutorialView/TutorialTooltip/Dialog/ChatBubble/Description"); }

    /// <summary>Reads the dialog popup to its end; returns the lines read.</summary>
    internal static string[] ReadDialog()
    {
        var dialog = TutorialDialogPopupScreen.Instance;
        var lines = new System.Collections.Generic.List<string>();
        while (dialog.isShown)
        {
            lines.Add(Text(dialog, "Dialog/ChatBubble/Description"));
            Tap(dialog, "ContinueButton");
        }
        return lines.ToArray();
    }

    /// <summary>
    /// Opens the loot boxes until the flow's end (Continue, or the tutorial's next step), closing a
    /// new doctor's popup once its reaction has played.
    /// </summary>
    static void OpenLootBoxes(System.Func<bool> done)
    {
        for (int box = 1; box <= 3 && !done(); box++)
        {
            Tap(LootScreen.Instance, "LootBoxes/LootBox" + box);
            if (DoctorUnlockedPopupScreen.Instance.isShown)
            {
                Frames(70);
                Tap(DoctorUnlockedPopupScreen.Instance, "CloseButton");
                Frames(30);
            }
        }
    }

    /// <summary>Moves the server's step on n steps, as the server tests do.</summary>
    static void AdvanceSteps(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Api.ExecuteCommand(new CommandApi.AdvanceTutorialStep());
        }
    }

    /// <summary>Leaves the map for the hospital and comes back through the bottom panel.</summary>
    static void ReopenMap()
    {
        Tap(BottomPanelWidget.Instance, "HospitalButton");
        Frames(10);
        Tap(BottomPanelWidget.Instance, "SagaMapButton");
        Frames(10);
    }

    [Fact]
    public void ANewPlayerReadsTheMapIntroPlaysLevel1AndTheLootScreenStepsLeadBackToTheMap()
    {
        int journal = AndroidJavaObject.Journal.Length;
        BootTests.Boot(data);
        Frames(2);
        Assert.Equal("Intro", Step);
        Assert.Equal(new[] { "Welcome to the hospital! Patients are waiting.", "Tap the first level on the map to start." }, ReadDialog());
        Assert.Equal("MatchBlocksIntro", Step);

        // Level 1's board waits for the shown swipe, (2,4) up; then a win ends its steps.
        OpenLevel(1);
        Swipe(2, 4, 2, 3);
        RunUntil(() => Step == "HealPatientIntro", "the swipe does not advance the board's step");
        Tap(Match, "Hud/DebugWinButton");
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results");
        Assert.Equal("LootScreenIntro", Step);
        Tap(PuzzleResultsScreen.Instance, "ContinueButton");

        // The intro's tooltip stays until the boxes are opened and the flow buttons would show:
        // then they stay hidden and the next step highlights the opened boxes.
        var loot = LootScreen.Instance;
        Assert.True(Active(loot, "TutorialView/TutorialTooltip"));
        Assert.Equal("Tap a loot box to open it.", Tooltip(loot));
        Tap(loot, "LootBoxes/LootBox1");
        Assert.Equal("LootScreenIntro", Step);
        Assert.True(Active(loot, "TutorialView/TutorialTooltip"));
        OpenLootBoxes(() => Step != "LootScreenIntro");
        Assert.Equal("UpgradeCurrencyIntro", Step);
        Assert.False(Active(loot, "ContinueButton") || Active(loot, "RestartButton"));
        Assert.Equal("Loot boxes hold the currency that upgrades doctors.", Tooltip(loot));
        Assert.True(Active(loot, "LootBoxes/LootBox1/Highlight") && Active(loot, "LootBoxes/LootBox2/Highlight"));
        Assert.False(Active(loot, "LootBoxes/LootBox3/Highlight"));

        // Its OK moves on and opens the map, where the next step waits at level 2's popup.
        Tap(loot, "TutorialView/TutorialTooltip/ContinueButton");
        Assert.False(Active(loot, "TutorialView/TutorialTooltip"));
        Assert.True(SagaMapScreen.Instance.isShown && !loot.isShown);
        Assert.Equal("DoctorUpgradeIntro", Step);
        Frames(2);
        Assert.False(GenericPopupScreen.Instance.isShown);

        var calls = AnalyticsTests.CallsAfter(journal, c => c.Contains("Helios.ftueStep(UpgradeCurrencyIntro)"));
        Assert.Equal(new[] { "Start", "Intro", "MatchBlocksIntro", "HealPatientIntro", "LootScreenIntro", "UpgradeCurrencyIntro" },
            calls.Where(c => c.StartsWith("Helios.ftueStep(")).Select(c => c.Substring(16, c.Length - 17)));
    }

    [Fact]
    public void TheDoctorUpgradeStepsLeadThroughLevel2sPopupToTheProfilesFreeUpgradeAndItsSummary()
    {
        // A returning player at the currency step, no level played since the start: the map moves
        // that step on as soon as it opens.
        BootPastIntro(data);
        AdvanceSteps(3);
        Assert.Equal("UpgradeCurrencyIntro", Step);
        Tap(SagaMapScreen.Instance, "DebugButton");
        Api.ExecuteCommand(new CommandApi.Debug_SkipLevels(1));
        Tap(DebugScreen.Instance, "CloseButton");
        ReopenMap();
        Assert.Equal("DoctorUpgradeIntro", Step);

        // Level 2's popup offers Doctor_001's upgrade, which the player cannot afford, and tells
        // of it.
        Assert.False(Api.Doctors.CanAffordUpgrade("Doctor_001"));
        Tap(SagaMapScreen.Instance, "Levels/Level2");
        var popup = PuzzleSelectPopupScreen.Instance;
        Assert.True(popup.isShown && Active(popup, "Doctors/Doctor1/UpgradeArrow"));
        Assert.Equal(new[] { "I can be upgraded!" }, ReadDialog());

        // Then the doctor's canvas is raised over the darkened overlay, with a tooltip.
        Assert.Equal("DoctorUpgradeTapProfile", Step);
        var doctorCanvas = Find(popup, "Doctors/Doctor1").GetComponent<Canvas>();
        Assert.True(doctorCanvas.overrideSorting);
        Assert.Equal(doctorCanvas.rootCanvas.sortingOrder + 26, doctorCanvas.sortingOrder);
        Assert.True(Find(popup, "TutorialView/DarkenedFocusOverlay").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.Equal("Tap the doctor to see the profile.", Tooltip(popup));

        // Tapping the doctor closes the popup (and the tooltip, which puts the canvas back) and
        // opens the profile, with the upgrade free.
        Tap(popup, "Doctors/Doctor1");
        Assert.False(popup.isShown || Active(popup, "TutorialView/TutorialTooltip"));
        Assert.False(doctorCanvas.overrideSorting || Find(popup, "TutorialView/DarkenedFocusOverlay").GetComponent<UnityEngine.UI.Image>().enabled);
        Assert.False(Active(popup, "Doctors/Doctor1/UpgradeArrow"));
        Assert.Equal("DoctorUpgradeDoUpgrade", Step);
        var profile = DoctorProfilePopupScreen.Instance;
        Assert.True(profile.isShown);
        Assert.True(Active(profile, "Dialog/LevelUp/FreeText") && !Active(profile, "Dialog/LevelUp/Cost"));
        Assert.Equal("This first upgrade is free. Tap Upgrade.", Tooltip(profile));

        // The upgrade spends the token, not the price, and the summary follows 2.5 s later.
        int regular = Api.Currency.GetBalance(StaticCurrencies.Regular);
        Tap(profile, "Dialog/LevelUp/LevelUpButton");
        Assert.Equal(2, Api.Doctors.GetDoctorLevel("Doctor_001"));
        Assert.Equal(0, Api.Currency.GetBalance("DoctorUpgradeToken"));
        Assert.Equal(regular, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.False(Active(profile, "TutorialView/TutorialTooltip"));
        Assert.Equal("DoctorUpgradeSummarize", Step);
        Frames(140);
        Assert.False(TutorialDialogPopupScreen.Instance.isShown);
        RunUntil(() => TutorialDialogPopupScreen.Instance.isShown, "no summary", 20);
        Assert.Equal(new[] { "Upgraded doctors heal more." }, ReadDialog());
        Assert.Equal("ColorBombIntro", Step);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void TheLastLevelsWinQueuesItsStoryForTheMapAndItsSurveyOpensTheLink()
    {
        // The final episode's resolution follows a win of the last level.
        BootPastIntro(data);
        int last = Api.Puzzle.GetMaxLevel();
        Tap(SagaMapScreen.Instance, "DebugButton");
        Api.ExecuteCommand(new CommandApi.Debug_SkipLevels(last - 1));
        Tap(DebugScreen.Instance, "CloseButton");
        OpenLevel(last);
        Tap(Match, "Hud/DebugWinButton");
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results");
        Assert.Equal("Ep100Resolution", Api.Tutorial.GetQueuedSagaMapStorySequence());
        Tap(PuzzleResultsScreen.Instance, "ContinueButton");
        OpenLootBoxes(() => Active(LootScreen.Instance, "ContinueButton"));
        Tap(LootScreen.Instance, "ContinueButton");

        // The map tells the story; once read it is viewed and no longer queued.
        Assert.True(SagaMapScreen.Instance.isShown);
        Assert.Equal(new[] { "Every patient is back on their feet.", "The hospital is calm at last. Thank you, doctor!" }, ReadDialog());
        Assert.Null(Api.Tutorial.GetQueuedSagaMapStorySequence());
        Assert.Null(Api.Tutorial.GetActiveStoryDialog(d => d.LevelNum == last).Item1);

        // The survey popup: OK opens the link and marks the survey clicked.
        var survey = GenericPopupScreen.Instance;
        Assert.True(survey.isShown);
        Assert.Equal("Thanks for playing!", Text(survey, "Header/Title"));
        Assert.Equal("Take the survey", Text(survey, "OkButton/Label"));
        Assert.True(Active(survey, "NoButton"));
        Assert.Equal("Not now", Text(survey, "NoButton/Label"));
        Assert.True(Api.User.ShowSurveyPip());
        Tap(survey, "OkButton");
        Assert.Equal("http://localhost/survey", Application.openedURL);
        Assert.False(Api.User.ShowSurveyPip());
        Assert.False(survey.isShown);

        // The map again: nothing is told twice.
        ReopenMap();
        Assert.True(SagaMapScreen.Instance.isShown);
        Assert.False(TutorialDialogPopupScreen.Instance.isShown || survey.isShown);
    }

    /// <summary>Plays the level from the map: its popup (reading what is told over it), the board,
    /// the moves given, then the board's own swaps to a win, the results and loot, back to the map.</summary>
    static void PlayAndWin(int levelNum, System.Action onBoard = null)
    {
        Tap(SagaMapScreen.Instance, "Levels/Level" + levelNum);
        ReadDialog();
        Tap(PuzzleSelectPopupScreen.Instance, "PlayButton");
        RunUntilIdle();
        SeedBoard(levelNum);
        ReadDialog();
        onBoard?.Invoke();
        PlayUntil(() => false);
        Assert.Equal(PuzzleResultDetailed.FirstWin, Api.Puzzle.GetPuzzleResultStateData().puzzleResultDetailed);
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results", 3000);
        Tap(PuzzleResultsScreen.Instance, "ContinueButton");
        OpenLootBoxes(() => Active(LootScreen.Instance, "ContinueButton") || Step == "UpgradeCurrencyIntro");
        if (Step == "UpgradeCurrencyIntro")
        {
            Tap(LootScreen.Instance, "TutorialView/TutorialTooltip/ContinueButton");
        }
        else
        {
            Tap(LootScreen.Instance, "ContinueButton");
        }
        ReadDialog();
        // No error popup; only the last level's story ends with the survey.
        Assert.Equal(levelNum == Api.Puzzle.GetMaxLevel(), GenericPopupScreen.Instance.isShown);
    }

    /// <summary>Swipes the swap that a player would pick from those the board finds (see Worth), one
    /// by one, until the condition holds or the level ends.</summary>
    static void PlayUntil(System.Func<bool> done, Match3.CandyColor charging = Match3.CandyColor.Null)
    {
        var detector = typeof(Match3.GameBoard).GetField("swapsDetector", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        for (int swaps = 0; swaps < 40 && !done() && !Match.gameFinished; swaps++)
        {
            var swap = ((Match3.GameBoard.SwapsDetector)detector.GetValue(Board)).possibleSwaps.OrderByDescending(s => Worth(s, charging)).First();
            Match3.Tile a = swap.tileA.GetComponent<Match3.Tile>(), b = swap.tileB.GetComponent<Match3.Tile>();
            Swipe(a.x, a.y, b.x, b.y);
            RunUntilIdle();
        }
    }

    /// <summary>What a swap is worth: each candy that it lines up counts, more on an overlay, beside
    /// a block, under a collectable or of the doctor charging; so does a collectable brought down;
    /// then the lower the better. A swap that the board does not take (ice, a block) is worth nothing.</summary>
    static int Worth(Match3.GameBoard.Swap swap, Match3.CandyColor charging)
    {
        Match3.Tile a = swap.tileA.GetComponent<Match3.Tile>(), b = swap.tileB.GetComponent<Match3.Tile>();
        System.Func<int, int, Match3.LevelTile> cell = (x, y) => Board.level.tiles[x + y * Board.level.width];
        System.Func<int, int, bool> block = (x, y) => TileAt(x, y) is Match3.SpecialBlock;
        if (new[] { a, b }.Any(t => t is Match3.SpecialBlock || cell(t.x, t.y) != null && cell(t.x, t.y).elementType == Match3.ElementType.Ice))
        {
            return -1;
        }
        System.Func<int, int, Match3.CandyColor> colour = (x, y) => x == a.x && y == a.y ? ColourAt(b.x, b.y) : x == b.x && y == b.y ? ColourAt(a.x, a.y) : ColourAt(x, y);
        int worth = 0;
        foreach (Match3.Tile t in new[] { a, b })
        {
            foreach (Vector2Int d in new[] { new Vector2Int(1, 0), new Vector2Int(0, 1) }.Where(d => colour(t.x, t.y) != Match3.CandyColor.Null))
            {
                int lo = 0, hi = 0;
                while (colour(t.x + (lo - 1) * d.x, t.y + (lo - 1) * d.y) == colour(t.x, t.y)) lo--;
                while (colour(t.x + (hi + 1) * d.x, t.y + (hi + 1) * d.y) == colour(t.x, t.y)) hi++;
                for (int k = lo; hi - lo >= 2 && k <= hi; k++)
                {
                    int x = t.x + k * d.x, y = t.y + k * d.y;
                    worth += 1 + (colour(x, y) == charging ? 100 : 0) + (cell(x, y).elementType != Match3.ElementType.None ? 10 : 0)
                        + (Enumerable.Range(0, y).Any(above => TileAt(x, above) is Match3.Collectable) ? 3 : 0)
                        + 10 * new[] { block(x - 1, y), block(x + 1, y), block(x, y - 1), block(x, y + 1) }.Count(n => n);
                }
            }
        }
        worth += a is Match3.Collectable && b.y > a.y || b is Match3.Collectable && a.y > b.y ? 10 : 0;
        return worth * 10 + System.Math.Max(a.y, b.y);
    }

    /// <summary>Closes the board's tooltip, shown for the step named.</summary>
    static void Read(string step)
    {
        Assert.Equal(step, Step);
        Tap(Match.GetComponentInChildren<MatchGameScreenTutorialView>(), "TutorialTooltip/ContinueButton");
    }

    /// <summary>Plays until the doctor's skill is charged, which leads to the ready step named; then
    /// taps the skill at once.</summary>
    static void ChargeAndTapSkill(Match3.CandyColor colour, string ready)
    {
        PlayUntil(() => Step == ready, colour);
        Assert.Equal(ready, Step);
        TutorialBoardTests.TapSkill(colour);
    }

    // Every step in play, from the program's start to the tutorial's end, each level from the map
    // played to its win with swipes and skills.
    [Fact]
    public void ANewPlayerIsTakenThroughTheWholeTutorial()
    {
        int journal = AndroidJavaObject.Journal.Length;
        BootPastIntro(data);
        PlayAndWin(1, () => { Swipe(2, 4, 2, 3); RunUntilIdle(); Read("HealPatientIntro"); });
        Assert.Equal("DoctorUpgradeIntro", Step);
        Tap(SagaMapScreen.Instance, "Levels/Level2");
        ReadDialog();
        Tap(PuzzleSelectPopupScreen.Instance, "Doctors/Doctor1");
        Tap(DoctorProfilePopupScreen.Instance, "Dialog/LevelUp/LevelUpButton");
        RunUntil(() => TutorialDialogPopupScreen.Instance.isShown, "no summary", 200);
        ReadDialog();
        Tap(DoctorProfilePopupScreen.Instance, "CloseButton");
        PlayAndWin(2, () => { Swipe(3, 4, 3, 3); RunUntilIdle(); Swipe(3, 3, 3, 3); RunUntilIdle(); Assert.Equal("ColorBombActivate", Step); });
        PlayAndWin(3, () => Read("PuzzleGoalsIntro"));
        PlayAndWin(4, () =>
        {
            Read("SkillIntro");
            Swipe(4, 4, 4, 3);
            RunUntilIdle();
            Frames(70);
            Read("SkillCharging");
            ChargeAndTapSkill(Match3.CandyColor.Blue, "SkillReady");
            Swipe(3, 3, 3, 3);
            RunUntilIdle();
            Assert.Equal("SkillActivate", Step);
        });
        // Level 5's one move: its colour bomb with the orange beside it.
        PlayAndWin(5, () => { Read("SkillReminder"); Swipe(0, 0, 1, 0); RunUntilIdle(); });
        PlayAndWin(6, () => Read("CollectionMechanic"));
        PlayAndWin(7, () => { Assert.Equal("IceMechanic", Step); Swipe(2, 7, 2, 6); RunUntilIdle(); });
        PlayAndWin(8, () => Read("GachaTokenIntro"));
        PlayAndWin(9, () => { Swipe(2, 4, 2, 3); RunUntilIdle(); });
        PlayAndWin(10);
        PlayAndWin(11, () => Read("BandageMechanic"));
        PlayAndWin(12, () =>
        {
            Read("SwitchSkillIntro");
            ChargeAndTapSkill(Match3.CandyColor.Yellow, "SwitchSkillReady");
            Assert.Equal("SwitchSkillActivate", Step);
            Match3.Tile cherry = Board.GetCollectables()[0];
            Swipe(cherry.x, cherry.y, cherry.x + 1, cherry.y);
            RunUntilIdle();
        });
        Assert.Equal("VirusIntro", Step);
        PlayAndWin(13, () => Read("VirusMechanic"));
        Assert.True(Api.Tutorial.IsTutorialComplete());
        var calls = AnalyticsTests.CallsAfter(journal, c => c.Any(call => call.EndsWith("tutorialComplete(null)")));
        // Every step was taken, in order, and then the completion was reported; a step that an
        // earlier test left in the SDK worker's queue may come before this walk's start.
        var steps = calls.Where(c => c.StartsWith("Helios.ftueStep(")).Select(c => c.Substring(16, c.Length - 17)).ToList();
        Assert.Equal(new[] { "Start" }.Concat(System.Enum.GetNames(typeof(TutorialStep)).Where(n => n != "Complete")),
            steps.Skip(steps.LastIndexOf("Start")));
        Assert.Contains(calls, c => c.EndsWith("tutorialComplete(null)"));
    }
}
