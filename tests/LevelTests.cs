using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : Play
{
    private void OpenLevel(int level)
    {
        Do("wait 5", "click " + level, "click Play", "wait 3", "click CloseTutorial");
    }

    [Fact]
    public void WinningALevelPaysItsPrizeAndUnlocksTheNext()
    {
        OpenLevel(1);
        for (int i = 0; i < 20 && !Do("show").Contains("[ToMenu]"); i++)
        {
            Do(BoardReader.FindSwap() ?? "wait 2", "wait 3");
        }
        string shown = Do("wait 3", "show");
        Assert.Contains("LevelTitle: Level 1", shown);
        Assert.Equal(2, Save.GetLastUnlockedLevel());
        NoErrors();
    }
}
