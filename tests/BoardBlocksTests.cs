using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Match3;
using MenuSystem;
using UnityEngine;
using Xunit;
using static MenuTests;
using static PuzzlePlayTests;

/// <summary>
/// The board's overlays, blockers, collectables and goals, played from the saga map: Levels/7
/// (ice, syrup layers, marshmallow and unbreakable blocks, holes), Levels/8 (chocolate, currency
/// collectables, monster parts; the all-chocolate and score goals) and Levels/6 (collectables
/// that leave at the bottom, honey; the collectable, element and candy goals).
/// </summary>
public class BoardBlocksTests : PlayedLevelTests
{
    /// <summary>A swipe, then frames until the board waits again and the goal flights have landed.</summary>
    static void Move(int x1, int y1, int x2, int y2)
    {
        Swipe(x1, y1, x2, y2);
        RunUntilIdle();
        Frames(120);
    }

    static string[] Goals()
    {
        return Enumerable.Range(1, 3).Select(i => Text(Match, "Goals/Goal" + i + "/Text")).ToArray();
    }

    static bool Checked(int goal)
    {
        return Find(Match, "Goals/Goal" + goal + "/CheckMark").gameObject.activeSelf;
    }

    static ElementType ElementAt(int x, int y)
    {
        return Board.level.tiles[Board.GetIndex(x, y)].elementType;
    }

    static List<Vector2Int> Cells<T>() where T : Tile
    {
        var cells = new List<Vector2Int>();
        for (int y = 0; y < 9; y++)
        {
            for (int x = 0; x < 9; x++)
            {
                if (TileAt(x, y) is T)
                {
                    cells.Add(new Vector2Int(x, y));
                }
            }
        }
        return cells;
    }

