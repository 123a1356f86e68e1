using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class MainMenuTests : Play
{
    [Fact]
    public void StartLoadsTheMenuThroughTheLoadingBar()
    {
        Assert.Contains("LoadingText: 30%", Do("show"));
        string shown = Do("wait 6", "show");
        Assert.DoesNotContain("LoadingText", shown);
        Assert.Contains("Coins: 0", shown);
        Assert.Contains("TierLevel: 1", shown);
        Assert.Contains("XP: 0/100", shown);
        Assert.Contains("music: menuMusic", shown);
        float y = Engine.All.First(g => g.name == "LevelButton" && Host.Label(g) == "4").transform.position.y;
        Assert.InRange(y, -0.4f, 0.4f);
        NoErrors();
    }
}
