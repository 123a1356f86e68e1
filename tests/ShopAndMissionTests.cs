/*
 * Checks the missions, shop offer and chest offer screens. It covers how their content comes from
 * the save, what buying or claiming does to coins, XP and boosters, and when the timed offers open
 * and close. Tests reach a state either by editing the saved JSON through Restart, with Now giving
 * offer end times, or by calling SaveData methods on the live save. They then drive the screens
 * with host commands and read back the save.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopAndMissionTests : Play
{
    /// <summary>
    /// Current Unix time in seconds, the same unit the tests use for the endUnixTime fields.
    /// </summary>
    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    [Fact]
    public void MissionsAreMadeOnceAndTheirRewardsFlyToTheCounters()
    {
        Do("wait 5");
        Assert.False(Named("MissionMark").activeSelf);
        string shown = Do("click Missions", "wait 2", "show");
        // Four missions are made: a daily login, clearing 2 levels, and two collect missions.
        Assert.Equal(4, shown.Split('\n').Count(l => l.StartsWith("MissionName:")));
        Assert.Contains("MissionName: Log in today", shown);
        Assert.Contains("MissionName: Clear 2 levels", shown);
        Assert.Contains("Progress: 0/2", shown);
        Assert.Equal(2, shown.Split('\n').Count(l => l.StartsWith("MissionName: Collect")));
        // The login reward is labelled 25, and claiming it gives 25 coins and 10 XP.
        Do("click 25", "wait 2");
        Assert.Equal(25, Save.coins.Value);
        Assert.Equal(10, Save.GetTierSystem().currentXP);
        Assert.Contains("XP: 10/100", Do("show"));
        // The day is stored as whole days, computed as today's ticks divided by the ticks in a
        // day.
        Assert.Equal(DateTime.Today.Ticks / TimeSpan.TicksPerDay, Save.dailyMissionDay);

        // Calling SetMissionTarget with 2, 8 and 5 brings the clear-levels mission to 2/2 once the
        // screen is reopened. The claimed 25 reward no longer appears.
        Save.SetMissionTarget(2, 8, 5);
        shown = Do("click Back", "wait 3", "show", "click Missions", "wait 2", "show");
        Assert.Contains("Progress: 2/2", shown);
        Assert.DoesNotContain("[Reward 25]", shown);
        // The 30 reward button is invoked directly and is disabled at once. After the fly-in,
        // coins go from 25 to 55 and XP from 10 to 25, and a new mission takes its place so four
        // remain.
        UnityEngine.UI.Button reward = Named("Reward", "30").GetComponent<UnityEngine.UI.Button>();
        reward.onClick.Invoke();
        Assert.False(reward.interactable);
        Do("wait 3");
        Assert.Equal(55, Save.coins.Value);
        Assert.Equal(25, Save.GetTierSystem().currentXP);
        Assert.DoesNotContain("Progress: 2/2", Do("show"));
        Assert.Equal(4, Do("show").Split('\n').Count(l => l.StartsWith("MissionName:")));
        Do("click Back", "wait 3");
        Assert.False(Named("MissionMark").activeSelf);
        NoErrors();
    }

    [Fact]
    public void AnItemBoughtInTheShopIsAddedToTheSave()
    {
        // 500 coins and a shop offer that ends 900 seconds from now, shown as a 14:5x countdown.
        Restart(save =>
        {
            save["coins"]["value"] = 500;
            save["shop"]["endUnixTime"] = Now + 900;
        });
        Assert.Contains("[ShopOffer 14:5", Do("wait 5", "show"));
        string shown = Do("click ShopOffer", "wait 2", "show");
        Assert.Contains("OfferTime: Special offer for 14m 5", shown);
        Assert.Contains("OfferBar = 1", shown);
        ShopItem first = Named("Item0").GetComponent<ShopItem>();
        // A power's index is its owned count, so one purchase adds one.
        int owned = Save.GetPower(first.item.type).index;
        Assert.Contains("WonCount: x1", Do("click Buy", "show"));
        Assert.Equal(500 - first.item.value, Save.coins.Value);
        Assert.Equal(owned + 1, Save.GetPower(first.item.type).index);
        Do("click Collect", "wait 3");
        // The bought item's Buy button, found by its price label, stays disabled after Collect.
        Assert.False(Named("Buy", first.item.value.ToString()).GetComponent<UnityEngine.UI.Button>().interactable);

        // Prices are stored with the items and must not be rolled again when the shop is reopened.
        int[] prices = Save.GetItems().Select(i => i.value).ToArray();
        Do("click Back", "wait 2", "click ShopOffer", "wait 2");
        Assert.Equal(prices, Save.GetItems().Select(i => i.value).ToArray());
        // Two more purchases end the offer: the menu returns, the shop is locked and its button is
        // gone.
        Do("click Buy", "wait 2", "click Collect", "click Buy", "wait 2", "click Collect", "wait 2");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Save.GetShop().isUnlocked);
        Assert.DoesNotContain("[ShopOffer", Do("show"));
        NoErrors();
    }

    [Fact]
    public void EachChestOpensToABoosterPrizeSizedByItsPriceAndTheLastEndsTheOffer()
    {
        // Three enabled chests priced 250, 500 and 750, with 5000 coins to spend.
        Restart(save =>
        {
            save["coins"]["value"] = 5000;
            save["chest"]["endUnixTime"] = Now + 900;
            save["chests"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { 250, 500, 750 }.Select((value, pos) =>
                new ShopChest.Chest { value = value, hasMoney = true, isEnabled = true, pos = pos }));
        });
        string shown = Do("wait 5", "click ChestOffer", "wait 2", "show");
        Assert.Contains("[Open 250]", shown);
        Assert.Contains("[Open 500]", shown);
        Assert.Contains("[Open 750]", shown);
        // Boosters held before opening: those set for the level plus the counts of power types 0
        // to 6.
        int owned = Save.GetPowersInLevel().Count + Enumerable.Range(0, 7).Sum(t => Save.GetPower(t).index);
        // WonCount reads as x followed by a number, so the first character is dropped before
        // parsing.
        int Won() => int.Parse(Named("WonCount").GetComponent<TMPro.TMP_Text>().text.Substring(1));
        int won = 0;
        foreach (string chest in new[] { "250", "500", "750" })
        {
            Do("click " + chest, "wait 3.5");
            Assert.True(Won() >= 1);
            won += Won();
            Do("click Collect");
        }
        // The coins are 5000 minus 1500 for the three chests.
        Assert.Equal(3500, Save.coins.Value);
        // endScale is private, so it is read by reflection. Every chest effect must end at a scale
        // of 3, 0.5 or 1.
        var endScale = typeof(EffectNearChest).GetField("endScale", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.All(Engine.All.Select(g => g.GetComponent<EffectNearChest>()).Where(e => e != null),
            e => Assert.Contains(((Vector3)endScale.GetValue(e)).x, new[] { 3f, 0.5f, 1f }));
        // The power counts must grow by exactly the total shown in WonCount.
        Assert.Equal(owned + won, Enumerable.Range(0, 7).Sum(t => Save.GetPower(t).index));
        // After the last chest, the offer closes into the menu with the chest locked.
        Do("wait 3");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Save.GetChest().isUnlocked);
        NoErrors();
    }

    /// <summary>
    /// 1000 coins give 25, 50 and 75 percent. 1234 coins give 308.5, 617 and 925.5, which land on
    /// the nearest five as 310, 615 and 925. With 0 coins the minimums 200, 275 and 310 apply.
    /// </summary>
    [Theory]
    [InlineData(0, new[] { 200, 275, 310 })]
    [InlineData(1000, new[] { 250, 500, 750 })]
    [InlineData(1234, new[] { 310, 615, 925 })]
    public void ChestPricesAreSharesOfTheCoinsWithAMinimum(int coins, int[] prices)
    {
        Restart(save =>
        {
            save["coins"]["value"] = coins;
            save["chest"]["endUnixTime"] = Now + 900;
        });
        Do("wait 5", "click ChestOffer", "wait 2");
        Assert.Equal(prices, Save.GetChests().Select(c => c.value).ToArray());
    }

    [Fact]
    public void ItemPricesFollowTheAverageCoinsRoundedToFive()
    {
        Restart(save => save["shop"]["endUnixTime"] = Now + 900);
        Do("wait 5", "click ShopOffer", "wait 2");
        OpenningChestPanel.Prize prizes = Named("ChestPanel").GetComponent<OpenningChestPanel>().GetPrizes();
        foreach (ShopItem.Item item in Save.GetItems())
        {
            // Default value times 40/30, rounded, then rounded to the nearest five. For example,
            // 50 gives 66.67, then 67, then 65.
            int expected = Mathf.RoundToInt(prizes.itemsToWin[item.type].defaultValue * 40 / 30f);
            Assert.Equal(Mathf.RoundToInt(expected / 5f) * 5, item.value);
            // Type 5 is never offered, and no shop item has hasMoney set.
            Assert.NotEqual(5, item.type);
            Assert.False(item.hasMoney);
        }
    }

    [Fact]
    public void UnlockingLevelsOpensTimedOffersThatEndInTheMenu()
    {
        Do("wait 5");
        // Unlocking through level 4 opens the shop offer, and through level 8 the chest offer. The
        // level before each threshold is checked as well.
        Save.UnlockNextLevelByLevel(2);
        Save.UnlockNextLevelByLevel(3);
        Assert.False(Save.GetShop().isUnlocked);
        Save.UnlockNextLevelByLevel(4);
        Assert.True(Save.GetShop().isUnlocked);
        Assert.False(Save.GetChest().isUnlocked);
        foreach (int level in new[] { 5, 6, 7 })
        {
            Save.UnlockNextLevelByLevel(level);
            Assert.False(Save.GetChest().isUnlocked);
        }
        Save.UnlockNextLevelByLevel(8);
        Assert.True(Save.GetChest().isUnlocked);
        // The new chest offer appears in the menu with a fresh countdown at 14:5x.
        Assert.Contains("[ChestOffer 14:5", Do("wait 1", "show"));

        // This offer ends eight seconds from now. Opened two seconds in, it times out in the Shop
        // scene and returns to the menu with the chest locked.
        Restart(save =>
        {
            save["lastSuccesLevel"] = 7;
            save["chest"]["endUnixTime"] = Now + 8;
        });
        Do("wait 2", "click ChestOffer", "wait 2");
        Assert.Equal("Shop", Engine.SceneName);
        Do("wait 6");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.False(Save.GetChest().isUnlocked);
    }

    [Fact]
    public void MissionProgressStopsAtItsTarget()
    {
        Do("wait 5", "click Missions", "wait 2");
        // Mission 2's data is read before its progress is pushed far past its target with 40.
        Mission.MissionStruct clear = Named("Mission2").GetComponent<Mission>().GetMissionData();
        Save.SetMissionTarget(2, 8, 40);
        Do("click Back", "wait 2", "click Missions", "wait 2");
        // targetState stops at target, and the mission then counts as complete.
        Assert.Equal(clear.target, Named("Mission2").GetComponent<Mission>().GetMissionData().targetState);
        Assert.True(Save.IsAnyMissionComplete());
    }
}
