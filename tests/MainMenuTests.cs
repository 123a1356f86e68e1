/*
 * Drives the main menu through text commands sent to the host, then checks the printed screen
 * text, the scene name, the live save and the game objects that result. Each test begins with the
 * fresh host and data folder that the Play base creates. Restart quits, edits the saved JSON and
 * starts a new host, so a test can begin from a chosen save state. Wait commands let loading bars,
 * transitions and panels finish before the next show or click. Several tests end with NoErrors,
 * which requires that the engine logged no errors along the way.
 */
using System;
using System.Linq;
using TMPro;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests : Play
{
    [Fact]
    public void StartLoadsTheMenuThroughTheLoadingBarOnlyOnce()
    {
        // Right after start, with no waits, the loading bar reads 30%. Six seconds later the menu
        // has replaced it, showing zeroed counters, tier 1 and the menu music.
        Assert.Contains("LoadingText: 30%", Do("show"));
        string shown = Do("wait 6", "show");
        Assert.DoesNotContain("LoadingText", shown);
        Assert.Contains("Coins: 0", shown);
        Assert.Contains("TierLevel: 1", shown);
        Assert.Contains("XP: 0/100", shown);
        Assert.Contains("music: menuMusic", shown);
        // The map opens positioned so that the level 4 button lies within 0.4 of y = 0.
        Assert.InRange(Named("LevelButton", "4").transform.position.y, -0.4f, 0.4f);

        // The Back click made while the one-second Missions transition is still running only
        // prints that the screen is covered.
        Assert.Equal("the screen is covered\n", Do("click Missions", "wait 1", "click Back"));
        // A round trip to Missions and back must not bring the loading bar back. Exactly one
        // Data-tagged object, the one carrying SaveData, must survive the scene changes.
        shown = Do("wait 2", "click Back", "wait 2", "show");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.DoesNotContain("LoadingText", shown);
        Assert.Single(GameObject.FindGameObjectsWithTag("Data"));
        NoErrors();
    }

    [Fact]
    public void QuitSavesAndTheNextStartReadsItBack()
    {
        // Each change made before quitting should appear in the JSON that quit writes.
        Do("wait 5", "click AddCoins", "click Settings", "click NextLang", "slide MusicSlider 0.4");
        Do("quit");
        Assert.False(Host.Running);
        string save = SaveFile;
        // Substring checks on the raw JSON. AddCoins took coins from 0 to 30, and one NextLang
        // step moved the language index from 0 to 1. The collection keys only need to be present.
        foreach (string field in new[] { "\"coins\":{\"value\":30", "\"lastUnlockedLevel\":1", "\"missions\":[]", "\"tierSystem\"", "\"powers\"", "\"items\"", "\"chests\"", "\"language\":1", "\"volume\":0.4" })
        {
            Assert.Contains(field, save);
        }
        // Start builds a new host on the same DataDir, so it loads the save file that quit just
        // wrote.
        Start();
        Assert.Contains("Coins: 30", Do("wait 5", "show"));
        Assert.Equal(1, Save.GetLanguage());
        Assert.Equal(0.4f, Save.GetMusic().volume);
    }

    [Fact]
    public void ASaveThatUnlocksPastTheLastWonLevelIsDroppedForANewGame()
    {
        // lastUnlockedLevel is pushed to 3 with no matching won level. The whole save is expected
        // to be discarded, so the 500 coins are gone as well.
        Restart(save =>
        {
            save["coins"]["value"] = 500;
            save["lastUnlockedLevel"] = 3;
        });
        Assert.Contains("Coins: 0", Do("wait 5", "show"));
        Assert.Equal(1, Save.GetLastUnlockedLevel());
    }

    [Fact]
    public void LanguagesComeFromTheLocalesAndAreSaved()
    {
        // Restart with no edit reloads the unchanged save, so settings start from a loaded game
        // rather than from the first run.
        Restart();
        Do("wait 5", "click Settings");
        Assert.Contains("LanguageName: English", Do("show"));
        // The language list wraps around. PrevLang from English at index 0 lands on Русский, and
        // NextLang from there returns to English.
        Assert.Contains("LanguageName: Русский", Do("click PrevLang", "show"));
        Assert.Contains("LanguageName: English", Do("click NextLang", "click NextLang", "click PrevLang", "show"));
        Do("click NextLang", "click NextLang");
        // Two NextLang steps from English land on index 2, and the level panel title then reads in
        // Spanish.
        Assert.Contains("LevelTitle: Nivel 1", Do("click 1", "show"));
        Do("click Missions", "wait 2", "click Back", "wait 2");
        Assert.Equal(2, Save.GetLanguage());
        Assert.Contains("LanguageName: Español", Do("click Settings", "show"));

        Location location = Get<Location>("Localisation");
        // GetStringWithID fills the two arguments, a count and a colour, into the Spanish mission
        // template.
        Assert.Equal("Recoge 20 joyas rojas", location.GetStringWithID("MissionCollectKey", "20", "rojas"));
        System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
        // While the saved language is 2, setting the system culture to de-DE does not change it.
        // Once the save is set to 0, the same call picks index 1.
        location.SetLanguageBySystem();
        Assert.Equal(2, Save.GetLanguage());
        Assert.Equal("Recoge 20 joyas rojas", location.GetStringWithID("MissionCollectKey", "20", "rojas"));
        Save.SetLanguage(0);
        location.SetLanguageBySystem();
        Assert.Equal(1, Save.GetLanguage());
    }

    /// <summary>The numbers of the level buttons on the map, from the bottom map up.</summary>
    private static int[] LevelsOnMap() => Named("Maps").transform.Cast<Transform>().Reverse()
        .SelectMany(map => map.Cast<Transform>().Where(b => b.name == "LevelButton" && b.gameObject.activeSelf))
        .Select(b => int.Parse(Host.Label(b.gameObject))).ToArray();

    [Fact]
    public void TheMapNumbersItsLevelsAndScrollsAcrossTheRiver()
    {
        // From the starting position, one scroll down shows the bottom map with levels 1 to 20 in
        // order. Only level 1 can be clicked.
        Do("wait 5", "scroll down");
        Assert.Equal(Enumerable.Range(1, 20), LevelsOnMap());
        Assert.True(Named("LevelButton", "1").GetComponent<Button>().interactable);
        Assert.False(Named("LevelButton", "2").GetComponent<Button>().interactable);
        // After UnlockLevels and a trip through Missions, levels 5 and 10 carry the boss sprites,
        // 11 shows as unlocked and 12 stays locked. Coins read 30 from AddCoins alone.
        Do("click UnlockLevels", "click AddCoins", "click Missions", "wait 2", "click Back", "wait 3");
        Assert.Equal("smallBoss", Named("LevelButton", "5").GetComponent<Image>().sprite.name);
        Assert.Equal("bigBoss", Named("LevelButton", "10").GetComponent<Image>().sprite.name);
        Assert.Equal("unlocked", Named("LevelButton", "11").GetComponent<Image>().sprite.name);
        Assert.False(Named("LevelButton", "12").GetComponent<Button>().interactable);
        Assert.Equal(30, Save.coins.Value);

        Assert.Contains("LevelTitle: Level 2", Do("click 2", "show"));
        Do("click Close", "wait 3");
        // After the level 2 panel is opened and closed, child 1 is shown on button 2 and hidden on
        // button 1.
        Assert.True(Named("LevelButton", "2").transform.GetChild(1).gameObject.activeSelf);
        Assert.False(Named("LevelButton", "1").transform.GetChild(1).gameObject.activeSelf);

        // Seven scrolls up reach the map holding levels 21 to 40. Its first child is named River,
        // and no bridge button is showing.
        for (int i = 0; i < 7; i++)
        {
            Do("scroll up");
        }
        Assert.Equal(Enumerable.Range(21, 20), LevelsOnMap());
        Assert.StartsWith("River", Named("Maps").transform.GetChild(0).name);
        Assert.DoesNotContain("[Bridge", Do("show"));
        // Every step back down must still show one consecutive run of level numbers, so maps never
        // mix or skip levels while scrolling. After seven steps the bottom map is back.
        for (int i = 0; i < 7; i++)
        {
            int[] shown = LevelsOnMap();
            Assert.Equal(Enumerable.Range(shown[0], shown.Length), shown);
            Do("scroll down");
        }
        Assert.Equal(Enumerable.Range(1, 20), LevelsOnMap());
        NoErrors();
    }

    [Fact]
    public void TheBridgeOpensTheLevelsPastTheRiverOnlyFromItsTierLevel()
    {
        // With level 20 won and tier level 2, the Bridge click unlocks level 21 directly, and
        // level 21 opens from the same menu.
        Restart(save =>
        {
            save["lastUnlockedLevel"] = 20;
            save["lastSuccesLevel"] = 20;
            save["tierSystem"]["currentLevel"] = 2;
        });
        Do("wait 5", "click Bridge");
        Assert.Equal(21, Save.GetLastUnlockedLevel());
        Assert.Contains("LevelTitle: Level 21", Do("scroll up", "click 21", "show"));
        Assert.Equal("MainMenu", Engine.SceneName);

        // With tier level 1 and the next bridge at 21, the click leaves 20 as the last unlocked
        // level and goes to the Missions scene instead.
        Restart(save =>
        {
            save["lastUnlockedLevel"] = 20;
            save["nextBridgeToUnlock"] = 21;
            save["tierSystem"]["currentLevel"] = 1;
        });
        Do("wait 5", "click Bridge", "wait 2");
        Assert.Equal(20, Save.GetLastUnlockedLevel());
        Assert.Equal("Missions", Engine.SceneName);
        NoErrors();
    }

    [Fact]
    public void TheLevelPanelShowsTheGoalsAndPlaysWithTheChosenBoosters()
    {
        // A power index of 120 counts as holding 120 of booster 2, which the booster list caps as
        // 99+.
        Restart(save => save["powers"][2]["index"] = 120);
        string shown = Do("wait 5", "click 1", "show");
        Assert.Contains("LevelTitle: Level 1", shown);
        Assert.Contains("Count: 10", shown);
        shown = Do("click Boosters", "show");
        Assert.Contains("[Booster2 99+]", shown);
        Assert.Contains("[Booster0 3]", shown);
        // InfoPanel is found among the level panel's siblings, and it must be inactive four
        // seconds after CloseInfo.
        Do("click Info", "click CloseInfo", "wait 4");
        Assert.False(Named("LevelPanel").transform.parent.Cast<Transform>().First(t => t.name == "InfoPanel").gameObject.activeSelf);
        // Slot 1 gets booster 2 and slot 2 gets booster 4. After Exit, Booster0 is no longer
        // shown.
        Do("click Slot1", "click Booster2", "click Slot2", "click Booster4", "click Exit", "wait 2");
        Assert.DoesNotContain("[Booster0", Do("show"));
        Do("click Play", "wait 2");
        Assert.Equal("Level", Engine.SceneName);
        // Play carries the two chosen boosters into the Level scene in slot order, and the third
        // power slot stays hidden.
        Assert.Equal(new[] { 2, 4 }, Save.GetPowersInLevel().Select(p => p.type).ToArray());
        Assert.Equal(2, Named("Power0").GetComponent<PowerInGame>().type);
        Assert.Equal(4, Named("Power1").GetComponent<PowerInGame>().type);
        Assert.False(Named("Power2").activeSelf);
        NoErrors();
    }

    [Fact]
    public void AFullXPBarGivesItsPrizeAndTheNextTierLevel()
    {
        Do("wait 5");
        // The stage 0 house may use the A or the B sprite. Replace makes both variants compare as
        // houseA0.
        Assert.Equal("houseA0", Named("House").GetComponent<Image>().sprite.name.Replace("houseB", "houseA"));
        // 60 of 100 XP moves the house to its stage 1 sprite. Adding 40 more fills the bar and
        // enables Prize.
        Save.AddXP(60);
        Assert.Contains("XP: 60/100", Do("show"));
        Assert.EndsWith("1", Named("House").GetComponent<Image>().sprite.name);
        Save.AddXP(40);
        Assert.True(Named("Prize").GetComponent<Button>().interactable);
        Do("click Prize", "wait 2");
        // Claiming the prize takes coins from 0 to 85. The next tier level needs 125 XP, and its
        // bar starts at 0.
        Assert.Equal(85, Save.coins.Value);
        Assert.Equal(2, Save.GetTierSystem().currentLevel);
        Assert.Contains("XP: 0/125", Do("show"));
    }

    [Fact]
    public void TheWheelCountsDownItsEightHours()
    {
        Do("wait 5");
        Assert.True(Named("WheelMark").activeSelf);
        // StartCountWheelTime starts the eight-hour countdown and records a notification with the
        // ready title. Two seconds in, the timer reads 7:59:5x, and the wheel mark is gone once
        // the menu reloads.
        Save.StartCountWheelTime();
        Assert.Equal("The wheel is ready!", AndroidNotificationCenter.Sent.Last().Title);
        Assert.Contains("WheelTime: 7:59:5", Do("wait 2", "show"));
        Do("click Missions", "wait 2", "click Back", "wait 3");
        Assert.False(Named("WheelMark").activeSelf);
        // A save whose wheel ends two seconds from now has run out during the five-second wait, so
        // no timer is shown.
        Restart(save => save["wheel"]["endUnixTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 2);
        Do("wait 5");
        Assert.DoesNotContain("WheelTime", Do("show"));
    }

    [Fact]
    public void SettingsSetAndMuteTheVolumes()
    {
        // A music slider at 0 switches to the musicOff icon and silences the Music source.
        Do("wait 5", "click Settings", "slide MusicSlider 0");
        Assert.Equal("musicOff", Named("MusicIcon").GetComponent<Image>().sprite.name);
        Assert.Equal(0, Get<AudioSource>("Music").volume);
        // The Sound button mutes the Sounds source. Unmuting gives the source 0.3 for a slider of
        // 0.6, while the save keeps 0.6 with mutedByButton false.
        Do("slide SoundSlider 0.6", "click Sound");
        Assert.Equal(0, Get<AudioSource>("Sounds").volume);
        Assert.Equal("soundOff", Named("SoundIcon").GetComponent<Image>().sprite.name);
        Do("click Sound");
        Assert.Equal(0.3f, Get<AudioSource>("Sounds").volume, 3);
        Do("click CloseSettings", "wait 3");
        Assert.DoesNotContain("[Music]", Do("show"));
        Do("quit");
        Assert.Contains("\"sound\":{\"mutedByButton\":false,\"volume\":0.6", SaveFile);
    }

    [Fact]
    public void MenuHelpersRollPlayAndRender()
    {
        Do("wait 5");
        AudioSource sounds = Get<AudioSource>("Sounds");
        int played = sounds.Played.Count;
        // Menu toggles a rolling panel. After one click and four seconds Settings is hidden, and a
        // second click shows it again.
        Do("click Settings", "click CloseSettings", "click Menu", "wait 4");
        Assert.DoesNotContain("[Settings]", Do("show"));
        Assert.Contains("[Settings]", Do("click Menu", "wait 4", "show"));
        Assert.Contains(sounds.Played.Skip(played), clip => clip.name == "click");
        // The cutout image must render with a material whose _StencilComp is 6.
        Assert.Equal(6, Engine.All.First(g => g.name == "Cutout").GetComponent<ImageCutoutUI>().materialForRendering.GetInt("_StencilComp"));
        TMP_Text coins = Named("Coins").GetComponent<TMP_Text>();
        // Clearing the coins text and toggling the object shows that re-enabling it rewrites the
        // counter from the save.
        coins.text = "";
        coins.gameObject.SetActive(false);
        coins.gameObject.SetActive(true);
        Assert.Equal("0", coins.text);

        // Host.Run is called once so the state can be checked mid-transition. The scene is still
        // MainMenu, the overlay is almost opaque, and the transition1 sound has played.
        Host.Run("click Missions");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.True(Get<CanvasGroup>("Transition").alpha > 0.9f);
        Assert.Equal("transition1", sounds.Played.Last(c => c.name.StartsWith("transition")).name);
        NoErrors();
    }
}
