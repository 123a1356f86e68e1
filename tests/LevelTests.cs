using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Special = PieceController.SpecialType;

public class LevelTests : Play
{
    /// <summary>Opens a level from the map (unlocking it in the save first), with the boosters chosen in the level panel.</summary>
    private string OpenLevel(int level, params int[] boosters)
    {
        // A fresh save opens only level 1. The last won level is set one below the unlocked one,
        // because a save that unlocks past its last win plus one is dropped for a new game.
        if (level > 1)
        {
            Restart(save =>
            {
                save["lastUnlockedLevel"] = level;
                save["lastSuccesLevel"] = level - 1;
            });
        }
        Do("wait 5", "click " + level);
        if (boosters.Length > 0)
        {
            Do("click Boosters");
            // Slots are numbered from 1, so booster i goes in slot i + 1.
            for (int i = 0; i < boosters.Length; i++)
            {
                Do("click Slot" + (i + 1), "click Booster" + boosters[i]);
            }
            Do("click Exit");
        }
        // The screen is read before the tutorial is closed, so callers can check the tutorial
        // text.
        string shown = Do("click Play", "wait 3", "show");
        Do("click CloseTutorial");
        return shown;
    }

    private static GridController Grid => BoardReader.Grid;

    /// <summary>Paints the plain jewels: a letter (G B P O R W Y) sets that colour, '.' a pattern of P, O, R, W that lines up
    /// nothing, with one move left in it (top right, Y), so that the game does not shuffle a board without moves.</summary>
    private static void Paint(params string[] rows)
    {
        TileInfo[,] tiles = Grid.GetLevelGrid().tiles;
        for (int r = 0; r < tiles.GetLength(0); r++)
        {
            for (int c = 0; c < tiles.GetLength(1); c++)
            {
                PieceController piece = Grid.GetPieceOnPosition(r, c);
                // Only plain pieces are repainted, so special jewels keep their kind and colour
                // through a Paint.
                if (piece != null && piece.specType == Special.NONE)
                {
                    // Missing or short rows fall back to the pattern.
                    char mark = r < rows.Length && c < rows[r].Length ? rows[r][c] : '.';
                    // Y at (0,5), (0,6) and (1,4) is the one move: swapping (1,4) up makes Y Y Y
                    // in row 0.
                    bool move = r == 0 && c > 4 || r == 1 && c == 4;
                    // The index in "?GBPORWY" is the Type, so G is 1 and Y is 7. The pattern 3 +
                    // (r + 2c) % 4 gives P at (0,0), R at (0,1) and O at (1,0), so no three line
                    // up.
                    piece.type = (PieceController.Type)(mark != '.' ? "?GBPORWY".IndexOf(mark) : move ? 7 : 3 + (r + 2 * c) % 4);
                }
            }
        }
    }

    private static PieceController[] Pieces => Engine.All.Select(g => g.GetComponent<PieceController>()).Where(p => p != null && p.transform.parent?.name == "Pieces").ToArray();

    /// <summary>The first goal's count left; its text is empty once the goal is met.</summary>
    private static int Goal => int.TryParse(Named("Count").GetComponent<TMP_Text>().text, out int left) ? left : 0;

    [Fact]
    public void ASwapThatMatchesCostsAMoveAndOneThatDoesNotSwapsBack()
    {
        Assert.Contains("TutorialText: Swap two jewels to match three", OpenLevel(1));
        Assert.Equal(49, Pieces.Length);
        Assert.Contains("board, moves left 20", Do("show"));
        Paint("BBGB");
        PieceController kept = Grid.GetPieceOnPosition(0, 0);
        Do("swipe 0 0 1 0", "wait 1");
        Assert.Same(kept, Grid.GetPieceOnPosition(0, 0));
        Assert.Equal(20, Grid.Moves);

        // The G at (0,2) swaps with the B at (0,3), giving B B B in row 0: three blues collected
        // and one move spent.
        Do("swipe 0 2 0 3", "wait 2");
        Assert.Equal(19, Grid.Moves);
        Assert.Equal(3, Grid.collectedJewels[(int)PieceController.Type.BLUE]);
        Assert.DoesNotContain(".", Do("show").Split("moves left")[1]);
        Assert.Equal(49, Pieces.Length);
        Assert.DoesNotContain("!", Do("show").Split("moves left")[1]);
        Assert.Contains("!", Do("wait 8", "show").Split("moves left")[1]);
        NoErrors();
    }

