using System;
using System.Linq;
using GameServer;
using Match3;
using UnityEngine;
using Xunit;
using static MenuTests;
using static PuzzlePlayTests;
using static PuzzleEndTests;

/// <summary>
/// The match screen's tutorial with the tutorial active, from the host's boot: the steps' pointers,
/// focused blocks and tooltips, the moves and game events that advance them, and the end of a game.
/// </summary>
public class TutorialBoardTests : PlayedLevelTests
{
    static MatchGameScreenTutorialView View { get { return Match.GetComponentInChildren<MatchGameScreenTutorialView>(true); } }

    static string Step { get { return Api.Tutorial.GetCurrentSequenceName(); } }

    static bool Shown(string path) { return Find(View, path).gameObject.activeSelf; }

    static bool Focused(int index) { return Board.GetTile(index % 9, index / 9).GetComponent<BoxCollider2D>().enabled; }

    /// <summary>Boots a new player past the map's intro, unlocks the levels, moves the server's
    /// step on to the one named and opens its level, reading the dialogs shown over it.</summary>
    void OpenAtStep(string step, int levelNum)
    {
        BootPastIntro(data, "UnlockAllLevelsButton");
        while (Step != step)
        {
            Api.ExecuteCommand(new CommandApi.AdvanceTutorialStep());
        }
        OpenLevel(levelNum);
        SeedBoard(levelNum);
    }

    static void WinOrLose(string debugButton)
    {
        Tap(Match, "Hud/" + debugButton);
        RunUntil(() => PuzzleResultsScreen.Instance.isShown, "no results");
    }

