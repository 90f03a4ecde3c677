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
public class BoardSkillsTests : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "skills-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        Engine.DestroyAll();
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    static void Log(string s) { File.AppendAllText("/tmp/skills/log", s + "\n"); }

    static MatchGameScreen Match { get { return MatchGameScreen.Instance; } }

    static GameBoard Board { get { return MatchGameScreen.Instance.gameBoard; } }

    static GameServerManager.GameStateApi Api { get { return GameServerManager.Instance.GetGameStateApi(); } }

    /// <summary>Boots to the map with every level unlocked and the given doctors in the deck.</summary>
    void BootWithDeck(params string[] doctorIds)
    {
        BootToMap(data);
        Tap(SagaMapScreen.Instance, "DebugButton");
        Tap(DebugScreen.Instance, "UnlockAllLevelsButton");
        Tap(DebugScreen.Instance, "GrantAllDoctorsButton");
        Tap(DebugScreen.Instance, "CloseButton");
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

    /// <summary>The debug screen's button, opened over the match: fills every deck doctor's skill.</summary>
    static void ChargeAllSkills()
    {
        DebugScreen.Show();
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

    static string Dump()
    {
        var sb = new System.Text.StringBuilder();
        for (int y = 0; y < Board.level.height; y++)
        {
            for (int x = 0; x < Board.level.width; x++)
            {
                var t = TileAt(x, y);
                sb.Append(t == null ? "." : t is Candy ? ((Candy)t).color.ToString().Substring(0, 1) + (t is StripedCandy ? "s" : " ") : t.GetType().Name.Substring(0, 2));
                sb.Append(' ');
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }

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
}
