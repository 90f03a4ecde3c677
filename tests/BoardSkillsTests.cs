using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using Host;
using Match3;
using MenuSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuTests;
using static PuzzlePlayTests;

/// <summary>
/// The doctors' skills on the board (charged by matches of their colour or by the debug screen,
/// then used through their buttons as boosters), the idle suggestion, and the reshuffle of a
/// board that has no move left.
/// </summary>
public class BoardSkillsTests : PlayedLevelTests
{
    /// <summary>Boots to the map with every level unlocked and the given doctors in the deck.</summary>
    void BootWithDeck(params string[] doctorIds)
    {
        BootToMap(data, "UnlockAllLevelsButton", "GrantAllDoctorsButton");
        foreach (string doctorId in doctorIds)
        {
            Api.ExecuteCommand(new CommandApi.EquipDoctor(doctorId));
        }
    }

    /// <summary>Opens the level, reads its story if it has one, and seeds the board.</summary>
    static void Play(int levelNum, int seed)
    {
        OpenLevel(levelNum);
        while (TutorialDialogPopupScreen.Instance.isShown)
        {
            Tap(TutorialDialogPopupScreen.Instance, "ContinueButton");
        }
        SeedBoard(seed);
    }

    /// <summary>The debug screen's button, opened by the match's Hud: fills every deck doctor's skill.</summary>
    static void ChargeAllSkills()
    {
        Tap(Match, "Hud/DebugButton");
        Tap(DebugScreen.Instance, "ChargeSkillsButton");
        Tap(DebugScreen.Instance, "CloseButton");
        Frames(40);
    }

    static Transform SkillButton(CandyColor doctorColour)
    {
        return Match.DoctorsByCandyColors[doctorColour].transform.Find("SkillButton");
    }

    static float Charge(CandyColor doctorColour)
    {
        return SkillButton(doctorColour).Find("ProgressBar/Fill").GetComponent<Image>().fillAmount;
    }

    static void TapSkill(CandyColor doctorColour)
    {
        SkillButton(doctorColour).GetComponent<Button>().onClick.Invoke();
        Frames(1);
    }

    /// <summary>A tap on the tile at (x, y): press and release there.</summary>
    static void TapTile(int x, int y)
    {
        Swipe(x, y, x, y);
    }

    static float Overlay { get { return Find(Match, "BoosterOverlay").GetComponent<CanvasGroup>().alpha; } }

    /// <summary>
    /// Runs the use of a skill and checks that every candy of the area, found before, was
    /// collected (a cascade may collect more).
    /// </summary>
    static void AssertClears(int x1, int y1, int x2, int y2, Action use)
    {
        var area = new List<CandyColor>();
        for (int y = y1; y <= y2; y++)
        {
            for (int x = x1; x <= x2; x++)
            {
                area.Add(ColourAt(x, y));
            }
        }
        var before = new Dictionary<CandyColor, int>(Board.gameState.collectedCandies);
        use();
        Assert.All(area.GroupBy(c => c), g => Assert.True(Board.gameState.collectedCandies[g.Key] - before[g.Key] >= g.Count(), g.Key + " not collected"));
    }

    /// <summary>Uses the doctor's charged skill: its button, then a tap on the tile.</summary>
    static void UseSkillOn(CandyColor doctorColour, int x, int y)
    {
        TapSkill(doctorColour);
        TapTile(x, y);
        RunUntilIdle();
        Frames(240);
    }

