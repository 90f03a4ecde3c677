using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using Host;
using Match3;
using MenuSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuTests;

/// <summary>
/// Playing a puzzle from the host's boot: the saga map's level button, the puzzle-select popup's
/// play button, and the match board that the game loads from the level's data and runs with the
/// frame loop.
/// </summary>
public class PuzzlePlayTests : PlayedLevelTests
{
    /// <summary>
    /// Boots a new player, reads the map's intro and completes the tutorial through the debug
    /// screen's button, as a tester would, so that no tutorial step steers the board; then taps
    /// the other debug buttons named (unlock all levels, grant all doctors...).
    /// </summary>
    internal static void BootToMap(string persistentData, params string[] debugButtons)
    {
        BootPastIntro(persistentData, new[] { "SkipTutorialButton" }.Concat(debugButtons).ToArray());
    }

    /// <summary>
    /// Taps the level on the map and the popup's play button, then runs frames until the board
    /// waits for input.
    /// </summary>
    internal static void OpenLevel(int levelNum)
    {
        Tap(SagaMapScreen.Instance, "Levels/Level" + levelNum);
        Assert.True(PuzzleSelectPopupScreen.Instance.isShown);
        Tap(PuzzleSelectPopupScreen.Instance, "PlayButton");
        RunUntilIdle();
    }

    /// <summary>
    /// Runs frames until the board is in its Input state with nothing presenting; returns the
    /// frames it took.
    /// </summary>
    internal static int RunUntilIdle(int maxFrames = 1500)
    {
        int frames = 0;
        do
        {
            Player.Frame();
            frames++;
        }
        while (!(Board.CanHandleInput && !Board.StateTransitioning) && frames < maxFrames);
        Assert.True(Board.CanHandleInput && !Board.StateTransitioning, "the board is not idle after " + frames + " frames");
        return frames;
    }

    /// <summary>The tile at column x, row y (row 0 at the top), or null for an empty cell.</summary>
    internal static Tile TileAt(int x, int y)
    {
        GameObject tile = Board.GetTile(x, y);
        return tile != null ? tile.GetComponent<Tile>() : null;
    }

    /// <summary>The colour of the candy at (x, y); Null when the cell holds no candy.</summary>
    internal static CandyColor ColourAt(int x, int y)
    {
        Candy candy = TileAt(x, y) as Candy;
        return candy != null ? candy.color : CandyColor.Null;
    }

    /// <summary>
    /// Makes the board's draws repeat: LoadLevel seeds the board's own System.Random from the clock
    /// (rng = new System.Random(rngSeed)); this seeds it the same way with a fixed seed, and
    /// UnityEngine.Random with it too. Call it right after the level has loaded, before a move: a
    /// level of fixed tiles draws nothing while it loads, so the refills, spreads and shuffles
    /// that follow repeat from run to run.
    /// </summary>
    internal static void SeedBoard(int seed)
    {
        typeof(GameBoard).GetField("rng", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Board, new System.Random(seed));
        UnityEngine.Random.InitState(seed);
    }

    /// <summary>
    /// A finger's swipe from the tile at (x1, y1) to the cell at (x2, y2), one frame each for the
    /// press, the drag and the release, at the screen points where the board's camera shows them.
    /// </summary>
    internal static void Swipe(int x1, int y1, int x2, int y2)
    {
        PointerFrame(x1, y1, true, false);
        PointerFrame(x2, y2, false, false);
        PointerFrame(x2, y2, false, true);
    }

    internal static void PointerFrame(int x, int y, bool down, bool up)
    {
        var camera = Find(Match, "GameBoard/Camera").GetComponent<Camera>();
        Input.mousePosition = camera.WorldToScreenPoint(Board.tilePositions[Board.GetIndex(x, y)]);
        Input.mouseButtons[0] = !up;
        Input.mouseButtonsDown[0] = down;
        Input.mouseButtonsUp[0] = up;
        Player.Frame();
        Input.mouseButtons[0] = false;
    }

