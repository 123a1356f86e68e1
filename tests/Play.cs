/*
 * Gives each test a fresh Host on its own temporary data folder, along with shared helpers:
 * running text commands, restarting from an edited save, finding game objects by name, label or
 * tag, and checking the error log. The host reads and writes SaveData.json in DataDir. A test
 * therefore sets up a save state by quitting, editing that file and calling Start again. Test
 * parallelization is turned off for the whole assembly, so tests never run side by side while they
 * share the static scene lookups.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host on a fresh data folder, as a player starting the game.</summary>
public abstract class Play : IDisposable
{
    /// <summary>
    /// A new GUID folder is made per instance, and xUnit makes one instance per test, so saves
    /// never carry over between tests. Dispose deletes the folder.
    /// </summary>
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "jewel-tests", Guid.NewGuid().ToString("N"));
    protected Host Host;

    protected Play()
    {
        Start();
    }

    /// <summary>
    /// Replaces Host with a new one on the same DataDir, so whatever save is there gets loaded. The
    /// seed defaults to 1.
    /// </summary>
    protected void Start(int seed = 1)
    {
        Host = new Host(seed, DataDir);
    }

    /// <summary>Runs each command and returns what the last printed.</summary>
    protected string Do(params string[] commands)
    {
        // Earlier outputs are discarded. Because output starts empty, a call with no commands
        // returns an empty string.
        string output = "";
        foreach (string command in commands)
        {
            output = Host.Run(command);
        }
        return output;
    }

    /// <summary>Quits (the game saves), edits the save file as given, and starts again.</summary>
    protected void Restart(Action<Newtonsoft.Json.Linq.JObject> edit = null)
    {
        // Quitting first makes the game write the save file. The file is then parsed, edited in
        // memory and written back before the new host starts.
        Do("quit");
        var json = Newtonsoft.Json.Linq.JObject.Parse(SaveFile);
        edit?.Invoke(json);
        File.WriteAllText(Path.Combine(DataDir, "SaveData.json"), json.ToString());
        Start();
    }

    /// <summary>
    /// Matches on name and, when given, on the host label. Active objects are ordered first, so
    /// they win over inactive ones with the same name. First throws if nothing matches.
    /// </summary>
    protected static GameObject Named(string name, string label = null)
        => Engine.All.Where(g => g.name == name && (label == null || Host.Label(g) == label)).OrderBy(g => !g.activeInHierarchy).First();

    protected static T Get<T>(string tag) => GameObject.FindGameObjectWithTag(tag).GetComponent<T>();

    /// <summary>
    /// The live save is whatever SaveData sits on the object tagged Data.
    /// </summary>
    protected static SaveData Save => Get<SaveData>("Data");

    protected string SaveFile => File.ReadAllText(Path.Combine(DataDir, "SaveData.json"));

    /// <summary>
    /// The assertion message joins every logged error, one per line, so a failure shows them all.
    /// </summary>
    protected static void NoErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => e.ToString())));

    public void Dispose()
    {
        // The recursive delete removes the save file and everything else the host wrote to the
        // folder.
        Directory.Delete(DataDir, true);
    }
}

/// <summary>
/// Reads the match-three grid through the object tagged GridController. FindSwap turns what it
/// reads into a swipe command string.
/// </summary>
public static class BoardReader
{
    /// <summary>
    /// Looked up again on each access, so it always follows the current scene's grid.
    /// </summary>
    public static GridController Grid => GameObject.FindGameObjectWithTag("GridController").GetComponent<GridController>();

    /// <summary>The colour (1-7) of the plain jewel at r, c, 0 for none.</summary>
    public static int Colour(int r, int c)
    {
        PieceController p = Grid.GetPieceOnPosition(r, c);
        // Empty cells and special pieces both read as 0, so neither can count toward a line.
        return p == null || p.specType != PieceController.SpecialType.NONE ? 0 : (int)p.type;
    }

    /// <summary>A swipe "r c r2 c2" that lines up three jewels of one colour, or null.</summary>
    public static string FindSwap()
    {
        // The grid size comes from the two dimensions of the level's tile array.
        int rows = Grid.GetLevelGrid().tiles.GetLength(0), cols = Grid.GetLevelGrid().tiles.GetLength(1);
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                // Only the right and down neighbours are tried, which covers every adjacent pair
                // exactly once.
                foreach ((int dr, int dc) in new[] { (0, 1), (1, 0) })
                {
                    int r2 = r + dr, c2 = c + dc;
                    if (r2 >= rows || c2 >= cols || Colour(r, c) == 0 || Colour(r2, c2) == 0)
                    {
                        continue;
                    }
                    // A fresh copy of the board is built for each candidate, so the swap is tried
                    // without touching the real grid.
                    int[,] board = new int[rows, cols];
                    for (int i = 0; i < rows; i++)
                    {
                        for (int j = 0; j < cols; j++)
                        {
                            board[i, j] = Colour(i, j);
                        }
                    }
                    (board[r, c], board[r2, c2]) = (board[r2, c2], board[r, c]);
                    // Only the two moved cells can start a new line, so only they are checked.
                    if (Line(board, r, c) || Line(board, r2, c2))
                    {
                        return $"swipe {r} {c} {r2} {c2}";
                    }
                }
            }
        }
        return null;
    }

    private static bool Line(int[,] b, int r, int c)
    {
        // Counts same-coloured cells going one way from r, c, stopping at the edge or at the first
        // different colour.
        int Run(int dr, int dc)
        {
            int n = 0;
            for (int i = r + dr, j = c + dc; i >= 0 && j >= 0 && i < b.GetLength(0) && j < b.GetLength(1) && b[i, j] == b[r, c]; i += dr, j += dc)
            {
                n++;
            }
            return n;
        }
        // Two matches in the row or in the column, plus the cell itself, make three. Example: in a
        // row 3,3,5,3, swapping the 3 into the 5's place gives 2 to the left plus 1 to the right.
        return Run(0, 1) + Run(0, -1) >= 2 || Run(1, 0) + Run(-1, 0) >= 2;
    }
}
