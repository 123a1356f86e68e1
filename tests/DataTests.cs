using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests : Play
{
    /// <summary>
    /// levels.json is read from a Data folder beside the test binaries, so the file must be copied
    /// to the output.
    /// </summary>
    private static TextAsset Levels => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "levels.json")));

    [Fact]
    public void LevelsLoadFromTheJsonWithTheirTilesAndGoals()
    {
        LevelDataJson data = Get<LevelDataJson>("Data");
        Assert.Equal(40, data.levels.levels.Length);
        LevelDataJson.Level first = data.GetDataOfLevel(1);
        Assert.Equal((7, 7, 1), (first.rows, first.cols, first.levelNumber));
        Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 2 }, Enumerable.Range(0, 7).Select(c => first.playableTiles[0, c]));
        Assert.Equal(new[] { (0, 5, 10), (3, 0, 20) }, first.goals.Select(g => (g.goalIndex[0], g.goalIndex[1], g.goalValue)));

        LevelDataJson.Level holes = data.GetDataOfLevel(2);
        Assert.Equal((0, 0, 1), (holes.playableTiles[6, 0], holes.playableTiles[6, 6], holes.playableTiles[6, 3]));
        Assert.Equal(1, data.GetDataOfLevel(3).slime[3, 3]);
        Assert.Equal(1, data.GetDataOfLevel(4).cage[4, 0]);
        Assert.Equal(2, data.GetDataOfLevel(5).box[5, 1]);
        Assert.Equal(2, data.GetDataOfLevel(6).cake[3, 2]);
        Assert.Equal(1, data.GetDataOfLevel(7).stone[5, 0]);
        Assert.Equal(1, data.GetDataOfLevel(8).pot[4, 1]);
        LevelDataJson.Level droppers = data.GetDataOfLevel(9);
        Assert.Equal((1, 3), (droppers.tiles[0, 3], droppers.playableTiles[6, 3]));
        Assert.Equal((2, 2), (droppers.goals[0].goalIndex[0], droppers.goals[0].goalValue));
        Assert.Equal(new[] { (1, 6), (1, 4), (1, 5) }, new[] { 6, 7, 8 }.Select(l => (data.GetDataOfLevel(l).goals[0].goalIndex[0], data.GetDataOfLevel(l).goals[0].goalIndex[1])));
        Assert.Equal(new[] { (0, 1), (1, 1) }, data.GetDataOfLevel(10).goals.Take(2).Select(g => (g.goalIndex[0], g.goalIndex[1])));
        // Level 41 is past the 40 in the file, and it must come back as an empty level with zero
        // rows, not an exception.
        Assert.Equal(0, data.GetDataOfLevel(41).rows);
        // No field values are passed, so the component starts with its defaults, and NoErrors
        // requires that this logs nothing.
        Scenes.Add<LevelDataJson>(new GameObject("NoLevelFile"));
        NoErrors();
    }

    [Fact]
    public void TheLevelGeneratorBuildsTheLevelArraysAndPrintsEachBoard()
    {
        // The generator writes each board to standard error while it is added. Only that call is
        // captured, and finally restores the stream even if adding throws.
        var printed = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(printed);
        LevelGenerator generator;
        try
        {
            generator = Scenes.Add<LevelGenerator>(new GameObject("Generator"), "levelFile", Levels, "loadNumOfLevels", 2);
        }
        finally
        {
            Console.SetError(error);
        }
        // Splitting on the row and subtracting one counts its occurrences, so 2 means one printed
        // board for each of the two loaded levels.
        Assert.Equal(2, printed.ToString().Split("2 2 2 2 2 2 2").Length - 1);
        LevelGenerator.Level holes = generator.levels.levels[1];
        Assert.Equal((7, 7, 49), (holes.rows, holes.cols, holes.playableTiles.Length));
        // The generator keeps tiles flat, so index 42 is row 6, column 0 (6 * 7 + 0), the hole
        // level 2 has there.
        Assert.Equal(0, holes.playableTiles[42]);
        Assert.Equal(new[] { (0, 4, 12), (3, 0, 20) }, holes.goals.Select(g => (g.goalIndex[0], g.goalIndex[1], g.goalValue)));
        // With loadNumOfLevels 2, the third entry gets no tiles.
        Assert.Null(generator.levels.levels[2].playableTiles);

        LevelData level = Scenes.Add<LevelData>(new GameObject("LevelData"));
        level.LoadLevelData(new TextAsset("{\"grid\":{\"name\":\"test\",\"startingState\":[{\"x\":0,\"y\":1,\"setBackground\":{\"layers\":2,\"background\":4},\"setSpawnPoint\":true}]},"
            + "\"difficulty\":3,\"levelSettings\":{\"triggers\":[{\"conditions\":[{\"name\":\"moves\",\"maxSetting\":20,\"conditionType\":3}]}]}}"));
        Assert.Equal("test", level._levelData.grid.name);
        Assert.Equal(3, level._levelData.difficulty);
        Assert.Equal((1, 2, 4, true), (level.levelData.grid.startingState[0].y, level.levelData.grid.startingState[0].setBackground.layers,
            level.levelData.grid.startingState[0].setBackground.background, level.levelData.grid.startingState[0].setSpawnPoint));
        Assert.Equal(20, level.levelData.levelSettings.triggers[0].conditions[0].maxSetting);
    }
}
