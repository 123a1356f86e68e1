/*
 * Holds the player's persistent progress and reads it from, and writes it to, a JSON file in the
 * persistent data path. That progress covers coins, level unlocks, missions, XP tiers, powers,
 * shop and chest stock, timed offers, language and audio. When enabled, only the object returned
 * by the "Data" tag lookup reads the file: a missing file leaves the inspector defaults in place,
 * and a present one goes through LoadData, which also pushes values into scene objects found by
 * tag. Either way the AddSecond coroutine then starts ticking the wheel, chest and shop countdowns
 * once a second and closes offers that run out. Other scripts call the setters and Load* methods
 * to sync their UI, and the state is written back on quit, on pause and on Escape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.IO;
using Unity.Notifications.Android;

public class SaveData : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// LoadData replaces this whole object with the saved one, tuning fields included, so inspector
    /// values here only apply when no save file is read.
    /// </summary>
    [Header("Coins")]
    public Coins coins;

    [Header("Level")]
    [SerializeField] private int choosenLevel = 0;
    /// <summary>
    /// Highest level the player may open; IsUnlockedLevel treats every level up to and including
    /// this one as open, and the value starts at 1.
    /// </summary>
    [SerializeField] private int lastUnlockedLevel = 1;
    public int lastSuccesLevel = 0;
    /// <summary>
    /// Level number of the next bridge gate: UnlockNextLevelByLevel refuses levels at or past it,
    /// and a bridge unlock moves it on by 20. A saved 0 is loaded as 21.
    /// </summary>
    public int nextBridgeToUnlock = 0;

    [System.Serializable]
    public class Coins
    {
        /// <summary>
        /// Changed through the Value setter at runtime so the on-screen coin counter is refreshed
        /// with it.
        /// </summary>
        [SerializeField] private int value = 0;
        public int currentLevelPrize = 0;

        public int Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                // Looked up by tag on every set, so the text follows whichever scene is loaded;
                // scenes without a "Coins" object just keep the number.
                GameObject coinsObj = GameObject.FindGameObjectWithTag("Coins");
                if (coinsObj != null) //in the main menu it don't exist
                {
                    coinsObj.GetComponent<TMP_Text>().text = this.value.ToString();
                }
            }
        }

        /// <summary>
        /// Tuning for CalculateCoinsForCurrentLevel: the level 1 prize, the step for an ordinary
        /// level, the larger steps at level 5 and level 10, and the growth rate applied past level
        /// 10.
        /// </summary>
        public int mainValueOnVictory = 25;
        public int normalLevelIncrement = 2;
        public int smallBossLevelIncrement = 4;
        public int bigBossLevelIncrement = 6;
        public float mainValueMultiplierOnVictory = 0.033f;
        public float mainValueReducerOnLose = 0.15f;
        /// <summary>
        /// Ten prize slots used by CalculateCoinsForCurrentLevel. Each call rewrites every slot
        /// before reading it, so the prize depends only on choosenLevel and the tuning values, not
        /// on what was stored here before.
        /// </summary>
        public int[] valuesToCalculate = new int[10];
    }

    [Header("Settings")]
    [SerializeField] private int language = 0;

    [Header("Shop")]
    [SerializeField] private ShopState shopState = ShopState.Shop;

    /// <summary>
    /// Stored and passed as an int (0 is Shop, 1 is Treasures). It decides which countdown
    /// AddSecond and ReloadShopOrChest draw on the shared "Time" timer.
    /// </summary>
    public enum ShopState
    {
        Shop,
        Treasures
    }


    /// <summary>
    /// One average per block of ten levels: index 0 covers levels 0 to 9, index 1 covers 10 to 19,
    /// and so on.
    /// </summary>
    [SerializeField] private int[] avgCoins;

    /// <summary>
    /// Picks the block holding lastUnlockedLevel, e.g. 23 falls in 20..29 and returns avgCoins[2].
    /// It returns 0 when the level lies past the last block.
    /// </summary>
    public int GetAvgCoinsValueForCurrnetMaxLevel()
    {
        for (int i = 0; i < avgCoins.Length; i++)
        {
            if (lastUnlockedLevel >= i * 10 && lastUnlockedLevel < i * 10 + 10)
            {
                return avgCoins[i];
            }
        }
        return 0;
    }

    [Header("Missions")]
    [SerializeField] private List<Mission.MissionStruct> missions;

    /// <summary>
    /// Only currentLevel, currentXP and currentHouseIndex come from the save; requiredXP and
    /// reqXPForCalculations are recomputed by CalculateRequiredXP after every load or level change.
    /// </summary>
    [SerializeField] private TierSystem tierSystem;
    /// <summary>
    /// Compared with CurrentDay in IsAnyMissionComplete; a new save sets it to 0.
    /// </summary>
    public int dailyMissionDay = 0;
    /// <summary>
    /// Number of whole days from DateTime's zero point to today's local date, so it steps up by one
    /// at local midnight.
    /// </summary>
    public static int CurrentDay => (int)(DateTime.Today.Ticks / TimeSpan.TicksPerDay);

    [System.Serializable]
    public class TierSystem
    {
        /// <summary>
        /// Inputs to CalculateRequiredXP: the XP needed at tier 1 and the factor applied once per
        /// later tier.
        /// </summary>
        public int startValueRequiredXp;
        public float multiplier;

        public int currentLevel;
        public int currentXP;
        /// <summary>
        /// requiredXP is the rounded-to-5 amount shown and spent on level up; reqXPForCalculations
        /// keeps the unrounded value.
        /// </summary>
        public int requiredXP;
        public int reqXPForCalculations;
        /// <summary>
        /// A new save sets this to -1.
        /// </summary>
        public int currentHouseIndex;
    }

    [System.Serializable]
    public class Tutorial
    {
        public int level;
        public string key;
        public Sprite sprite;
    }

    [Header("Audio")]
    [SerializeField] private Audio sound;
    [SerializeField] private Audio music;

    [Header("Others")]
    [SerializeField] private Power[] powers;
    [SerializeField] private List<ShopChest.Chest> chests;
    [SerializeField] private List<ShopItem.Item> items;

    /// <summary>
    /// Each offer keeps Unix seconds; AddSecond advances currentUnixTime by one per tick, and the
    /// offer closes once it reaches endUnixTime.
    /// </summary>
    [SerializeField] private TimeOfSpecialOffers wheel;
    [SerializeField] private TimeOfSpecialOffers shop;

    [SerializeField] private TimeOfSpecialOffers chest;

    /// <summary>
    /// Read and written through LoseStreak, which turns a streak of 20 into a free offer.
    /// </summary>
    [SerializeField] private int loseStreak = 0;

    public Tutorial[] tutorials;

    /// <summary>
    /// Registered by scene UI through SetShopButton/SetChestButton. They stay null until then and
    /// are null-checked before every use.
    /// </summary>
    private GameObject shopButton = null;
    private GameObject chestButton = null;

    private GameData gameData;

    /// <summary>
    /// Set true once ReadFile or LoadData has applied state, so other scripts can wait for it.
    /// </summary>
    public bool loaded = false;

    #endregion

    #region Variables setters getters

    /// <summary>
    /// Setting the property recomputes coins.currentLevelPrize; LoadData and UnlockNextLevelByLevel
    /// write the field directly and skip that step.
    /// </summary>
    public int ChoosenLevel
    {
        get => choosenLevel;
        set
        {
            choosenLevel = value;
            CalculateCoinsForCurrentLevel();
        }

    }

    /// <summary>
    /// When the streak reaches 20 it resets to 0 and opens either a chest or a shop offer, with
    /// equal odds.
    /// </summary>
    public int LoseStreak
    {
        get => loseStreak;
        set
        {
            loseStreak = value;
            if(loseStreak >= 20)
            {
                loseStreak = 0;
                // The integer overload excludes the upper bound, so this yields 0 or 1.
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    StartCountChestTime();
                }
                else
                {
                    StartCountShopTime();
                }
            }
        }
    }

    #endregion

    #region Base unity func

    void OnEnable()
    {
        // vSync is turned off because Unity ignores targetFrameRate while vSyncCount is nonzero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 144;
        if (GameObject.FindGameObjectWithTag("Data") != gameObject) return; //a second Data object, in MainMenu again, is destroyed: the kept one holds the game
        ReadFile();
    }

    // Update is called once per frame
    void Update()
    {
        //for pc
        if (Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
            WriteFile();
        }
    }

    #endregion

    #region Set Variables in save data

    public void SetLanguage(int lang)
    {
        language = lang;
    }

    public int GetLanguage()
    {
        return language;
    }

    #region Coins variables

    /// <summary>
    /// Rebuilds prizes from level 1 up to choosenLevel and keeps the one for choosenLevel. With the
    /// field defaults (25, 2, 4, 6, 0.033) the sequence runs: 1→25, 2→27, 3→29, 4→31, 5→35, 6→27,
    /// 7→29, 8→31, 9→33, 10→39. At 0 or below the loop never runs and the previous prize stays.
    /// </summary>
    public void CalculateCoinsForCurrentLevel()
    {
        for(int i = 1; i <= choosenLevel; i++)
        {
            int temp = 0;
            // Levels 1 to 5 form a chain: each adds a step to the previous slot, and level 5 uses
            // the larger small-boss step.
            if(i <= 5)
            {
                if (i == 5)
                {
                    temp = coins.valuesToCalculate[i - 1 - 1] + coins.smallBossLevelIncrement;
                    coins.valuesToCalculate[i - 1] = temp;
                }
                else if (i - 1 == 0)
                {

                    temp = coins.mainValueOnVictory;
                    coins.valuesToCalculate[i - 1] = temp;
                }
                else
                {
                    temp = coins.valuesToCalculate[i - 1 - 1] + coins.normalLevelIncrement;
                    coins.valuesToCalculate[i - 1] = temp;
                }
            }
            else if(i <= 10)
            {
                if (i == 10)
                {
                    temp = coins.valuesToCalculate[i - 1 - 1] + coins.bigBossLevelIncrement;
                    coins.valuesToCalculate[i - 1] = temp;
                }
                else
                {
                    // Levels 6 to 9 start from the slot five levels back (level 6 builds on level
                    // 1's value), while level 10 builds on level 9.
                    temp = coins.valuesToCalculate[i - 5 - 1] + coins.normalLevelIncrement;
                    coins.valuesToCalculate[i - 1] = temp;
                }
            }
            else
            {
                // Past level 10 the level is folded into slot 1..10 by subtracting tens (11→1,
                // 20→10, 21→1). That slot grows by the multiplier, so each later pass compounds on
                // the one before.
                int temp1 = i;
                do
                {
                    temp1 -= 10;
                } while (temp1 > 10);
                // For level 11 with defaults: 25 + round(25 × 0.033 = 0.825) = 26, stored back
                // into slot 0.
                temp = coins.valuesToCalculate[temp1 - 1] + Mathf.RoundToInt((coins.valuesToCalculate[temp1 - 1]) * coins.mainValueMultiplierOnVictory);
                coins.valuesToCalculate[temp1 - 1] = temp;
            }

            if(i == choosenLevel)
            {
                coins.currentLevelPrize = temp;
            }
        }
    }

    #endregion

    #region Shop

    /// <summary>
    /// Casts without a range check; only 0 and 1 match a named state.
    /// </summary>
    public void SetShopState(int num = 0)
    {
        shopState = (ShopState)num;
    }

    public int GetShopState()
    {
        return (int)shopState;
    }

    #region Powers

    [System.Serializable]
    public class Power
    {
        public string name;
        public int type;
        public int index;
        public int pos = 0;

        public bool inUseInLevel = false;
    }

    /// <summary>
    /// Returns the first power of that type, or null when none matches.
    /// </summary>
    public Power GetPower(int type)
    {
        foreach (Power p in powers)
        {
            if (p.type == type)
            {
                return p;
            }
        }
        return null;
    }

    public List<Power> GetPowersInLevel()
    {
        List<Power> temp = new List<Power>();

        foreach (Power p in powers)
        {
            if (p.inUseInLevel) //this power will be used in the level
            {
                temp.Add(p);
            }
        }
        return temp;
    }

    /// <summary>
    /// Updates every power of that type. Passing -1 leaves index or pos unchanged, while
    /// inUseInLevel is always overwritten.
    /// </summary>
    public void SetPower(int type, bool inUseInLevel, int pos = -1, int index = -1)
    {
        foreach (Power key in powers)
        {
            if (key.type == type)
            {
                if (index != -1)
                {
                    key.index = index;
                }
                if(pos != -1)
                {
                    key.pos = pos;
                }
                key.inUseInLevel = inUseInLevel;
            }
        }
    }

    /// <summary>
    /// Rebuilds the in-level selection from the children of powersParent: every power is first
    /// cleared and given pos -1, then marked in use at the pos of a matching child. If several
    /// children match, the last one wins.
    /// </summary>
    public void SetPower(Transform powersParent)
    {
        //resets pos and inUseInLevel of all powers
        foreach (Power power in powers)
        {
            power.inUseInLevel = false;
            power.pos = -1;

            foreach (Transform child in powersParent)
            {
                // Assumes every child carries a PowerObject component.
                PowerObject powerObject = child.gameObject.GetComponent<PowerObject>();
                if (powerObject.type == power.type)
                {
                    power.pos = powerObject.pos;
                    power.inUseInLevel = true;
                }
            }
        }       
    }

    /// <summary>
    /// Adds to the power's index; a result of exactly 0 takes it out of the level. An index of -1
    /// makes no change.
    /// </summary>
    public void AddPowerByType(int type, int index)
    {
        foreach (Power power in powers)
        {
            if (power.type == type)
            {
                if (index != -1)
                {
                    power.index += index;
                    if(power.index == 0)
                    {
                        power.inUseInLevel = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Subtracts without a -1 guard; hitting exactly 0 takes the power out of the level.
    /// </summary>
    public void MinusPowerByType(int type, int index)
    {
        foreach (Power power in powers)
        {
            if (power.type == type)
            {
                    power.index -= index;
                    if (power.index == 0)
                    {
                        power.inUseInLevel = false;
                    }
            }
        }
    }

    #endregion


    #region Missions 

    /// <summary>
    /// An index of -1, or one past the end, appends; any other index replaces that slot. The list
    /// is created on first use.
    /// </summary>
    public void SetMission(Mission.MissionStruct mission, int index = -1)
    {
        if (missions == null)
        {
            missions = new List<Mission.MissionStruct>();
        }
        if (index == -1 || index >= missions.Count)
        {
            missions.Add(mission);
        }
        else
        {
            missions[index] = mission;
        }
    }

    /// <summary>
    /// Pairs each child of the "Missions" object with the stored mission at the same position.
    /// Children without a stored mission get a default one created for the first four positions,
    /// and nothing past that.
    /// </summary>
    public void LoadMissions()
    {
        Transform parent = GameObject.FindGameObjectWithTag("Missions").transform;

        int i = 0;
        foreach (Transform child in parent)
        {
            if(missions == null || i >= missions.Count)
            {
                 if(i == 0)
                {
                    parent.gameObject.GetComponent<Missions>().CreateMission(0, 0);
                }
                 if(i == 1)
                {
                    parent.gameObject.GetComponent<Missions>().CreateMission(0, 1);
                }
                 if(i == 2)
                {
                    parent.gameObject.GetComponent<Missions>().CreateMission(1, 2);
                }
                 if(i == 3)
                {
                    parent.gameObject.GetComponent<Missions>().CreateMission(2, 3);
                }
            }
            else
            {
                child.gameObject.GetComponent<Mission>().SetMission(missions[i]);
            }
            i++;
        }
    }

    /// <summary>
    /// Rebuilds the list and adds toAdd to the progress of every mission matching type and subType,
    /// capped at its target. For example, target 10, progress 8 and toAdd 5 give 10.
    /// </summary>
    public void SetMissionTarget(int type, int subType, int toAdd)
    {
        List<Mission.MissionStruct> temp = new List<Mission.MissionStruct>();
        foreach (Mission.MissionStruct mission in missions)
        {
            if ((int)mission.type == type && (int)mission.subType == subType)
            {
                var changeMission = mission;
                changeMission.targetState += toAdd;
                if (changeMission.targetState > mission.target)
                {
                    changeMission.targetState = mission.target;
                }
                temp.Add(changeMission);
            }
            else
            {
                temp.Add(mission);
            }
        }
        missions = temp;
    }

    /// <summary>
    /// True when a non-daily mission has reached its target, or when any daily mission exists and
    /// its day differs from today. Any daily mission is therefore reported as ready once the day
    /// changes.
    /// </summary>
    public bool IsAnyMissionComplete()
    {
        foreach (Mission.MissionStruct mission in missions)
        {
            if (mission.target <= mission.targetState && mission.type != Mission.TypeOfMission.Daily) return true;
            if (mission.type == Mission.TypeOfMission.Daily)
            {
                if (dailyMissionDay != CurrentDay) return true;
            }
        }
        return false;
    }

    #endregion

    #region Chest

    /// <summary>
    /// Same placement rule as SetMission, keyed by chest.pos: -1 or past the end appends, anything
    /// else replaces.
    /// </summary>
    public void SetChest(ShopChest.Chest chest)
    {
        if(chests == null)
        {
            chests = new List<ShopChest.Chest>();
        }
        if (chest.pos == -1 || chest.pos >= chests.Count)
        {
            chests.Add(chest);
        }
        else
        {
            chests[chest.pos] = chest;
        }
    }

    /// <summary>
    /// False for an empty list; AddSecond uses this to close the chest offer once every bought
    /// chest is disabled.
    /// </summary>
    public bool IsAtLeastOneChestEnabled()
    {
        foreach (ShopChest.Chest chest in chests)
        {
           if(chest.isEnabled) return true;
        }

        return false;
    }

    /// <summary>
    /// Hands stored chests to the children of "Chests" in order. Children past the end of the list
    /// are left untouched.
    /// </summary>
    public void LoadChests()
    {
        Transform parent = GameObject.FindGameObjectWithTag("Chests").transform;

        int i = 0;
        foreach (Transform child in parent)
        {
            if ( chests != null && i < chests.Count)
            {
                ShopChest.Chest temp = chests[i];
                // Marks chests the current balance can't pay for; it never sets hasMoney back to
                // true.
                if (temp.value > coins.Value)
                {
                    temp.hasMoney = false;
                }
                child.gameObject.GetComponent<ShopChest>().SetChest(temp);
                i++;
            }
        }
    }

    public List<ShopChest.Chest> GetChests()
    {
        return chests;
    }

    #endregion

    #region Item

    /// <summary>
    /// Same placement rule as SetChest, keyed by item.pos.
    /// </summary>
    public void SetItem(ShopItem.Item item)
    {
        if(items == null)
        {
            items = new List<ShopItem.Item>();
        }
        if (item.pos == -1 || item.pos >= items.Count)
        {
            items.Add(item);
        }
        else
        {
            items[item.pos] = item;
        }
    }

    public bool IsAtLeastOneItemEnabled()
    {
        foreach (ShopItem.Item item in items)
        {
            if (item.isEnabled) return true;
        }

        return false;
    }

    /// <summary>
    /// Same pairing as LoadChests for the children of "Items", including the hasMoney check against
    /// the coin balance.
    /// </summary>
    public void LoadItems()
    {
        Transform parent = GameObject.FindGameObjectWithTag("Items").transform;

        int i = 0;
        foreach (Transform child in parent)
        {
            if (items != null && i < items.Count)
            {
                ShopItem.Item temp = items[i];
                if (temp.value > coins.Value)
                {
                    temp.hasMoney = false;
                }
                child.gameObject.GetComponent<ShopItem>().SetItem(temp);
                i++;
            }
        }
    }

    public List<ShopItem.Item> GetItems()
    {
        return items;
    }

    #endregion

    #endregion

    #endregion

    #region Experience system

    /// <summary>
    /// Tier 1 needs startValueRequiredXp. Each later tier multiplies an unrounded running value,
    /// then rounds it for reqXPForCalculations and to the nearest 5 for requiredXP. With 100 and
    /// 1.3: tier 2 gives 130, and tier 3 gives 169 rounded to 170. A tier below 2 other than 1
    /// leaves both values unchanged.
    /// </summary>
    private void CalculateRequiredXP()
    {
        if(tierSystem.currentLevel == 1)
        {
            tierSystem.requiredXP = tierSystem.startValueRequiredXp;
            tierSystem.reqXPForCalculations = tierSystem.requiredXP;
        }
        else
        {
            float x = tierSystem.startValueRequiredXp;
            int y = 0;
            for(int i = 2; i <= tierSystem.currentLevel; i++)
            {
                x *= tierSystem.multiplier;
                y = Mathf.RoundToInt(x);
                tierSystem.reqXPForCalculations = y;
                tierSystem.requiredXP = Mathf.RoundToInt(y / 5f) * 5;
            }   

        }
    }

    public TierSystem GetTierSystem()
    {
        return tierSystem;
    }

    /// <summary>
    /// Only adds XP and refreshes the display; leveling up waits for SetNextLevel.
    /// </summary>
    public void AddXP(int xp)
    {
        tierSystem.currentXP += xp;
        RefreshTierData();
    }

    /// <summary>
    /// The old requiredXP must be subtracted before it is recomputed for the new tier, so surplus
    /// XP carries over into the next tier.
    /// </summary>
    public void SetNextLevel()
    {
        tierSystem.currentLevel += 1; 
        tierSystem.currentXP -= tierSystem.requiredXP;           
        CalculateRequiredXP();
        RefreshTierData(true);
    }

    /// <summary>
    /// Skipped when no "Level" object is in the scene; changeHouse also asks Level to switch its
    /// house first.
    /// </summary>
    private void RefreshTierData(bool changeHouse = false)
    {
         GameObject level = GameObject.FindGameObjectWithTag("Level");
         if(level != null)
         {
            if(changeHouse)
            {
                level.GetComponent<Level>().SetNewHouse(-1);
            }
            level.GetComponent<Level>().RefreshValues(true);
         }
    }

    #endregion

    #region Time of special offers: shop, spin, chest.

    /// <summary>
    /// Hides the button at once when the shop offer is closed; StartCountShopTime and AddSecond
    /// show, hide and update it later.
    /// </summary>
    public void SetShopButton(GameObject button)
    {
        shopButton = button;
        if(!shop.isUnlocked)
        {
            shopButton.SetActive(false);
        }
    }

    public void SetChestButton(GameObject button)
    {
        chestButton = button;
        if (!chest.isUnlocked)
        {
            chestButton.SetActive(false);
        }
    }

    /// <summary>
    /// Times are seconds since the Unix epoch in UTC.
    /// </summary>
    [Serializable]
    public struct TimeOfSpecialOffers
    {
        public long currentUnixTime;
        public long endUnixTime;
        public bool isUnlocked;
    }

    /// <summary>
    /// Opens the wheel for 8 hours and schedules a reminder. The channel is registered on every
    /// call, and the notification is sent on that same channel id.
    /// </summary>
    public void StartCountWheelTime()
    {
        wheel.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        // 28800 s is 8 h; one second less so the window ends just before the 8-hour mark.
        wheel.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds + 28800 - 1; //8h
        wheel.isUnlocked = true;


        var channel = new AndroidNotificationChannel()
        {
            Id = "jewelHalloweenSaga",
            Name = "Default Channel",
            Importance = Importance.Default,
            Description = "Generic notifications",
        };
        AndroidNotificationCenter.RegisterNotificationChannel(channel);

        var notification = new AndroidNotification();
        // Requires a "Localisation" object with a Location component in the current scene.
        notification.Title = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().GetStringWithID("NotificationTitleKey");
        notification.Text = GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().GetStringWithID("NotificationKey");
        notification.LargeIcon = "icon_0";
        // Local time 8 h 2 min ahead, so the reminder fires after the wheel window has closed.
        notification.FireTime = System.DateTime.Now.AddMinutes(8 * 60 + 2);
        AndroidNotificationCenter.SendNotification(notification, "jewelHalloweenSaga");
    }

    public TimeOfSpecialOffers GetWheel()
    {
        return wheel;
    }

    /// <summary>
    /// With no arguments (or either one 0) this starts a fresh 15-minute window and empties the
    /// chest list. With stored times it reuses them, which LoadData relies on.
    /// </summary>
    public void StartCountChestTime(long current = 0, long end = 0)
    {
        if(current == 0 || end == 0)
        {
            chests.Clear();
            chest.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            chest.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds + 900; //15min
        }
        else
        {
            chest.currentUnixTime = current;
            chest.endUnixTime = end;
        }
        // A window already past its end is locked instead of opened, so reloading an expired save
        // keeps the offer closed.
        if(chest.currentUnixTime >= chest.endUnixTime)
        {
            LockChest();
        }
        else
        {
            chest.isUnlocked = true;
            if(chestButton != null)
                chestButton.SetActive(true);
        }
        // Refreshes the shared "Time" display if the current scene has one.
        GameObject time = GameObject.FindGameObjectWithTag("Time");
        if (time != null)
        {
            int length = (int)(chest.endUnixTime - chest.currentUnixTime);
            time.GetComponent<Timer>().PrintTimeAndFill(length);
            time.GetComponent<Timer>().Reload();
        }
    }

    public TimeOfSpecialOffers GetChest()
    {
        return chest;
    }

    public void LockChest()
    {
        chest.isUnlocked = false;
        if (chestButton != null)
            chestButton.SetActive(false);
    }

    /// <summary>
    /// Mirrors StartCountChestTime for the shop: it empties the item list on a fresh start, and
    /// Reload(true) tells the timer it is the shop that reloaded.
    /// </summary>
    public void StartCountShopTime(long current = 0, long end = 0)
    {
        if (current == 0 || end == 0)
        {
            items.Clear();
            shop.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            shop.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds + 900; //15min
        }
        else
        {
            shop.currentUnixTime = current;
            shop.endUnixTime = end;
        }
        if (shop.currentUnixTime >= shop.endUnixTime)
        {
            LockShop();
        }
        else
        {
            shop.isUnlocked = true;
            if (shopButton != null)
                shopButton.SetActive(true);
        }
        GameObject time = GameObject.FindGameObjectWithTag("Time");
        if (time != null)
        {
            int length = (int)(shop.endUnixTime - shop.currentUnixTime);
            time.GetComponent<Timer>().PrintTimeAndFill(length);
            time.GetComponent<Timer>().Reload(true);
        }
    }

    public TimeOfSpecialOffers GetShop()
    {
        return shop;
    }

    public void LockShop()
    {
        shop.isUnlocked = false;
        if (shopButton != null)
            shopButton.SetActive(false);
    }

    //happens every second 
    private IEnumerator AddSecond()
    {
        // Runs one tick of every open countdown, then waits a second and starts a fresh copy of
        // itself, so there is one chain per StartCoroutine call in ReadFile or LoadData. The wheel
        // only closes, while the chest and shop also clear their stock and return to the main menu
        // when they end.
        if (wheel.isUnlocked)
        {
            // Time advances by counted ticks, not by reading the clock, so it only advances while
            // the coroutine runs; LoadData resets the current time to the real clock.
            wheel.currentUnixTime += 1;
            GameObject timeText = GameObject.FindGameObjectWithTag("WheelTime");
            if (timeText != null)
            {
                int length = (int)(wheel.endUnixTime - wheel.currentUnixTime);
                timeText.GetComponent<Spin>().PrintTime(length);
            }
            if (wheel.currentUnixTime >= wheel.endUnixTime)
            {
                wheel.isUnlocked = false;
            }
        }
        if (chest.isUnlocked)
        {
            chest.currentUnixTime += 1;

            if (chestButton != null)
            {
                int length = (int)(chest.endUnixTime - chest.currentUnixTime);
                chestButton.GetComponent<Timer>().PrintTime(length);
            }

            GameObject shopChestTime = GameObject.FindGameObjectWithTag("Time");
            if(shopChestTime != null && shopState == ShopState.Treasures)  
            {
                int length = (int)(chest.endUnixTime - chest.currentUnixTime);
                shopChestTime.GetComponent<Timer>().PrintTimeAndFill(length);
            }

            // Closes when the time runs out, or when chests were bought and none is still enabled;
            // an empty list alone doesn't close it.
            if (chest.currentUnixTime >= chest.endUnixTime || (!IsAtLeastOneChestEnabled() && chests.Count != 0))
            {
                LockChest();
                chests.Clear();
                // Leaves the offer scene when an offer ends; from the main menu the scene is kept.
                if (GameObject.FindGameObjectWithTag("MainMenu") == null)
                {
                    GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
                }
            }
        }
        if (shop.isUnlocked)
        {
            shop.currentUnixTime += 1;

            if (shopButton != null)
            {
                int length = (int)(shop.endUnixTime - shop.currentUnixTime);
                shopButton.GetComponent<Timer>().PrintTime(length);
            }

            GameObject shopChestTime = GameObject.FindGameObjectWithTag("Time");
            if (shopChestTime != null && shopState == ShopState.Shop)
            {
                int length = (int)(shop.endUnixTime - shop.currentUnixTime);
                shopChestTime.GetComponent<Timer>().PrintTimeAndFill(length);
                shopChestTime.GetComponent<Timer>().isShop = true;
            }

            if (shop.currentUnixTime >= shop.endUnixTime || (!IsAtLeastOneItemEnabled() && items.Count != 0))
            {
                LockShop();
                items.Clear();
                if (GameObject.FindGameObjectWithTag("MainMenu") == null)
                {
                    GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
                }
            }
        }

        // DEV switches: ticking either one in the inspector opens a fresh offer on the next tick
        // and resets the flag.
        if (unlockChest)
        {
            unlockChest = false;
            StartCountChestTime();
        }
        if (unlockShop)
        {
            unlockShop = false;
            StartCountShopTime();
        }

        // Waits about one second before chaining the next tick.
        yield return new WaitForSeconds(1);
        StartCoroutine(AddSecond());
    }

    /// <summary>
    /// Redraws the shared timer for whichever offer matches shopState and is open; it does nothing
    /// otherwise.
    /// </summary>
    public void ReloadShopOrChest()
    {
        if(chest.isUnlocked && shopState == ShopState.Treasures)
        {
            GameObject shopChestTime = GameObject.FindGameObjectWithTag("Time");
            if (shopChestTime != null)
            {
                int length = (int)(chest.endUnixTime - chest.currentUnixTime);
                shopChestTime.GetComponent<Timer>().PrintTimeAndFill(length);
            }
        }
        else if(shop.isUnlocked && shopState == ShopState.Shop)
        {
            GameObject shopChestTime = GameObject.FindGameObjectWithTag("Time");
            if (shopChestTime != null)
            {
                int length = (int)(shop.endUnixTime - shop.currentUnixTime);
                shopChestTime.GetComponent<Timer>().PrintTimeAndFill(length);
                shopChestTime.GetComponent<Timer>().isShop = true;
            }
        }
    }

    #endregion

    #region Levels unlocked, choosed 

    public bool IsUnlockedLevel(int levelNum)
    {
        if(levelNum <= lastUnlockedLevel)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    //default levelNumber is -1 or -2 - mainmenu - next level (or for bridge as arg levelNumber - target next unlocked)
    public void UnlockNextLevel(int levelNumber = -1, bool bridge = false)
    {
        // -1 unlocks the next level and may start an offer; -2 jumps ten levels without one; any
        // other number only acts when bridge is true.
        if (levelNumber == -1)
        {
            lastUnlockedLevel++;
            OpenShopOrChestIfCan();
        }
        else if(levelNumber == -2)
        {
            lastUnlockedLevel += 10;
        }
        else
        {
            if(bridge)
            {
                // Unlocks only when the player stands right before the gate and has won the level
                // before it. For example, with a gate at 21, lastUnlockedLevel 20 and
                // lastSuccesLevel 20, it jumps to levelNumber. The gate moves on by 20 on every
                // bridge call, even when nothing unlocked.
                if(lastUnlockedLevel + 1 == nextBridgeToUnlock && lastSuccesLevel == nextBridgeToUnlock - 1)
                {
                    lastUnlockedLevel = levelNumber;
                }         
                nextBridgeToUnlock += 20;
            }
        }
    }

    public void UnlockNextLevelByLevel(int levelNumber)
    {
        // Accepts only the level right after the last unlocked one that is still below the gate.
        // With lastUnlockedLevel 20 and the gate at 21, level 21 is refused and must come through
        // a bridge unlock.
        if(levelNumber < nextBridgeToUnlock && levelNumber - 1 == lastUnlockedLevel)
        {
            lastUnlockedLevel += 1;     
            OpenShopOrChestIfCan();      
            // Writes the field, so the prize isn't recomputed here.
            choosenLevel = lastUnlockedLevel;
        }
    }

    public int GetLastUnlockedLevel()
    {
        return lastUnlockedLevel;
    }

    public int GetChoosenLevel()
    {
        return choosenLevel;
    }

    private void OpenShopOrChestIfCan()
    {
        // Chests open at levels 8, 18, 28…; shops at 4, 9, 14, 19…. Level 8 matches the chest rule
        // first, so it gets no shop.
        if ((lastUnlockedLevel + 2) % 10 == 0)
        {
            StartCountChestTime();
        }
        else if ((lastUnlockedLevel + 1) % 5 == 0)
        {
            StartCountShopTime();
        }
    }

    #endregion

    #region Volume setters getters

    /// <summary>
    /// Read and cleared by AddSecond on its next tick.
    /// </summary>
    [Header("DEV")]
    [SerializeField] private bool unlockShop;
    [SerializeField] private bool unlockChest;

    public Audio GetMusic()
    {
        return music;
    }

    public void SetMusicVolume(float value)
    {
        music.volume = value;
        // The AudioSource plays at half the stored volume, e.g. 0.8 gives 0.4; it requires a
        // "Music" object in the scene.
        GameObject.FindGameObjectWithTag("Music").GetComponent<AudioSource>().volume = music.volume * 0.5f;
    }

    /// <summary>
    /// Remembers the current volume, e.g. before a mute, so it can be restored later.
    /// </summary>
    public void SetMusicLastVolume()
    {
        music.lastVolume = music.volume;
    }

    public void SetMusicMutedByButton(bool value)
    {
        music.mutedByButton = value;
    }


    public Audio GetSound()
    {
        return sound;
    }

    public void SetSoundVolume(float value)
    {
        sound.volume = value;        
        // Same halving as music, applied to the "Sounds" AudioSource.
        GameObject.FindGameObjectWithTag("Sounds").GetComponent<AudioSource>().volume = sound.volume * 0.5f;
    }

    public void SetSoundLastVolume()
    {
        sound.lastVolume = sound.volume;
    }

    public void SetSoundMutedByButton(bool value)
    {
        sound.mutedByButton = value;
    }

    /// <summary>
    /// Saved per channel: the volume, the value remembered by Set…LastVolume, and whether the mute
    /// button is on.
    /// </summary>
    [Serializable]
    public struct Audio
    {
        public bool mutedByButton;
        public float volume;
        public float lastVolume;
    }

    #endregion 

    #region Save and load 

    private void OnApplicationQuit()
    {
        WriteFile();
    }

    /// <summary>
    /// Pausing (for example leaving the app on Android) saves as well, because a quit callback may
    /// not come after that.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        //if press Andorid Button, when game open
        if (pauseStatus)
        {
            WriteFile();
        }
    }



    void ReadFile(bool decrypt = false, bool newSave = false)
    {
        // Both a missing file and newSave lead to fresh-start defaults; the non-short-circuit |
        // evaluates both sides, which has no effect here.
        if (!File.Exists(Application.persistentDataPath + "/SaveData.json") | newSave)
        {
            loaded = true;
            tierSystem.currentHouseIndex = -1;
            dailyMissionDay = 0;
            SetLanguage(0);
            CalculateRequiredXP();
            // Ends set one second in the past keep the shop and chest offers closed on a new save.
            shop.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - 1;
            chest.endUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - 1;
            // A new save starts the per-second ticks here, since LoadData is skipped.
            StartCoroutine(AddSecond());
            return;
        }

        string text = File.ReadAllText(Application.persistentDataPath + "/SaveData.json");
        string content = "";
        if (decrypt)
        {
            // Reverses the +33 character shift applied by WriteFile when encrypt is set; both
            // flags default to false, so plain JSON is read.
            foreach (char x in text)
            {
                content += ((char)(x - 33)).ToString();
            }
        }
        else
        {
            content = text;
        }
        LoadData(JsonUtility.FromJson<GameData>(content));
        return;
    }

    private void LoadData(GameData gd)
    {
        //wrong/old save clear
        if ((gd.lastUnlockedLevel - 1) > gd.lastSuccesLevel)
        {
            ReadFile(false, true);
            return;
        }

        //coins
        coins = gd.coins;
        coins.Value = coins.Value; //for text with coins

        //levels
        choosenLevel = gd.choosenLevel;
        lastUnlockedLevel = gd.lastUnlockedLevel;
        lastSuccesLevel = gd.lastSuccesLevel;
        // A save without a bridge value starts the gate at 21.
        if(gd.nextBridgeToUnlock != 0)
        {
            nextBridgeToUnlock = gd.nextBridgeToUnlock;
        }
        else
        {
            nextBridgeToUnlock = 21;
        }

        //settings - lang
        language = gd.language;
        // Requires a "Localisation" object in the scene being loaded.
        GameObject.FindGameObjectWithTag("Localisation").GetComponent<Location>().SetLanguage(language);

        //missions
        missions = new List<Mission.MissionStruct>(gd.missions);

        //experience system
        tierSystem.currentLevel = gd.tierSystem.currentLevel;
        tierSystem.currentXP = gd.tierSystem.currentXP;
        tierSystem.currentHouseIndex = gd.tierSystem.currentHouseIndex;
        CalculateRequiredXP();

        //shop others
        powers = gd.powers;
        chests = new List<ShopChest.Chest>(gd.chests);
        items = new List<ShopItem.Item>(gd.items);

        //time for offers
        wheel.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        wheel.endUnixTime = gd.wheel.endUnixTime;
        wheel.isUnlocked = gd.wheel.isUnlocked;
        shop.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        shop.endUnixTime = gd.shop.endUnixTime;
        // Nonzero times skip the fresh-start branch, so the offer reopens or locks from its stored
        // end. A stored end of 0 instead starts a new 15-minute window and clears the items.
        StartCountShopTime(shop.currentUnixTime, shop.endUnixTime);
        chest.currentUnixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        chest.endUnixTime = gd.chest.endUnixTime;
        StartCountChestTime(chest.currentUnixTime, chest.endUnixTime);

        //volume
        sound = gd.sound;
        SetSoundVolume(sound.volume);
        music = gd.music;
        SetMusicVolume(music.volume);

        //others
        dailyMissionDay = gd.dailyMissionDay;

        loseStreak = gd.loseStreak;

        // Starts the tick chain only after all saved state is applied.
        StartCoroutine(AddSecond());
        loaded = true;
    }

    /// <summary>
    /// Shape of the JSON file as written by JsonUtility; every field must stay serializable for the
    /// round trip.
    /// </summary>
    [Serializable]
    public struct GameData
    {
        //coins
        public Coins coins;

        //level
        public int choosenLevel;
        public int lastUnlockedLevel;
        public int lastSuccesLevel;
        public int nextBridgeToUnlock;

        //settings
        public int language;

        //missions
        public Mission.MissionStruct[] missions;

        //experience system
        public TierSystem tierSystem;

        //others
        public Power[] powers;
        public ShopChest.Chest[] chests;
        public ShopItem.Item[] items;
        public TimeOfSpecialOffers wheel;
        public TimeOfSpecialOffers shop;
        public TimeOfSpecialOffers chest;

        //volume
        public Audio sound;
        public Audio music;

        //others
        public int dailyMissionDay;

        public int loseStreak;


    }

    /// <summary>
    /// Copies live state into gameData before serializing. Shop and chest unlock flags are not
    /// copied, because LoadData derives them from the end times.
    /// </summary>
    void GetData()
    {
        //coins
        gameData.coins = coins;

        //level
        gameData.choosenLevel = choosenLevel;
        gameData.lastUnlockedLevel = lastUnlockedLevel;
        gameData.lastSuccesLevel = lastSuccesLevel;
        gameData.nextBridgeToUnlock = nextBridgeToUnlock;

        //settings
        gameData.language = language;

        //missions
        gameData.missions = missions.ToArray();

        //experience system
        gameData.tierSystem = tierSystem;

        //others
        gameData.powers = powers;
        // Assumes chests and items are non-null lists.
        gameData.chests = chests.ToArray();
        gameData.items = items.ToArray();
        //time for offers
        gameData.wheel.currentUnixTime = wheel.currentUnixTime;
        gameData.wheel.endUnixTime = wheel.endUnixTime;
        gameData.wheel.isUnlocked = wheel.isUnlocked;
        gameData.shop.currentUnixTime = shop.currentUnixTime;
        gameData.shop.endUnixTime = shop.endUnixTime;
        gameData.chest.currentUnixTime = chest.currentUnixTime;
        gameData.chest.endUnixTime = chest.endUnixTime;


        //volume
        gameData.sound = sound;
        gameData.music = music;

        //others
        gameData.dailyMissionDay = dailyMissionDay;

        gameData.loseStreak = loseStreak;

    }

    /// <summary>
    /// Serializes the current state, with an optional +33 shift on every character that ReadFile's
    /// decrypt reverses.
    /// </summary>
    void WriteFile(bool encrypt = false)
    {
        GetData();
        string json = JsonUtility.ToJson(gameData);
        string content = "";


        if (encrypt)
        {
            foreach (char x in json)
            {
                content += ((char)(x + 33)).ToString();
            }
        }
        else
        {
            content = json;
        }

        // Writing a temp file and then moving it over the save means an interrupted write leaves
        // the previous save in place.
        File.WriteAllText(Application.persistentDataPath + "/SaveData.json.tmp", content);
        File.Move(Application.persistentDataPath + "/SaveData.json.tmp", Application.persistentDataPath + "/SaveData.json", true);
    }

    #endregion
}
