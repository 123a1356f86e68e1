using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>The board of a level, as `show` prints it and `swipe` and `tap` touch it.</summary>
public static class Board
{
    private static GridController Grid => GameObject.FindGameObjectWithTag("GridController")?.GetComponent<GridController>();

    private static TileInfo[,] Tiles => Grid?.GetLevelGrid().tiles;

    /// <summary>Row by row: a letter a colour (G B P O R W Y), then - | * for line and bomb jewels, @ a colour bomb, D a dropper,
    /// . an empty cell, # a hole; ! a jewel whose hint is showing; then the special tile with its layers (s slime, c cage, b box, t stone, p pot, k cake).</summary>
    public static string Print()
    {
        TileInfo[,] tiles = Tiles;
        if (tiles == null)
        {
            return "";
        }
        var sb = new StringBuilder("board, moves left " + Grid.Moves + ":\n");
        for (int r = 0; r < tiles.GetLength(0); r++)
        {
            for (int c = 0; c < tiles.GetLength(1); c++)
            {
                sb.Append(Cell(r, c).PadRight(5));
            }
            sb.Append('\n');
        }
        return sb.ToString();
    }

    private static string Cell(int r, int c)
    {
        TileInfo tile = Tiles[r, c];
        PieceController piece = Grid.GetPieceOnPosition(r, c);
        string layer = new[] { ("s", tile.slime), ("c", tile.cage), ("b", tile.box), ("t", tile.stone), ("p", tile.pot), ("k", tile.cake) }
            .Where(s => s.Item2.GetIsSpecial()).Select(s => s.Item1 + s.Item2.GetState()).FirstOrDefault() ?? "";
        if (piece == null)
        {
            return (tile.IsPlayable || layer != "" ? "." : "#") + layer;
        }
        if (piece.specType == PieceController.SpecialType.DROPPER)
        {
            return "D" + layer;
        }
        if (piece.specType == PieceController.SpecialType.COLORBOMB)
        {
            return "@" + layer;
        }
        string hint = piece.GetComponent<Animator>().State == "ShowJewel" ? "!" : "";
        return "?GBPORWY"[(int)piece.type] + " -|*"[(int)piece.specType].ToString().Trim() + hint + layer;
    }

    public static string Touch(int[] cells)
    {
        if (Tiles == null)
        {
            return "no board\n";
        }
        if (cells.Length < 2)
        {
            return "give a row and a column\n";
        }
        PieceController piece = Grid.GetPieceOnPosition(cells[0], cells[1]);
        if (piece == null)
        {
            TileInfo tile = Grid.GetTile(cells[0], cells[1]);
            if (cells.Length == 2 && tile != null && tile.GetComponent<BoxCollider2D>().enabled)
            {
                Engine.Send(tile, "OnMouseDown");
                return "";
            }
            return "no jewel there\n";
        }
        Engine.Send(piece, "OnMouseDown");
        if (cells.Length == 4)
        {
            PieceController target = Grid.GetPieceOnPosition(cells[2], cells[3]);
            if (target != null)
            {
                Engine.Send(target, "OnMouseEnter");
            }
        }
        Engine.Send(piece, "OnMouseUp");
        return "";
    }
}