    internal static void TapSkill(CandyColor doctorColour)
    {
        Match.DoctorsByCandyColors[doctorColour].transform.Find("SkillButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Frames(1);
    }

    [Fact]
    public void TheFirstLevelWaitsForTheShownSwipeAndALossRollsBackToTheKeyStep()
    {
        BootPastIntro(data);
        OpenLevel(1);

        Assert.Equal("MatchBlocksIntro", Step);
        Assert.True(Shown("SwipePointer") && Shown("TutorialTooltip"));
        Assert.Equal("Swipe a block to line up three of the same colour.", Text(View, "TutorialTooltip/Dialog/ChatBubble/Description"));
        Vector2 tile = Board.tilePositions[38];
        // Half a tile below the tile's centre, on its way up (the swipe tween loops one unit up).
        Vector3 pointer = Find(View, "SwipePointer").position;
        Assert.Equal(tile.x, pointer.x);
        Assert.InRange(pointer.y, tile.y - Board.TileHeight * 0.5f, tile.y + Board.TileHeight * 0.5f);
        Assert.True(new[] { 38, 29, 30, 31 }.All(Focused) && !Focused(1) && !Focused(10));

        // A match outside the focused blocks takes no swipe: no move is made, the step waits.
        int moves = Match.MovesLeftCount;
        Swipe(1, 1, 1, 0);
        RunUntilIdle();
        Assert.Equal(moves, Match.MovesLeftCount);
        Assert.Equal("MatchBlocksIntro", Step);

        // The shown swipe: the red at (2, 4) up into the row of reds.
        Swipe(2, 4, 2, 3);
        RunUntilIdle();
        Assert.Equal(moves - 1, Match.MovesLeftCount);
        Assert.Equal("HealPatientIntro", Step);
        Assert.False(Shown("SwipePointer"));
        Assert.True(Focused(1) && Shown("HealPatientIntroHighlight") && Board.tutorialBusy);
        Assert.Equal("Every match heals the patient.", Text(View, "TutorialTooltip/Dialog/ChatBubble/Description"));

        // HealPatientIntro is no key step: a loss, its tooltip unread, goes back to MatchBlocksIntro,
        // to play again on a board that takes the shown swipe.
        WinOrLose("DebugLossButton");
        Assert.Equal("MatchBlocksIntro", Step);
        Tap(BottomPanelWidget.Instance, "SagaMapButton");
        OpenLevel(1);
        Swipe(2, 4, 2, 3);
        RunUntilIdle();
        Assert.Equal("HealPatientIntro", Step);
        Tap(View, "TutorialTooltip/ContinueButton");
        Assert.False(Shown("TutorialTooltip") || Shown("HealPatientIntroHighlight") || Board.tutorialBusy);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void AMoveAdvancesColorBombIntroAndAWinEndsColorBombActivate()
    {
        OpenAtStep("ColorBombIntro", 2);
        TutorialMetaTests.ReadDialog();

        Assert.True(Shown("TutorialTooltip"));
        // Only the taught swap is open: the three in the row (the blue at (4, 3) left) takes no swipe.
        Assert.True(new[] { 39, 30 }.All(Focused) && !Focused(29) && !Focused(31));
        Swipe(4, 3, 3, 3);
        RunUntilIdle();
        Assert.Equal("ColorBombIntro", Step);
        // Five blues in a row: the blue at (3, 4) up between them.
        Swipe(3, 4, 3, 3);
        RunUntilIdle();

        Assert.Equal("ColorBombActivate", Step);
        Assert.IsType<ColorBomb>(TileAt(3, 3));
        Assert.True(Shown("TapPointer") && Focused(30) && !Focused(39));
        // The pointer's finger taps: its two sprites take turns every two seconds.
        var finger = Find(View, "TapPointer").GetComponent<SpriteRenderer>();
        Frames(125);
        Assert.Equal("ui_dia_pointer1", finger.sprite.name);
        Frames(125);
        Assert.Equal("ui_dia_pointer2", finger.sprite.name);
        Swipe(3, 3, 3, 3);
        RunUntilIdle();
        Assert.False(Shown("TapPointer") || Shown("TutorialTooltip"));
        Assert.Equal("ColorBombActivate", Step);

        WinOrLose("DebugWinButton");
        Assert.Equal("PuzzleGoalsIntro", Step);
    }

    [Fact]
    public void OnlyAChargeOfTheTaughtSkillAdvancesSkillChargingAndUsingItLeadsToTheTap()
    {
        OpenAtStep("SkillCharging", 4);

        // The doctors' panel and its tooltip come a second later; until read, the board waits.
        Assert.True(Board.tutorialBusy);
        Frames(70);
        Assert.True(Shown("SkillChargingHighlight") && Shown("TutorialTooltip"));
        Tap(View, "TutorialTooltip/ContinueButton");
        Assert.False(Shown("SkillChargingHighlight") || Board.tutorialBusy);

        // Dr. Ben's Direct skill is not the one taught; Dr. Ada's RowBomb is.
        Match.ChargeDoctor(CandyColor.Green, 12);
        Frames(60);
        Assert.Equal("SkillCharging", Step);
        Match.ChargeDoctor(CandyColor.Blue, 10);
        RunUntil(() => Step == "SkillReady", "no SkillReady");
        Assert.True(Board.tutorialBusy);

        // Tapped before SkillReady's highlight comes a second later: it never comes.
        TapSkill(CandyColor.Blue);
        Frames(70);
        Assert.Equal("SkillActivate", Step);
        Assert.False(Shown("SkillReadyHighlight") || Shown("TutorialTooltip") || Board.tutorialBusy);
        Assert.True(Shown("TapPointer") && Focused(30) && !Focused(31));
        Assert.False(Find(Match, "BoosterOverlay/CancelButton").gameObject.activeSelf);

        // The tap on the shown block uses the skill; the level is still to be won.
        Swipe(3, 3, 3, 3);
        RunUntilIdle();
        Assert.False(Shown("TapPointer"));
        Assert.True(Find(Match, "BoosterOverlay/CancelButton").gameObject.activeSelf && Focused(31));
        WinOrLose("DebugWinButton");
        Assert.Equal("SkillReminder", Step);
    }

    [Fact]
    public void ReadingTheCollectionDialogShowsItsMechanicWithTheExitOfTheFocusedColumn()
    {
        OpenAtStep("CollectionIntro", 6);

        var dialog = TutorialDialogPopupScreen.Instance;
        Assert.Equal("Some items can be collected.", Text(dialog, "Dialog/ChatBubble/Description"));
        Tap(dialog, "ContinueButton");
        Assert.Equal("CollectionMechanic", Step);
        Assert.True(new[] { 4, 13, 22 }.All(Focused) && !Focused(5) && Shown("TutorialTooltip"));
        var exit = Match.GetComponentsInChildren<BottomExit>().Single(e => e.transform.position.x == Board.tilePositions[4].x).GetComponent<Animator>();
        Assert.True(exit.GetBool("Highlight"));

        Tap(View, "TutorialTooltip/ContinueButton");
        Assert.True(Focused(5) && exit.GetBool("Idle"));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void WinningTheLastStepsLevelCompletesTheTutorial()
    {
        int start = AndroidJavaObject.Journal.Length;
        OpenAtStep("VirusMechanic", 13);
        Assert.True(new[] { 40, 30, 31, 32, 22 }.All(Focused) && !Focused(41) && Shown("TutorialTooltip"));

        WinOrLose("DebugWinButton");
        Assert.True(Api.Tutorial.IsTutorialComplete());
        var calls = AnalyticsTests.CallsAfter(start, c => c.Contains("Helios.tutorialComplete(null)"));
        Assert.Contains("Helios.ftueStep(VirusMechanic)", calls);
        Assert.Contains("Helios.tutorialComplete(null)", calls);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