    [Fact]
    public void ALevelLoadsAsItsDataSaysAndThePlayIsPaidFor()
    {
        BootToMap(data);
        int energy = Api.Currency.GetBalance(StaticCurrencies.Energy);

        Tap(SagaMapScreen.Instance, "Levels/Level1");
        var popup = PuzzleSelectPopupScreen.Instance;
        Assert.True(popup.isShown);
        Assert.Equal("Episode 1", Text(popup, "Title"));
        Assert.Equal(new[] { "Dr. Ada", "Dr. Ben", "Dr. Cleo" }, Enumerable.Range(1, 3).Select(i => Text(popup, "Doctors/Doctor" + i + "/Name")));
        Assert.Equal("1", Text(popup, "Doctors/Doctor1/Level"));
        Assert.False(Find(popup, "Doctors/Doctor4").gameObject.activeSelf);
        Assert.Equal("1", Text(popup, "Cost/Cost1/Text"));
        Assert.False(Find(popup, "Cost/Cost2").gameObject.activeSelf);

        Tap(popup, "PlayButton");
        RunUntilIdle();

        Assert.False(popup.isShown);
        Assert.True(Match.isShown && Match.gameStarted && !Match.gameFinished);
        Assert.False(BottomPanelWidget.Instance.gameObject.activeSelf);
        Assert.Equal(energy - 1, Api.Currency.GetBalance(StaticCurrencies.Energy));

        // The board: 9 x 9 candies as Levels/1 places them, one unit apart, centred across.
        Assert.Equal(81, Board.Tiles.Count);
        for (int i = 0; i < 81; i++)
        {
            var candyTile = (CandyTile)Board.level.tiles[i];
            Assert.Equal((CandyColor)(int)candyTile.type, ColourAt(i % 9, i / 9));
            Assert.Equal(Board.tilePositions[i], Board.Tiles[i].transform.position);
        }
        Assert.Equal(new[] { CandyColor.Blue, CandyColor.Red, CandyColor.Red, CandyColor.Red }, new[] { ColourAt(2, 3), ColourAt(3, 3), ColourAt(4, 3), ColourAt(2, 4) });
        Assert.Equal(-4f, Board.tilePositions[0].x);
        Assert.Equal(1f, Board.tilePositions[1].x - Board.tilePositions[0].x);

        // The goals, the move limit and the title.
        Assert.Equal("12", Text(Match, "Goals/Goal1/Text"));
        Assert.False(Find(Match, "Goals/Goal2").gameObject.activeSelf);
        Assert.Equal("20", Text(Match, "Hud/MoveCount/Text"));
        Assert.Equal("Episode 1", Text(Match, "Hud/LevelText"));

        // The deck's doctors in their slots, each with its model; the spare slots are hidden.
        Assert.Equal(new[] { "Doctor_001", "Doctor_002", "Doctor_003" }, Enumerable.Range(1, 3).Select(i => Find(Match, "DoctorPanel/Doctor" + i).GetComponent<Doctor>().DoctorId));
        Assert.Equal(new[] { CandyColor.Blue, CandyColor.Green, CandyColor.Red }, Match.DoctorsByCandyColors.Keys.OrderBy(c => c));
        Assert.False(Find(Match, "DoctorPanel/Doctor4").gameObject.activeSelf);
        Assert.Equal("Doctor_001(Clone)", Find(Match, "World/DoctorModels/Model1").GetChild(0).name);

        // The patient of the level, with the level's score as its health to fill.
        Assert.Equal(100, Match.Patient.MaxHealth);
        Assert.Equal(0, Match.Patient.Health);
        Assert.Equal("0/100", Text(Match, "Hud/PatientPanel/Patient/HealthBar/Bar/Text"));
        Assert.Equal("female_patient_001(Clone)", Find(Match, "World/PatientModel").GetChild(0).name);

        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void WithoutEnergyThePlayButtonSaysSoAndADoctorSlotOpensItsProfile()
    {
        using (new ServerTime.FreezeGun(new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc)))
        {
            BootToMap(data);
            Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(StaticCurrencies.Energy, -Api.Currency.GetBalance(StaticCurrencies.Energy)));

            Tap(SagaMapScreen.Instance, "Levels/Level1");
            Tap(PuzzleSelectPopupScreen.Instance, "PlayButton");

            Assert.True(GenericPopupScreen.Instance.isShown);
            Assert.Equal("Not enough energy! Next in 10:00", Text(GenericPopupScreen.Instance, "Message"));
            Assert.True(PuzzleSelectPopupScreen.Instance.isShown);
            Assert.False(Match.isShown || Match.gameStarted);
            Assert.Equal(0, Api.Currency.GetBalance(StaticCurrencies.Energy));

            // A deck doctor's slot closes the popup for that doctor's profile.
            Tap(GenericPopupScreen.Instance, "OkButton");
            Tap(PuzzleSelectPopupScreen.Instance, "Doctors/Doctor2");
            Assert.False(PuzzleSelectPopupScreen.Instance.isShown);
            Assert.True(DoctorProfilePopupScreen.Instance.isShown);
            Assert.Equal("Dr. Ben", Text(DoctorProfilePopupScreen.Instance, "Dialog/Name/Text"));
        }
    }

    [Fact]
    public void ThePauseButtonAndTheBackKeyOpenThePauseMenuAndResumeGoesBackToTheBoard()
    {
        BootToMap(data, "UnlockAllLevelsButton");
        OpenLevel(2);

        // Level 2's story comes over the board; its data names no patient, so the level's number
        // picks a default one.
        var dialog = TutorialDialogPopupScreen.Instance;
        Assert.Equal("Another patient is on the way in!", Text(dialog, "Dialog/ChatBubble/Description"));
        Tap(dialog, "ContinueButton");
        Assert.Equal("male_patient_002(Clone)", Find(Match, "World/PatientModel").GetChild(0).name);
        Assert.Equal(new[] { "20", "1000" }, new[] { Text(Match, "Goals/Goal1/Text"), Text(Match, "Goals/Goal2/Text") });

        var pause = SettingsScreen.Instance;
        Tap(Match, "Hud/PauseButton");
        Assert.True(pause.isShown && Match.isShown);
        Assert.True(Find(pause, "MusicToggle").GetComponent<Toggle>().isOn && Find(pause, "SoundFxToggle").GetComponent<Toggle>().isOn);
        // The board under it takes no swipe (this one makes the five).
        Swipe(3, 0, 3, 1);
        Assert.Equal("25", Text(Match, "Hud/MoveCount/Text"));
        Tap(pause, "ResumeButton");
        Assert.False(pause.isShown);
        Assert.True(Match.gameStarted && !Match.gameFinished && Board.CanHandleInput);

        Input.keysDown.Add(KeyCode.Escape);
        Frames(1);
        Assert.True(pause.isShown);
        Input.keysDown.Add(KeyCode.Escape);
        Frames(1);
        Assert.False(pause.isShown);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