    [Fact]
    public void ASkillChargesFromMatchesAndEachKindActsOnTheBoard()
    {
        BootWithDeck();
        Play(2, 7);
        int moves = Board.currentLimit;
        Color frame = SkillButton(CandyColor.Blue).GetComponent<Image>().color; // the preview bar: its colour at 40%
        Assert.Equal(new Color(frame.r, frame.g, frame.b, 0.4f), SkillButton(CandyColor.Blue).Find("ProgressBar/Preview").GetComponent<Image>().color);

        // Three Blue in a row charge the Blue doctor by three of its cost of ten; a bar that is
        // not full keeps the button from entering booster mode.
        Swipe(5, 1, 5, 0);
        RunUntilIdle();
        Frames(300);
        Assert.Equal(0.3f, Charge(CandyColor.Blue), 3);
        TapSkill(CandyColor.Blue);
        Frames(30);
        Assert.Equal(0f, Overlay);

        // The debug screen fills every skill; Direct heals at once: the doctor's power times the
        // skill's value, with no overlay, and the bar drains.
        ChargeAllSkills();
        Assert.True(Match.DoctorsByCandyColors.Keys.All(c => Charge(c) == 1f));
        int health = Match.Patient.Health;
        TapSkill(CandyColor.Green);
        Frames(240);
        Assert.Equal(health + 10 * 3, Match.Patient.Health);
        Assert.Equal(0f, Charge(CandyColor.Green));
        Assert.Equal(0f, Overlay);

        // Bomb: the overlay tells the skill; the tap blows up the tile and the eight around it,
        // the board refills, the charge is spent, booster mode ends, no move is paid.
        TapSkill(CandyColor.Red);
        Frames(30);
        Assert.Equal(1f, Overlay);
        Assert.Equal("Blow up the tiles around one tile.", Text(Match, "BoosterOverlay/SkillInfo/Text"));
        AssertClears(5, 5, 7, 7, () =>
        {
            TapTile(6, 6);
            RunUntilIdle();
            Frames(240);
        });
        // The charge is spent; the blast's own Red candies charge it anew.
        Assert.InRange(Charge(CandyColor.Red), 0f, 0.9f);
        Assert.Equal(0f, Overlay);

        // Row and column bombs clear a whole row and a whole column.
        AssertClears(0, 7, 8, 7, () => UseSkillOn(CandyColor.Blue, 2, 7));
        AssertClears(8, 0, 8, 8, () => UseSkillOn(CandyColor.Purple, 8, 2));

        // Switch swaps two neighbours that make no line.
        GameObject a = Board.GetTile(0, 8), b = Board.GetTile(1, 8);
        TapSkill(CandyColor.Yellow);
        Swipe(0, 8, 1, 8);
        RunUntilIdle();
        Frames(60);
        Assert.Equal(new[] { b, a }, new[] { Board.GetTile(0, 8), Board.GetTile(1, 8) });
        Assert.Equal(0f, Charge(CandyColor.Yellow));

        Assert.True(Board.Tiles.All(t => t != null));
        Assert.Equal(moves - 1, Board.currentLimit);
        Assert.False(Match.gameFinished || GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void AfterASkillOnATileADragFromBesideTheBoardSwapsNothing()
    {
        BootWithDeck();
        Play(2, 7);
        ChargeAllSkills();
        GameObject bombed = Board.GetTile(6, 6);
        UseSkillOn(CandyColor.Red, 6, 6);
        int moves = Board.currentLimit;

        // The refill put the bombed red's pooled object back at (6, 2), over a yellow that the
        // swap would line up with two reds. A press beside the board picks no tile, so the drag
        // onto that yellow swaps nothing.
        Assert.Same(bombed, Board.GetTile(6, 2));
        Input.mousePosition = Find(Match, "GameBoard/Camera").GetComponent<Camera>().WorldToScreenPoint(new Vector3(Board.tilePositions[0].x - 2, Board.tilePositions[0].y));
        Input.mouseButtons[0] = Input.mouseButtonsDown[0] = true;
        Player.Frame();
        Input.mouseButtonsDown[0] = false;
        PointerFrame(6, 3, false, false);
        PointerFrame(6, 3, false, true);
        RunUntilIdle();
        Assert.Same(bombed, Board.GetTile(6, 2));
        Assert.Equal(moves, Board.currentLimit);
    }

    [Fact]
    public void InASecondGameOneTapEntersBoosterModeOnceAndTheColourBombAndLollipopAct()
    {
        // Level 5 is played twice; the second game's buttons were initialized twice.
        BootWithDeck("Doctor_007", "Doctor_006");
        Play(5, 3);
        Play(5, 3);
        int activated = 0;
        EventManager.AddListener<SkillActivatedEvent>((e, target) => activated++);
        ChargeAllSkills();

        // Colour bomb (Dr. Finn, Green): one tap, one booster mode. The level's colour bomb
        // is no candy, so it is no target: a tap on it leaves the board and booster mode as
        // they are.
        TapSkill(CandyColor.Green);
        Assert.Equal(1, activated);
        Assert.Equal(1f, Overlay);
        GameObject colourBomb = Board.GetTile(0, 0);
        TapTile(0, 0);
        Assert.True(Board.CanHandleInput);
        Assert.Equal(1f, Overlay);
        Assert.Same(colourBomb, Board.GetTile(0, 0));

        // On a Blue candy it makes a Green colour bomb that takes both Green candies.
        TapTile(2, 0);
        RunUntilIdle();
        Frames(240);
        Assert.Equal(2, Board.gameState.collectedCandies[CandyColor.Green]);
        Assert.DoesNotContain(CandyColor.Green, Enumerable.Range(0, 10).Select(i => ColourAt(i % 5, i / 5)));
        Assert.Equal(0f, Overlay);

        // Lollipop (Dr. Gus, Blue) smashes the one tile.
        AssertClears(3, 0, 3, 0, () => UseSkillOn(CandyColor.Blue, 3, 0));
        Assert.Equal(2, activated);
        Assert.Equal(10, Board.currentLimit);
        Assert.False(Match.gameFinished || GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void AfterIdleTimeAMatchIsSuggested()
    {
        BootWithDeck();
        Play(1, 1);
        Func<List<Tile>> suggested = () => Board.Tiles.Select(t => t.GetComponent<Tile>()).Where(t => t.GetComponent<Animator>().GetBool("SuggestedMatch")).ToList();
        Frames((int)(Tuning.game.timeBetweenMatchSuggestions * 60) - 10);
        Assert.Empty(suggested());
        Frames(20);
        var tiles = suggested();
        Assert.InRange(tiles.Count, 3, 5);
        Assert.Single(tiles.Select(t => ((Candy)t).color).Distinct());
    }

    [Fact]
    public void ABoardWithNoMoveReshufflesAfterTheTunedDelayEachTime()
    {
        BootWithDeck();
        Play(5, 11);

        // No swap makes a line, but the free colour bomb beside candies is a move: no reshuffle,
        // and the idle suggestion shows the bomb and its neighbour, once.
        GameObject colourBomb = Board.GetTile(0, 0);
        int frames = 0;
        while (!colourBomb.GetComponent<Animator>().GetBool("SuggestedMatch") && frames++ < 400)
        {
            Player.Frame();
        }
        Assert.InRange(frames, 290, 310);
        Assert.True(Board.GetTile(1, 0).GetComponent<Animator>().GetBool("SuggestedMatch"));
        colourBomb.GetComponent<Animator>().ResetTrigger("SuggestedMatch");
        Frames(10);
        Assert.False(colourBomb.GetComponent<Animator>().GetBool("SuggestedMatch"));
        Assert.False(GenericPopupScreen.Instance.isShown);

        // A tap fires the bomb (no candy of its colour is on the board); the cell refills and
        // no colour is on the board three times: no move is left.
        var colours = Enumerable.Range(1, 9).Select(i => ColourAt(i % 5, i / 5)).ToList();
        TapTile(0, 0);
        RunUntilIdle();
        Assert.Equal(9, Board.currentLimit);
        colours.Add(ColourAt(0, 0));

        // After the tuned delay each time: the prompt, then the shuffle of the same candies.
        for (int shuffle = 1; shuffle <= 2; shuffle++)
        {
            frames = 0;
            while (!GenericPopupScreen.Instance.isShown && frames++ < 400)
            {
                Player.Frame();
            }
            Assert.InRange(frames, (int)(Tuning.game.timeBetweenLevelRegeneration * 60) - 2, (int)(Tuning.game.timeBetweenLevelRegeneration * 60) + 2);
            Assert.Equal("No Matches", Text(GenericPopupScreen.Instance, "Header/Title"));
            Assert.Equal("Reshuffling!", Text(GenericPopupScreen.Instance, "Message"));
            Frames(90);
            Assert.False(GenericPopupScreen.Instance.isShown);
            RunUntilIdle();
            Assert.Equal(shuffle, Board.ConsecutiveShuffleCount);
            Assert.Equal(colours.OrderBy(c => c), Enumerable.Range(0, 10).Select(i => ColourAt(i % 5, i / 5)).OrderBy(c => c));
        }
        Assert.False(Match.gameFinished);

        // Past the tuned maximum of reshuffles in a row, the next prompt loses the level.
        frames = 0;
        while (!Match.gameFinished && frames++ < 1200)
        {
            Player.Frame();
        }
        Assert.True(Match.gameFinished);
        Assert.Equal(PuzzleResultDetailed.RepeatLoss, Api.Puzzle.GetPuzzleResultStateData().puzzleResultDetailed);   // not the newest level
    }
}
