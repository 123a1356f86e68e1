/*
 * Builds the main menu, plus the Canvas helper every scene uses. The map is a scroll view over six
 * instances of four templates: three maps and a river. A MapSpawner takes the on-screen list and
 * is driven by the scroll's value-changed event and by BeginDrag and EndDrag triggers. The spawner
 * is added before the level panel exists, so the panel reference is set into it afterwards. The
 * level panel with its three slots and seven boosters, the info panel and the settings panel start
 * inactive and are opened from buttons; offers, missions, the wheel, a rolling menu, a cut-out
 * image and the loading screen follow.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The canvas object takes the tag as its name. Scaling by 0.005 turns a layout 1080 units wide
    /// into 5.4 world units.
    /// </summary>
    private static GameObject Canvas(string tag)
    {
        GameObject canvas = Obj(tag, tag: tag);
        canvas.transform.localScale = Vector3.one * 0.005f;
        Add<Canvas>(canvas);
        Add<GraphicsSetting>(canvas);
        Add<SafeArea>(canvas);
        return canvas;
    }

    public static void MainMenuScene()
    {
        Data();
        Transition();
        Transform prefabs = Prefabs();
        Transform canvas = Canvas("MainMenu").transform;
        TopBar(canvas, prefabs);

        // Map: six maps on screen, the river on top
        GameObject[] mapPrefabs = Enumerable.Range(0, 3).Select(i => MapPrefab("Map" + (i + 1), prefabs)).Append(RiverPrefab(prefabs)).ToArray();
        GameObject scroll = Obj("Map", canvas);
        GameObject maps = Obj("Maps", scroll.transform);
        Add<LayoutGroup>(maps);
        ((RectTransform)maps.transform).sizeDelta = new Vector2(1080, 6 * 1030);
        // The indexes pick templates in child order, and 3 is the river, so the children are
        // River, Map2, Map1, Map3, Map2, Map1. That makes six rows of 1030, matching the 6 * 1030
        // content height.
        MapInfo[] onScreen = new[] { 3, 1, 0, 2, 1, 0 }.Select(i => Object.Instantiate(mapPrefabs[i], Vector3.zero, Quaternion.identity, maps.transform).GetComponent<MapInfo>()).ToArray();
        // The river's RiverLogic gets the map instance created right after it, onScreen[1].
        onScreen[0].GetComponent<RiverLogic>().mapAfterBridge = onScreen[1];
        ScrollRect scrollRect = Add<ScrollRect>(scroll, "content", (RectTransform)maps.transform);
        // 0 is the bottom of the content, so the view opens on the lowest maps; Host's "scroll up"
        // moves it to 1.
        scrollRect.verticalNormalizedPosition = 0;
        TouchDetector touch = Add<TouchDetector>(scroll, "sr", scrollRect);
        GameObject mapSystem = Obj("MapSystem", canvas, tag: "MapSystem");
        // MapSpawner receives a list of the six instances, plus the templates, the parent and the
        // scroll view.
        MapSpawner spawner = Add<MapSpawner>(mapSystem, "mapsOnScreen", onScreen.ToList(), "mapPrefabs", mapPrefabs, "mapParent", maps.transform, "scrollRect", scrollRect);
        // On every scroll change, GetScrollVector runs and then Print, in the order added;
        // Host.Scroll raises this event itself.
        scrollRect.onValueChanged.AddPersistentListener(spawner, "GetScrollVector");
        scrollRect.onValueChanged.AddPersistentListener(touch, "Print");
        OnDragEvent drag = Add<OnDragEvent>(scroll);
        // Drag start and end reach the spawner's BeginDrag and EndDrag through these entries,
        // which Host.Scroll fires by event id.
        foreach ((EventTriggerType type, string method) in new[] { (EventTriggerType.BeginDrag, "BeginDrag"), (EventTriggerType.EndDrag, "EndDrag") })
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddPersistentListener(spawner, method);
            drag.triggers.Add(entry);
        }
        // Two canvas buttons call the spawner's AddCoins and UnlockLevels.
        Button("AddCoins", canvas, spawner, "AddCoins");
        Button("UnlockLevels", canvas, spawner, "UnlockLevels");

        // Level panel, boosters and info
        AudioClip[] panelClips = Clips("panel", 2);
        // The level panel and the info panel start inactive, each with a Background and a Window
        // CanvasGroup, and both use the same two panel sounds.
        GameObject levelPanel = Obj("LevelPanel", canvas, active: false);
        CanvasGroup levelBackground = Group("Background", levelPanel.transform);
        CanvasGroup levelWindow = Group("Window", levelPanel.transform);
        Transform goals = Obj("Goals", levelWindow.transform).transform;
        Transform slots = Obj("Slots", levelWindow.transform).transform;
        GameObject infoPanel = Obj("InfoPanel", canvas, active: false);
        InfoPanel info = Add<InfoPanel>(infoPanel, "background", Group("Background", infoPanel.transform), "panel", Group("Window", infoPanel.transform), "transitionClips", panelClips);
        Button("CloseInfo", infoPanel.transform, info, "Close");
        LevelPanel panel = Add<LevelPanel>(levelPanel,
            "background", levelBackground, "panel", levelWindow, "transitionClips", panelClips,
            "levelText", Text("LevelTitle", levelWindow.transform, locationId: "LevelKey"),
            "goalPrefab", GoalPrefab(prefabs), "goalsParent", goals, "powersPanel", slots, "powersInfoPanel", info, "buttonClick", Clip("click"));
        // Play is created wired to SavePowers and then gets Play as a second handler, so
        // SavePowers is wired before Play.
        On(Button("Play", levelWindow.transform, panel, "SavePowers"), panel, "Play");
        Button("Close", levelWindow.transform, panel, "Close");
        // The spawner was created before LevelPanel existed, so its reference is set here.
        Set(spawner, new object[] { "levelPanel", panel });

        GameObject powerPanel = Obj("PowerPanel", levelPanel.transform);
        CanvasGroup boostersBackground = Group("BoostersBackground", powerPanel.transform, 0, false);
        // The Exit and Info buttons and the booster list get CanvasGroups at alpha 0 and are
        // deactivated below; while inactive, Host's Active skips them.
        CanvasGroup exit = Add<CanvasGroup>(Button("Exit", powerPanel.transform).gameObject, "alpha", 0f);
        CanvasGroup infoButton = Add<CanvasGroup>(Button("Info", powerPanel.transform, panel, "OpenInfo").gameObject, "alpha", 0f);
        CanvasGroup boosters = Group("Powers", powerPanel.transform, 0);
        foreach (CanvasGroup hidden in new[] { exit, infoButton, boosters })
        {
            hidden.gameObject.SetActive(false);
        }
        PowerPanel powers = Add<PowerPanel>(powerPanel, "selectedPowersParent", slots, "panel", levelWindow.transform, "levelPanel", levelWindow,
            "bg", boostersBackground, "exitButton", exit, "infoButton", infoButton, "powers", boosters, "transitionClips", panelClips);
        Button("Boosters", levelWindow.transform, powers, "OpenPanel");
        On(exit.GetComponent<Button>(), powers, "ClosePanel");
        // Three slots, Slot1 to Slot3, take type -1, cannot be chosen and call Select. Seven
        // boosters, Booster0 to Booster6, take types 0 to 6, can be chosen and call ToggleSelect.
        // All of them use slots as the selected parent and the booster list as the choosable
        // parent.
        for (int i = 0; i < 3; i++)
        {
            PowerObject(slots, boosters.transform, slots, "Slot" + (i + 1), -1, false, "Select");
        }
        for (int i = 0; i < 7; i++)
        {
            PowerObject(boosters.transform, boosters.transform, slots, "Booster" + i, i, true, "ToggleSelect");
        }

        // Settings
        GameObject settings = Obj("SettingsPanel", canvas, active: false);
        // Host's slide finds these by object name, as in "slide MusicSlider 0.3".
        Slider music = Add<Slider>(Obj("MusicSlider", settings.transform));
        Slider sound = Add<Slider>(Obj("SoundSlider", settings.transform));
        SettingsPanel settingsPanel = Add<SettingsPanel>(settings,
            "background", Group("Background", settings.transform), "panel", Group("Window", settings.transform), "transitionClips", panelClips,
            "soundSlider", sound, "musicSlider", music,
            "soundOn", Sprite("soundOn"), "soundOff", Sprite("soundOff"), "musicOn", Sprite("musicOn"), "musicOff", Sprite("musicOff"),
            "soundImage", Image("SoundIcon", settings.transform), "musicImage", Image("MusicIcon", settings.transform),
            "lang", Make<SettingsPanel.Language>("langImage", Sprites("flag", 7)),
            "langImage", Image("Flag", settings.transform),
            "gl", Text("LanguageName", settings.transform, locationId: "LanguageKey").GetComponent<GetLocation>());
        // Each slider change calls the settings panel handler named for that slider.
        music.onValueChanged.AddPersistentListener(settingsPanel, "OnMusicSchange");
        sound.onValueChanged.AddPersistentListener(settingsPanel, "OnSoundSchange");
        foreach (string method in new[] { "ToggleMusic", "ToggleSound", "NextLang", "PrevLang" })
        {
            // The buttons are named Music, Sound, NextLang and PrevLang, and Host clicks them by
            // these names or by their labels.
            Button(method == "ToggleMusic" ? "Music" : method == "ToggleSound" ? "Sound" : method, settings.transform, settingsPanel, method);
        }
        Button("CloseSettings", settings.transform, settingsPanel, "Close");

        // Offers, missions, wheel, rolling menu, click sounds, cut-out image
        foreach ((string name, int type) in new[] { ("ShopOffer", 0), ("ChestOffer", 1) })
        {
            // ShopOffer (type 0) gets TimerShop and ChestOffer (type 1) gets TimerChest. Both show
            // their time in a text named after the offer and use the OpenScene on the same button.
            Button offer = Button(name, canvas);
            OpenScene open = Add<OpenScene>(offer.gameObject, "buttonClick", Clip("click"));
            TMP_Text time = Text(name + "Time", offer.transform);
            if (type == 0)
            {
                Add<TimerShop>(offer.gameObject, "text", time, "isButton", true, "os", open);
            }
            else
            {
                Add<TimerChest>(offer.gameObject, "text", time, "isButton", true, "os", open);
            }
            // On returns the button, so the chain wires ChangeShopType with the type first and
            // then OpenSceneByName Shop.
            On(On(offer, open, "ChangeShopType", type), open, "OpenSceneByName", "Shop");
        }
        Button missions = Button("Missions", canvas);
        // The Missions button opens the Missions scene, plays one of three tap sounds per click
        // and carries an animated MissionMark.
        On(missions, Add<OpenScene>(missions.gameObject), "OpenSceneByName", "Missions");
        Add<MissionPoint>(missions.gameObject, "point", Add<Animator>(Obj("MissionMark", missions.transform)));
        On(missions, Add<PlayAudioClipsAfterClick>(missions.gameObject, "clips", Clips("tap", 3), "numberOfClipsInClick", 1), "PlayAudio");
        // Tagged WheelTime; its Spin writes to a text on the same object.
        GameObject wheel = Obj("WheelTime", canvas, tag: "WheelTime");
        Add<Spin>(wheel, "text", Add<TMP_Text>(wheel));
        Add<WheelPoint>(Obj("Wheel", canvas), "point", Add<Animator>(Obj("WheelMark", canvas)));
        // The Settings button opens the settings panel through an OpenPanel on a separate
        // SettingsOpener object and also plays a click sound.
        Button settingsButton = Button("Settings", canvas, Add<OpenPanel>(Obj("SettingsOpener", canvas), "panel", settingsPanel), "Open");
        On(settingsButton, Add<PlayAudioClipAfterClick>(settingsButton.gameObject), "PlayAudio", Clip("click"));
        Add<RollingButtons>(settingsButton.gameObject);
        Button menu = Button("Menu", canvas);
        // Menu calls ToggleRoll with false on a RollingButtons that holds the settings and
        // missions buttons.
        On(menu, Add<RollingButtons>(menu.gameObject, "buttons", new[] { settingsButton.gameObject, missions.gameObject }), "ToggleRoll", false);
        Add<ImageCutoutUI>(Obj("Cutout", canvas), "sprite", Sprite("cutout"));

        // Unlike the panels, Loading is created active, with its own CanvasGroup, percentage text,
        // bar, menu music and transition sound.
        GameObject loading = Obj("Loading", canvas);
        Add<Loading>(loading, "cg", Add<CanvasGroup>(loading), "percentageText", Text("LoadingText", loading.transform),
            "slider", Add<Slider>(Obj("LoadingBar", loading.transform)), "menuMusic", Clip("menuMusic"), "transitionClip", Clip("transition"));
    }

    /// <summary>A map of four level buttons; each button's click hands itself to MapInfo.GetLevelNumber.</summary>
    private static GameObject MapPrefab(string name, Transform prefabs)
    {
        // Each map is 1080 by 1030, the row height the Maps content is sized for.
        GameObject map = Obj(name, prefabs);
        ((RectTransform)map.transform).sizeDelta = new Vector2(1080, 1030);
        Image("Background", map.transform);
        MapInfo info = Add<MapInfo>(map, "buttonClick", Clip("click"));
        info.levelsInMap = Enumerable.Range(0, 4).Select(i =>
        {
            Button button = Button("LevelButton", map.transform);
            // x alternates between -100 and 100 while y rises by 200, so i from 0 to 3 gives
            // (-100,-400), (100,-200), (-100,0) and (100,200).
            button.transform.localPosition = new Vector3((i % 2) * 200 - 100, -400 + 200 * i, 0);
            On(button, info, "GetLevelNumber", button);
            // levelsInMap keeps the four buttons in creation order, each with its number text,
            // glow and state sprites.
            return Make<MapInfo.Level>("levelNumText", Text("Number", button.transform), "levelBtn", button,
                "glow", Obj("Glow", button.transform, active: false), "buttonImage", button.GetComponent<Image>(),
                "unlockedLevel", Sprite("unlocked"), "sBossLevel", Sprite("smallBoss"), "bBossLevel", Sprite("bigBoss"));
        }).ToArray();
        return map;
    }

    private static GameObject RiverPrefab(Transform prefabs)
    {
        GameObject river = Obj("River", prefabs);
        ((RectTransform)river.transform).sizeDelta = new Vector2(1080, 1030);
        Image("Background", river.transform);
        // The river's MapInfo is marked isRiver and has no level buttons. Its Bridge button calls
        // UnlockBridge, which Host presses only when asked for Bridge by name.
        Add<MapInfo>(river, "isRiver", true);
        Button bridge = Button("Bridge", river.transform);
        RiverLogic logic = Add<RiverLogic>(river, "bridgeAnimator", Add<Animator>(Obj("BridgeAnim", river.transform)), "button", bridge,
            "buttonText", Text("TierNeeded", bridge.transform), "buttonSprites", Sprites("bridge", 2));
        On(bridge, logic, "UnlockBridge");
        return river;
    }

    private static GameObject GoalPrefab(Transform prefabs)
    {
        // The goal template is used by both the level panel here and the level screen, and each
        // call makes a new one.
        GameObject goal = Obj("Goal", prefabs);
        return Add<GoalData>(goal, "bgSprites", Sprites("goalBg", 2), "image", Image("Icon", goal.transform), "indexText", Text("Count", goal.transform),
            "spritesType", Sprites("goalType", 4), "spritesTypeOthers", Sprites("goalTile", 8), "spritesJewels", Sprites("goalJewel", 8),
            "checkObject", Obj("Check", goal.transform, active: false), "bgImage", Add<Image>(goal)).gameObject;
    }

    /// <summary>
    /// parent receives the button. Slots pass type -1 and boosters 0 to 6, and method is what the
    /// click calls.
    /// </summary>
    private static void PowerObject(Transform parent, Transform choosable, Transform slots, string name, int type, bool canBeChoose, string method)
    {
        Button button = Button(name, parent);
        PowerObject power = Add<PowerObject>(button.gameObject,
            "sprites", BoosterSprites(), "plus", Sprite("plus"), "bgSprts", BoosterBackgrounds(),
            "selectedPowersParent", slots, "canBeChoosenPowersParent", choosable,
            "bgImage", button.GetComponent<Image>(), "image", Image("Icon", button.transform), "indexSprts", Sprites("index", 2),
            "indexImage", Image("IndexBg", button.transform), "indexText", Text("Count", button.transform), "buttonClick", Clip("click"),
            "type", type, "canBeChoose", canBeChoose);
        On(button, power, method);
    }
}