    [Fact]
    public void ABoardWithNoMoveLeftIsShuffledInTheVase()
    {
        OpenLevel(1, 1);
        Paint();
        // An orange (1,4) removes the one move Paint leaves.
        Grid.GetPieceOnPosition(1, 4).type = PieceController.Type.ORANGE;
        // (3,3) is painted O, since 3 + (3 + 6) % 4 = 4. The shuffle must keep this orange line
        // jewel as it is.
        Grid.GetPieceOnPosition(3, 3).specType = Special.LINEH;
        Assert.Contains("Word: No more moves", Do("click Power0", "tap 6 0", "show"));
        Assert.True(Named("Vase").activeSelf);
        Do("wait 4");
        Assert.NotNull(BoardReader.FindSwap());
        PieceController special = Assert.Single(Pieces, p => p.specType != Special.NONE);
        Assert.Equal((Special.LINEH, PieceController.Type.ORANGE), (special.specType, special.type));
        // Neither the booster nor the shuffle costs a move.
        Assert.Equal(20, Grid.Moves);
        NoErrors();
    }

    [Theory]
    [InlineData("swipe 4 2 3 2", Special.NONE, 3, "GGB", "..G")]
    [InlineData("swipe 4 2 3 2", Special.LINEV, 3, "GGBG", "..G")]
    [InlineData("swipe 5 4 5 3", Special.LINEH, 3, "...G", "...G", "...BG", "...G")]
    [InlineData("swipe 4 2 3 2", Special.COLORBOMB, 3, "GGBGG", "..G")]
    [InlineData("swipe 3 3 3 2", Special.BOMB, 3, "GGBG", "..G", "..G")]
    [InlineData("swipe 2 2 3 2", Special.BOMB, 2, "..G", ".GBG", "..G", "..G")]
    public void MatchShapesLeaveTheirSpecialJewel(string swipe, Special made, int top, params string[] rows)
    {
        OpenLevel(1);
        // Empty strings keep the first top rows as pattern, so the shape starts at row top. For
        // example, top 3 with "GGB", "..G" puts G G B in row 3 and G at (4,2), and the swipe makes
        // G G G.
        Paint(Enumerable.Repeat("", top).Concat(rows).ToArray());
        Do(swipe, "wait 3");
        PieceController[] specials = Pieces.Where(p => p.specType != Special.NONE).ToArray();
        if (made == Special.NONE)
        {
            Assert.Empty(specials);
        }
        else
        {
            Assert.Equal(made, Assert.Single(specials).specType);
        }
        NoErrors();
    }

    [Fact]
    public void AFourAcrossThenAFourDownMakeEachItsOwnLineJewel()
    {
        OpenLevel(1);
        Paint("", "", "", "...G", "...G", "...BG", "...G");
        // The swap makes four G down column 3, rows 3 to 6, which leaves a LINEH. The four across
        // made next leaves a LINEV.
        Do("swipe 5 4 5 3", "wait 3");
        // Paint skips specials, so the LINEH made above survives this repaint.
        Paint("", "", "", "GGBG", "..G");
        Do("swipe 4 2 3 2", "wait 3");
        Assert.Equal(new[] { Special.LINEH, Special.LINEV }, Pieces.Where(p => p.specType != Special.NONE).Select(p => p.specType).OrderBy(t => t));
        NoErrors();
    }

    [Fact]
    public void APieceThatEndsAMoveToBeDestroyedGoesOnceAndACageTakesTheBlow()
    {
        OpenLevel(4);
        PieceController caged = Grid.GetPieceOnPosition(4, 0);
        caged.Move(Grid.GetWorldPosition(4, 0), 0.05f, true);
        PieceController plain = Grid.GetPieceOnPosition(0, 3);
        Vector3 at = Grid.GetWorldPosition(0, 3);
        // Three stops at the same spot still must destroy the plain piece exactly once. The caged
        // piece must stay at (4,0) and no longer be moving.
        plain.MoveToMoreDestinations(new[] { at, at, at }, new[] { 0.05f, 0.05f, 0.05f }, true);
        Do("wait 2");
        Assert.Same(caged, Grid.GetPieceOnPosition(4, 0));
        Assert.False(caged.IsMoving || caged.MustEnd);
        Assert.True(plain == null);
        NoErrors();
    }