    [Fact]
    public void IceHoldsItsCandyAndBreaksUnderAMatchButNotBesideIt()
    {
        Open(7, 7);
        Assert.Equal(new[] { "4", "3", "2" }, Goals());
        Assert.Equal(new[] { ElementType.Ice, ElementType.Ice, ElementType.Ice }, new[] { ElementAt(3, 7), ElementAt(4, 7), ElementAt(5, 7) });

        // A frozen candy cannot be picked up: the swipe moves nothing and costs nothing.
        Tile frozen = TileAt(5, 7);
        Swipe(5, 7, 5, 6);
        RunUntilIdle();
        Assert.Same(frozen, TileAt(5, 7));
        Assert.Equal("30", Text(Match, "Hud/MoveCount/Text"));

        // The red dropped into (2,7) lines up with the two frozen reds: their ice breaks; the
        // frozen yellow beside the match keeps its ice.
        Assert.Equal(new[] { CandyColor.Red, CandyColor.Red, CandyColor.Red }, new[] { ColourAt(2, 6), ColourAt(3, 7), ColourAt(4, 7) });
        Move(2, 6, 2, 7);
        Assert.Equal(new[] { ElementType.None, ElementType.None, ElementType.Ice }, new[] { ElementAt(3, 7), ElementAt(4, 7), ElementAt(5, 7) });
        Assert.Same(frozen, TileAt(5, 7));
        Assert.Equal(2, Board.gameState.collectedElements[ElementType.Ice]);
        Assert.Equal("2", Goals()[0]);
        Assert.Equal("29", Text(Match, "Hud/MoveCount/Text"));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void ChocolateSpreadsAfterAMoveThatBreaksNoneAndAMatchBesideItEatsIt()
    {
        Open(8, 8);
        Assert.Equal(new[] { new Vector2Int(4, 2) }, Cells<Chocolate>());
        Assert.Equal(new[] { "All", "600", "1" }, Goals());

        // A match far from it: the chocolate grows into its left neighbour.
        Move(7, 7, 8, 7);
        Assert.Equal(new[] { new Vector2Int(3, 2), new Vector2Int(4, 2) }, Cells<Chocolate>());

        // A match under (4,2) eats that one, and in that move none spreads.
        Move(6, 4, 6, 3);
        Assert.Equal(new[] { new Vector2Int(3, 2) }, Cells<Chocolate>());
        Assert.Equal(1, Board.gameState.collectedSpecialBlocks[SpecialBlockType.Chocolate]);
        Assert.Equal("All", Goals()[0]);
        Assert.False(Board.gameState.destroyedAllChocolates || Checked(1));

        // A column beside the last one eats it: the all-chocolate goal is met.
        Move(2, 5, 3, 5);
        Assert.Empty(Cells<Chocolate>());
        Assert.True(Board.gameState.destroyedAllChocolates && Checked(1));
        Assert.Equal("", Goals()[0]);
        Assert.True(Board.level.goals[0].IsComplete(Board.gameState));

        // Every tile the three matches exploded scored, and the score goal shows what is left.
        Assert.True(Board.gameState.score >= 90);
        Assert.Equal((600 - Board.gameState.score).ToString(), Goals()[1]);
        Assert.False(Board.level.goals[1].IsComplete(Board.gameState));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void ACollectableFallsToTheBottomExitAndCounts()
    {
        Open(6, 6);
        Assert.Equal(new[] { "2", "6", "15" }, Goals());
        Assert.Equal(CollectableType.Regular, ((Collectable)TileAt(6, 7)).type);
        Assert.Equal(CollectableType.Cherry, ((Collectable)TileAt(4, 0)).type);

        // Three greens on the honey of the bottom row: the coin above drops to the bottom and
        // leaves there.
        Move(8, 8, 7, 8);
        var state = Board.gameState;
        Assert.Equal(1, state.collectedCollectables[CollectableType.Regular]);
        Assert.Equal(new[] { "1", "3", (15 - state.collectedCandies[CandyColor.Green]).ToString() }, Goals());
        Assert.Equal(new[] { ElementType.None, ElementType.None, ElementType.None }, new[] { ElementAt(5, 8), ElementAt(6, 8), ElementAt(7, 8) });

        // With none left on the board the next one spawned at once, the last of the level's two;
        // the cherry, its only one, is still up there; watermelons came, at most their two.
        var kinds = Cells<Collectable>().Select(c => ((Collectable)TileAt(c.x, c.y)).type).ToList();
        Assert.Equal(1, kinds.Count(k => k == CollectableType.Regular));
        Assert.Equal(1, kinds.Count(k => k == CollectableType.Cherry));
        Assert.InRange(kinds.Count(k => k == CollectableType.Watermelon), 1, 2);

        // At the end a coin is worth 5, times level 6's collectable scaler (1.5), truncated; a
        // collected cherry pays no currency, so it is no reward.
        state.AddCollectable(CollectableType.Cherry);
        Assert.Equal(new[] { "Regular=7" }, Match.GetCollectionRewards().Select(kv => kv.Key + "=" + kv.Value));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void BlocksBesideAMatchBreakUnlessUnbreakableHoldUpWhatIsAboveAndSyrupGoesALayerAtATime()
    {
        Open(7, 7);
        Tile unbreakable = TileAt(7, 2);
        Tile above = TileAt(7, 1);
        Assert.Equal(SpecialBlockType.Marshmallow, ((SpecialBlock)TileAt(6, 2)).GetBlockType());
        Assert.Equal(SpecialBlockType.Unbreakable, ((SpecialBlock)unbreakable).GetBlockType());

        // A line under the marshmallow and the unbreakable block: the marshmallow breaks and its
        // column falls; the unbreakable one stays and holds its column up; the cell under it
        // fills by a slide from the side.
        Move(8, 4, 8, 3);
        Assert.False(TileAt(6, 2) is SpecialBlock);
        Assert.Same(unbreakable, TileAt(7, 2));
        Assert.Same(above, TileAt(7, 1));
        Assert.IsAssignableFrom<Candy>(TileAt(7, 3));
        Assert.Equal(1, Board.gameState.collectedSpecialBlocks[SpecialBlockType.Marshmallow]);
        Assert.Equal(0, Board.gameState.collectedSpecialBlocks[SpecialBlockType.Unbreakable]);
        Assert.Equal("1", Goals()[2]);

        // Two syrup layers go one a match; the single layer goes at once.
        Assert.Equal(new[] { ElementType.Syrup2, ElementType.Syrup2, ElementType.Syrup1 }, new[] { ElementAt(6, 8), ElementAt(7, 8), ElementAt(8, 8) });
        Move(8, 7, 8, 8);
        Assert.Equal(new[] { ElementType.Syrup1, ElementType.Syrup1, ElementType.None }, new[] { ElementAt(6, 8), ElementAt(7, 8), ElementAt(8, 8) });
        Assert.Equal("2", Goals()[1]);
        Move(8, 7, 8, 8);
        Assert.Equal(new[] { ElementType.None, ElementType.None, ElementType.None }, new[] { ElementAt(6, 8), ElementAt(7, 8), ElementAt(8, 8) });
        Assert.Equal(2, Board.gameState.collectedElements[ElementType.Syrup2]);
        Assert.True(Checked(2) && Board.level.goals[1].IsComplete(Board.gameState));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
