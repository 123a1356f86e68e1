/*
 * Builds the missions and shop screens. The missions screen lists four Mission rows under a tagged
 * Missions object, whose Missions component holds three reward tables. Each row gets that parent
 * set afterwards and its reward button wired to TakeReward. The shop screen has coins, an offer
 * timer, a shopkeeper, a win panel, a chest-opening panel, three items tagged Items and three
 * chests tagged Chests, tied together by Shop and OpenningItemPanel. Back gives both screens a
 * button that reopens MainMenu.
 */
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Entries 1 to 7 follow the level screen's Colours order, so a piece type number indexes its
    /// key directly.
    /// </summary>
    private static readonly string[] JewelIds = { "", "GreenKey", "BlueKey", "PurpleKey", "OrangeKey", "RedKey", "WhiteKey", "YellowKey" };

    private static void Back(Transform canvas)
    {
        Button back = Button("Back", canvas);
        On(back, Add<OpenScene>(back.gameObject, "buttonClick", Clip("click")), "OpenSceneByName", "MainMenu");
    }

    public static void MissionsScene()
    {
        Transition();
        Transform prefabs = Prefabs();
        Transform canvas = Canvas("MissionsCanvas").transform;
        TopBar(canvas, prefabs);
        Back(canvas);
        // This XP template is handed to every mission as xpPrefab, next to a coin template.
        GameObject xp = Obj("XP", prefabs);
        Add<Image>(xp, "sprite", Sprite("xp"));
        Add<XPObject>(xp);
        GameObject list = Obj("Missions", canvas, tag: "Missions");
        Mission[] missions = Enumerable.Range(0, 4).Select(i =>
        {
            // The rows sit at y 300, 100, -100 and -300.
            GameObject mission = Obj("Mission" + i, list.transform, 0, 300 - 200 * i);
            // Reward must stay the row's first child, because the wiring below finds it with
            // GetChild(0).
            Button reward = Button("Reward", mission.transform);
            return Add<Mission>(mission, "coinsText", Text("RewardCoins", reward.transform), "xpText", Text("RewardXP", reward.transform),
                "missionName", Text("MissionName", mission.transform, locationId: ""), "targetText", Text("Progress", mission.transform),
                "targetImage", Image("ProgressBar", mission.transform), "missionImage", Image("MissionIcon", mission.transform),
                "rewardButton", reward, "cg", Add<CanvasGroup>(mission), "coinOnButton", Image("CoinIcon", reward.transform),
                "fireOnButton", Image("XPIcon", reward.transform), "jewelIds", JewelIds, "coinPrefab", CoinPrefab(prefabs), "xpPrefab", xp,
                "coinValue", 10, "xpValue", 5);
        }).ToArray();
        // The tables are parallel by tier. Collect missions need 20, 40 or 60 and pay 20, 40 or 60
        // coins with 10, 20 or 30 XP. Clear missions need 2, 3 or 5, and the daily mission has a
        // single tier.
        Missions parent = Add<Missions>(list, "sprts", Sprites("mission", 9),
            "collectMissionData", Make<Missions.MissionData>("target", new[] { 20, 40, 60 }, "coinsRewart", new[] { 20, 40, 60 }, "xpRewart", new[] { 10, 20, 30 }),
            "clearMissionData", Make<Missions.MissionData>("target", new[] { 2, 3, 5 }, "coinsRewart", new[] { 30, 45, 75 }, "xpRewart", new[] { 15, 25, 40 }),
            "dailyMissionData", Make<Missions.MissionData>("target", new[] { 1 }, "coinsRewart", new[] { 25 }, "xpRewart", new[] { 10 }),
            "missions", Make<Missions.MissionArray>("missions", missions));
        foreach (Mission mission in missions)
        {
            // The parent exists only after the missions array is built, so it is set into each
            // mission here.
            Set(mission, new object[] { "missionsParent", parent });
            On(mission.transform.GetChild(0).GetComponent<Button>(), mission, "TakeReward");
        }
    }

    public static void ShopScene()
    {
        Transition();
        Transform canvas = Canvas("ShopCanvas").transform;
        // ReloadValues sits on the coins text object.
        Add<ReloadValues>(Add<TMP_Text>(Obj("Coins", canvas, -400, 900, "Coins")).gameObject);
        Back(canvas);
        GameObject time = Obj("Time", canvas, 0, 700, "Time");
        OpenScene open = Add<OpenScene>(time);
        // Timer uses an OpenScene on the same Time object.
        Add<Timer>(time, "text", Text("OfferTime", time.transform, locationId: "SpecialOfferForKey"), "slider", Add<Slider>(Obj("OfferBar", time.transform)), "os", open);
        GameObject keeper = Obj("Shopkeeper", canvas);
        Add<Skeleton>(keeper, "skeletonAnimation", Add<SkeletonAnimation>(keeper), "skeletonAnimationIdle", Animations("idle", 2), "skeletonAnimationWow", Animations("wow", 2));

        // The win panel starts inactive.
        GameObject win = Obj("WinPanel", canvas, active: false);
        Add<WinPanelShop>(win, "itemImage", Image("WonBooster", win.transform), "countText", Text("WonCount", win.transform));
        Button collect = Button("Collect", win.transform);

        GameObject chestPanel = Obj("ChestPanel", canvas, active: false);
        Image chestImage = Image("OpenedChest", chestPanel.transform);
        // Adds four effects, Fog0 to Fog3, at x 0, 100, 200 and 300 with Direction 0 to 3, and the
        // even indexes also scale. The seven prize items pair the booster0 to booster6 sprites
        // with values 40, 30, 35, 45, 50, 60 and 25.
        OpenningChestPanel opening = Add<OpenningChestPanel>(chestPanel, "bg", Image("ChestBackground", chestPanel.transform), "chest", chestImage,
            "cg", Add<CanvasGroup>(chestPanel), "effect", Group("Flash", chestPanel.transform, 0),
            "smoothTime", 0.25f, "smoothTimeChest", 0.25f, "smoothTimeEffect", 0.25f, "openClip", Clip("open"), "pulseClip", Clip("pulse"),
            "fogsAndQMarks", Enumerable.Range(0, 4).Select(i => Add<EffectNearChest>(Obj("Fog" + i, chestPanel.transform, 100 * i, 0),
                "hasToOpen", true, "hasToScale", i % 2 == 0, "direction", (EffectNearChest.Direction)i)).ToArray(),
            "bgOpened", Sprite("bgOpened"), "chestOpened", Sprite("chestOpened"), "winPanel", win,
            "prizeItem", Make<OpenningChestPanel.Prize>("itemsToWin", Enumerable.Range(0, 7).Select(i =>
                Make<OpenningChestPanel.Item>("defaultValue", new[] { 40, 30, 35, 45, 50, 60, 25 }[i], "sprite", Sprite("booster" + i))).ToArray()));
        // Collect gets two handlers: the win panel is turned off first, then the chest panel.
        On(On(collect, win, "SetActive", false), chestPanel, "SetActive", false);

        GameObject items = Obj("Items", canvas, tag: "Items");
        ShopItem[] shopItems = Enumerable.Range(0, 3).Select(i =>
        {
            // Items sit at x -300, 0 and 300, the same spacing the chests use below.
            GameObject item = Obj("Item" + i, items.transform, -300 + 300 * i, 0);
            Button buy = Button("Buy", item.transform);
            ShopItem shopItem = Add<ShopItem>(item, "itemImage", Image("Booster", item.transform), "priceText", Text("Price", buy.transform),
                "itemText", Text("BoosterName", item.transform, locationId: ""), "buyButton", buy, "cg", Add<CanvasGroup>(item), "winPanel", win,
                "coinsClip", Clips("coins", 2));
            On(buy, shopItem, "BuyItem");
            return shopItem;
        }).ToArray();
        // Links the win panel, the chest-opening component and the three shop items.
        Add<OpenningItemPanel>(items, "winPanel", win, "ochp", opening, "sis", shopItems);

        GameObject chests = Obj("Chests", canvas, tag: "Chests");
        for (int i = 0; i < 3; i++)
        {
            GameObject chest = Obj("Chest" + i, chests.transform, -300 + 300 * i, 0);
            Button buy = Button("Open", chest.transform);
            // Each chest gets the percentages 0.25, 0.5 and 0.75 and a minimum price of 200, and
            // opens the shared chest panel.
            ShopChest shopChest = Add<ShopChest>(chest, "glowImage", Image("Glow", chest.transform),
                "glowsSprites", Make<ShopChest.Sprts>("on", Sprite("glowOn"), "off", Sprite("glowOff")), "chestImage", Image("Chest", chest.transform),
                "chestsSprites", Make<ShopChest.Sprts>("on", Sprite("chestOn"), "off", Sprite("chestOff")), "priceText", Text("Price", buy.transform),
                "buyButton", buy, "cg", Add<CanvasGroup>(chest), "openChestPanel", chestPanel, "percentage", new[] { 0.25f, 0.5f, 0.75f }, "minimumChestPrice", 200);
            On(buy, shopChest, "OpenChest");
        }
        // Shop gets both the item group and the chest group.
        Add<Shop>(Obj("Shop", canvas), "bonusItems", items, "chestItems", chests);
    }
}