    [Fact]
    public void SpecialJewelsClearTheirLinesAreasAndColoursAlsoInPairs()
    {
        OpenLevel(1);
        Paint();
        Grid.GetPieceOnPosition(3, 2).specType = Special.LINEH;
        Grid.GetPieceOnPosition(3, 3).specType = Special.LINEV;
        int before = Grid.collectedJewels.Sum();
        // A row and a column through the swapped pair: 7 + 7 - 1 shared cell = 13 at least.
        Do("swipe 3 2 3 3", "wait 4");
        Assert.True(Grid.collectedJewels.Sum() - before >= 13, "a row and a column");

        Paint();
        Grid.GetPieceOnPosition(0, 0).specType = Special.COLORBOMB;
        int purple = Enumerable.Range(0, 49).Count(i => BoardReader.Colour(i / 7, i % 7) == (int)Grid.GetPieceOnPosition(0, 1).type);
        before = Grid.collectedJewels.Sum();
        Do("swipe 0 0 0 1", "wait 4");
        Assert.True(Grid.collectedJewels.Sum() - before >= purple, "a colour");
        // Both swaps cost a move: 20 - 2 = 18.
        Assert.Equal(18, Grid.Moves);
        NoErrors();
    }

    [Theory]
    [InlineData(3, 0, "9")]
    [InlineData(6, 2, "4")]
    [InlineData(7, 0, "6")]
    [InlineData(8, 0, "3")]
    public void EachGoalKindCountsDown(int level, int booster, string start)
    {
        OpenLevel(level, booster);
        Assert.Equal(start, Named("Count").GetComponent<TMP_Text>().text);
        // The first slime or special tile is a goal target, so tapping it with the slot 0 booster
        // must lower the count.
        TileInfo tile = Grid.GetLevelGrid().tiles.Cast<TileInfo>().First(t => t.slime.GetIsSpecial() || t.IsSpecialTile());
        Do("click Power0", $"tap {tile.X} {tile.Y}", "wait 4");
        Assert.True(Goal < int.Parse(start));
        NoErrors();
    }

    [Fact]
    public void DroppersFallToTheExitsAndCount()
    {
        OpenLevel(9, 3, 3);
        Assert.Equal(2, Pieces.Count(p => p.specType == Special.DROPPER));
        Assert.Contains("D", Do("show").Split("moves left")[1]);
        PieceController dropper = Pieces.First(p => p.specType == Special.DROPPER && p.CurrentY == 3);
        for (int i = 0; i < 2; i++)
        {
            int d = dropper.CurrentX;
            // Puts G at rows d+1 and d+2 and B at d+3 in column 3, with a G beside the B. The
            // swipe lines up the three cells right under the dropper, so it falls three rows each
            // round.
            Paint(Enumerable.Range(0, 7).Select(r => r == d + 1 || r == d + 2 ? "...G" : r == d + 3 ? "...BG" : "").ToArray());
            Do($"swipe {d + 3} 4 {d + 3} 3", "wait 4");
        }
        Assert.True(dropper == null);
        // Level 9's first goal asks for 2. With one dropper out, 1 is left.
        Assert.Equal(1, Goal);
    }

    [Fact]
    public void BoostersDoTheirWorkAndAreCounted()
    {
        OpenLevel(1, 0, 1, 3);
        Paint();
        Assert.Contains("[Power0 Bomb]", Do("click Power0", "show"));
        Assert.Contains("BoosterText: Clears every jewel of one colour", Do("show"));
        int purple = Enumerable.Range(0, 49).Count(i => BoardReader.Colour(i / 7, i % 7) == (int)PieceController.Type.PURPLE);
        int before = Grid.collectedJewels[(int)PieceController.Type.PURPLE];
        // (0,0) is purple in the pattern (3 + 0 = 3), so exactly every purple on the board must be
        // collected.
        Do("tap 0 0", "wait 3");
        Assert.Equal(purple, Grid.collectedJewels[(int)PieceController.Type.PURPLE] - before);
        // A fresh save holds 3 of each booster, and one use leaves 2.
        Assert.Equal(2, Save.GetPower(0).index);
        // A booster can be used only once per level.
        Assert.False(Named("Power0").GetComponent<UnityEngine.UI.Button>().interactable);

        Paint();
        PieceController hit = Grid.GetPieceOnPosition(6, 6);
        Do("click Power1", "tap 6 6", "wait 3");
        Assert.True(hit == null);
        Assert.Equal(2, Save.GetPower(1).index);

        before = Grid.collectedJewels.Sum();
        Do("click Power2", "tap 6 0", "wait 3");
        Assert.True(Grid.collectedJewels.Sum() - before >= 7);
        // Boosters cost no moves, so all 20 remain.
        Assert.Equal(20, Grid.Moves);
        NoErrors();
    }

