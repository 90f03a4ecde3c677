using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Match3;
using MenuSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuTests;
using static PuzzlePlayTests;

/// <summary>
/// Moves on the board from the host's boot, through the saga map and the popup's play button:
/// swipes and taps on Levels 3 and 4, matches, specials, the candies' flight to the doctors, and
/// the score.
/// </summary>
public class BoardMovesTests : PlayedLevelTests
{
    /// <summary>
    /// Makes a move, then runs frames until its first blast has emptied cells (before anything
    /// falls) and returns those cells; then lets the board settle.
    /// </summary>
    static HashSet<(int, int)> Blast(Action move)
    {
        move();
        HashSet<(int, int)> empty = null;
        for (int i = 0; i < 300 && (empty == null || empty.Count == 0); i++)
        {
            Player.Frame();
            empty = new HashSet<(int, int)>(Enumerable.Range(0, 81).Where(c => Board.Tiles[c] == null && !(Board.level.tiles[c] is HoleTile)).Select(c => (c % 9, c / 9)));
        }
        RunUntilIdle();
        return empty;
    }

    /// <summary>
    /// Lets the board settle and the candies' flights to the doctors and the patient end; the
    /// moves left are as given and nothing was logged.
    /// </summary>
    static void SettlesWithMovesLeft(string moves)
    {
        RunUntilIdle();
        Frames(300);
        Assert.Equal(moves, Text(Match, "Hud/MoveCount/Text"));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    static float SkillFill(CandyColor color)
    {
        return Match.DoctorsByCandyColors[color].GetComponentsInChildren<Image>(true).First(i => i.name == "Fill").fillAmount;
    }

    [Fact]
    public void ALegalSwipeClearsItsLineRefillsHealsChargesTheDoctorAndSpendsAMove()
    {
        Open(3, 1);
        Assert.Equal(new[] { "25", "15", "1200" }, new[] { Text(Match, "Hud/MoveCount/Text"), Text(Match, "Goals/Goal1/Text"), Text(Match, "Goals/Goal2/Text") });

        // Red (2,0) down into (2,1) lines up three reds in row 1.
        Assert.Equal(new[] { (0, 1), (1, 1), (2, 1) }, Blast(() => Swipe(2, 0, 2, 1)).OrderBy(c => c));
        SettlesWithMovesLeft("24");

        Assert.All(Board.Tiles, t => Assert.NotNull(t.GetComponent<Candy>()));
        // Three reds flew to the red doctor: its skill is charged by three, the patient healed by
        // three of its heals, the red goal counts them, and the score goal by 3 x 10 points.
        Assert.Equal(3 * Match.DoctorsByCandyColors[CandyColor.Red].GetHealHealth(), Match.Patient.Health);
        Assert.Equal(new[] { 0f, 0f, 0.3f }, new[] { SkillFill(CandyColor.Blue), SkillFill(CandyColor.Green), SkillFill(CandyColor.Red) });
        Assert.Equal(new[] { "12", "1170" }, new[] { Text(Match, "Goals/Goal1/Text"), Text(Match, "Goals/Goal2/Text") });
    }

    [Fact]
    public void AnIllegalSwipeBouncesBackAndCostsNothing()
    {
        Open(3, 1);
        var before = Board.Tiles.ToList();

        // Green (8,8) up into (8,7) lines up nothing.
        Swipe(8, 8, 8, 7);
        SettlesWithMovesLeft("25");

        Assert.Equal(before, Board.Tiles);
        Assert.All(Enumerable.Range(0, 81), i => Assert.Equal(Board.tilePositions[i], Board.Tiles[i].transform.position));
        Assert.Equal(new[] { "15", "1200" }, new[] { Text(Match, "Goals/Goal1/Text"), Text(Match, "Goals/Goal2/Text") });
    }

    [Fact]
    public void FourInARowMakeAWrappedCandyFiveAColourBombAndCrossingLinesCountAsOne()
    {
        Open(3, 1);

        // Three yellows down column 7 crossing three along row 2 at (7,2) make one match of five.
        Assert.Equal(new[] { (5, 2), (6, 2), (7, 0), (7, 1) }, Blast(() => Swipe(7, 3, 7, 2)).OrderBy(c => c));
        Assert.Equal(CandyColor.Yellow, Assert.IsType<ColorBomb>(TileAt(7, 2)).color);

        // Four greens in row 3: the swiped candy's cell keeps a green wrapped candy.
        Assert.Equal(new[] { (0, 3), (1, 3), (3, 3) }, Blast(() => Swipe(2, 2, 2, 3)).OrderBy(c => c));
        Assert.Equal(CandyColor.Green, Assert.IsType<WrappedCandy>(TileAt(2, 3)).color);

        // Five blues in row 6: a blue colour bomb.
        Assert.Equal(new[] { (0, 6), (1, 6), (3, 6), (4, 6) }, Blast(() => Swipe(2, 7, 2, 6)).OrderBy(c => c));
        Assert.Equal(CandyColor.Blue, Assert.IsType<ColorBomb>(TileAt(2, 6)).color);

        SettlesWithMovesLeft("22");
    }

    [Fact]
    public void AStripedCandyTappedClearsItsRow()
    {
        Open(4, 1);
        Assert.IsType<StripedCandy>(TileAt(4, 8));

        Assert.Equal(Enumerable.Range(0, 9).Select(x => (x, 8)), Blast(() => Swipe(4, 8, 4, 8)).OrderBy(c => c));
        SettlesWithMovesLeft("19");
        // The striped candy scores 50, the eight candies of its row 10 each.
        Assert.Equal("1370", Text(Match, "Goals/Goal2/Text"));
    }

    [Fact]
    public void TwoSpecialsSwappedTogetherGoOffTogetherAWrappedCandyClearsItsAreaAColourBombItsColour()
    {
        Open(4, 1);

        // The yellow wrapped candy (5,5) and the blue vertical striped one (6,5): the wrapped one,
        // now at (6,5), clears around it and sets off the striped one, which clears column 5.
        var combo = Blast(() => Swipe(5, 5, 6, 5));
        var area = from x in Enumerable.Range(5, 3) from y in Enumerable.Range(4, 3) select (x, y);
        Assert.Equal(area.Union(Enumerable.Range(0, 9).Select(y => (5, y))).OrderBy(c => c), combo.OrderBy(c => c));

        // The green wrapped candy (1,5) tapped clears the nine cells around and under it.
        Assert.Equal(from x in Enumerable.Range(0, 3) from y in Enumerable.Range(4, 3) orderby x, y select (x, y), Blast(() => Swipe(1, 5, 1, 5)).OrderBy(c => c));

        // The red colour bomb tapped clears itself and every red candy.
        int bomb = Board.Tiles.FindIndex(t => t != null && t.GetComponent<ColorBomb>() != null);
        var reds = Enumerable.Range(0, 81).Where(i => i == bomb || ColourAt(i % 9, i / 9) == CandyColor.Red).Select(i => (i % 9, i / 9)).ToList();
        Assert.Equal(reds.OrderBy(c => c), Blast(() => Swipe(bomb % 9, bomb / 9, bomb % 9, bomb / 9)).OrderBy(c => c));
        SettlesWithMovesLeft("17");
    }

    [Fact]
    public void AnLWhoseCornerIsInTheLastColumnsIsFound()
    {
        Open(3, 1);

        // The yellow (7,3) swapped into (7,2): row 2 runs left from the corner, column 7 up from it.
        int corner = Board.GetIndex(7, 2), below = Board.GetIndex(7, 3);
        GameObject yellow = Board.Tiles[below];
        Board.Tiles[below] = Board.Tiles[corner];
        Board.Tiles[corner] = yellow;
        var l = Assert.Single(new LshapedMatchDetector().DetectMatches(Board));
        Assert.Equal(new[] { (7, 2), (6, 2), (5, 2), (7, 1), (7, 0) }, l.indices.Select(i => (i.x, i.y)));
    }

    [Fact]
    public void ACellUnderABlockIsFilledByADiagonalSlide()
    {
        Open(4, 1);
        var block = TileAt(4, 2);
        Assert.IsType<SpecialBlock>(block);
        var fromAbove = TileAt(5, 1);

        Assert.Equal(new[] { (3, 3), (4, 3), (5, 3) }, Blast(() => Swipe(4, 4, 4, 3)).OrderBy(c => c));
        SettlesWithMovesLeft("19");

        // Column 5 falls one row, and the candy that was at (5,1), now at (5,2), slides down-left
        // under the block; the block and the holes stay.
        Assert.Same(fromAbove, TileAt(4, 3));
        Assert.Same(block, TileAt(4, 2));
        Assert.Null(TileAt(0, 0));
        Assert.Null(TileAt(8, 0));
        Assert.Equal(79, Board.Tiles.Count(t => t != null));
    }
}