    [Fact]
    public void TheSpectrumMakesAColourBombAndTheWandSwapsWithoutAMatch()
    {
        OpenLevel(1, 4, 6);
        Paint();
        Do("click Power0", "tap 3 3", "wait 2");
        Assert.Equal(Special.COLORBOMB, Grid.GetPieceOnPosition(3, 3).specType);
        PieceController left = Grid.GetPieceOnPosition(6, 0), right = Grid.GetPieceOnPosition(6, 1);
        Do("click Power1", "swipe 6 0 6 1", "wait 2");
        Assert.Equal((6, 1, 6, 0), (left.CurrentX, left.CurrentY, right.CurrentX, right.CurrentY));
        Assert.Equal(20, Grid.Moves);
        // Each booster used once: 3 - 1 = 2.
        Assert.Equal((2, 2), (Save.GetPower(4).index, Save.GetPower(6).index));
        NoErrors();
    }

    [Fact]
    public void WinningALevelPaysItsPrizeAndUnlocksTheNext()
    {
        Do("wait 5", "click Missions", "wait 2", "click Back", "wait 1");
        OpenLevel(1);
        // At most 20 rounds, each making a found swap or just waiting; the loop ends once the win
        // screen offers ToMenu.
        for (int i = 0; i < 20 && !Do("show").Contains("[ToMenu]"); i++)
        {
            Do(BoardReader.FindSwap() ?? "wait 2", "wait 3");
        }
        string shown = Do("wait 3", "show");
        Assert.Contains("LevelTitle: Level 1", shown);
        Assert.Contains("Prize: +25", shown);
        // A fresh save starts at 0 coins, so the prize is the whole balance.
        Assert.Equal(25, Save.coins.Value);
        Assert.Equal(2, Save.GetLastUnlockedLevel());
        Do("click ToMenu", "wait 2");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.Contains("Progress: 1/", Do("wait 2", "click Missions", "wait 2", "show"));
        NoErrors();
    }

    [Fact]
    public void OutOfMovesOffersMoreMovesOnceThenLoses()
    {
        Restart(save => save["coins"]["value"] = 200);
        OpenLevel(1);
        Grid.Moves = 1;
        Do(BoardReader.FindSwap(), "wait 4");
        Assert.Contains("Price: 90", Do("show"));
        Do("click BuyMoves", "wait 2");
        // The extra moves cost 90: 200 - 90 = 110.
        Assert.Equal(110, Save.coins.Value);
        Assert.Equal(5, Grid.Moves);

        Grid.Moves = 1;
        Do(BoardReader.FindSwap(), "wait 5");
        string shown = Do("show");
        // More moves are offered only once per level.
        Assert.DoesNotContain("[BuyMoves]", shown);
        Assert.Contains("Prize: +4", shown);
        Assert.Equal(1, Engine.All.Count(g => g.name == "GoalResult(Clone)"));
        Assert.Equal(1, Get<SaveData>("Data").LoseStreak);
        NoErrors();
    }

    [Fact]
    public void TheTwentiethLossInARowOpensAnOffer()
    {
        Restart(save =>
        {
            // After 19 losses, this loss is the twentieth.
            save["loseStreak"] = 19;
            save["coins"]["value"] = 150;
        });
        OpenLevel(1);
        Grid.Moves = 1;
        Assert.Contains("Price: 65", Do(BoardReader.FindSwap(), "wait 4", "show"));
        Assert.Contains("[ToMenu]", Do("click NoThanks", "wait 3", "show"));
        // The loss prize of 4 is paid and the declined offer costs nothing: 150 + 4 = 154.
        Assert.Equal(154, Save.coins.Value);
        Assert.Equal(0, Save.LoseStreak);
        Assert.True(Save.GetShop().isUnlocked || Save.GetChest().isUnlocked);
    }

    [Fact]
    public void AWinUnlocksTheNextLevelOnlyBelowTheBridge()
    {
        Do("wait 5");
        Save.UnlockNextLevelByLevel(2);
        Assert.Equal(2, Save.GetLastUnlockedLevel());
        Save.UnlockNextLevelByLevel(2);
        Assert.Equal(2, Save.GetLastUnlockedLevel());
        Save.UnlockNextLevel(-2);
        Save.UnlockNextLevel(-2);
        Assert.Equal(22, Save.GetLastUnlockedLevel());
        Save.UnlockNextLevelByLevel(23);
        // 23 is above the unlocked 22, so a win there changes nothing.
        Assert.Equal(22, Save.GetLastUnlockedLevel());
    }
}
