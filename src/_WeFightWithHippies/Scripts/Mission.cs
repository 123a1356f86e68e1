/*
 * Drives one mission slot: it shows the slot's goal, progress and rewards, pays them out as
 * animated objects and replaces the mission once claimed. Missions.CreateMission or saved data
 * fill the slot through one of the two SetMission overloads. TakeReward spawns coin and XP
 * objects. A regular mission then fades out so Update can request a new one of the same type and
 * fade back in. A daily mission records today in SaveData and greys the slot out. The slot's
 * sibling index is the position passed to Missions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class Mission : MonoBehaviour
{
    [SerializeField]
    private Missions missionsParent;
    [SerializeField]
    private MissionStruct mission;

    [SerializeField]
    private TMP_Text coinsText, xpText, missionName, targetText;
    [SerializeField]
    private Image targetImage, missionImage;
    [SerializeField]
    private Button rewardButton;
    [SerializeField]
    private CanvasGroup cg;
    [SerializeField]
    private Image coinOnButton, fireOnButton;
    [SerializeField]
    private string[] jewelIds;
    /// <summary>
    /// Used by both fades; alpha snaps to its end value once within 0.01 of it.
    /// </summary>
    private float smoothTime = 0.25f;
    private bool hasToOpen, hasToClose;
    /// <summary>
    /// Kept apart so the SmoothDamp state of the fade-in and the fade-out never mix.
    /// </summary>
    private float velocityOpen, velocityClose;
    [SerializeField]
    private GameObject coinPrefab, xpPrefab;
    [SerializeField]
    private int coinValue, xpValue;

    [System.Serializable]
    public enum TypeOfMission
    {
        NONE, Collect, Clear, Daily
    }

    [System.Serializable]
    public enum SubTypeOfMission
    {
        NONE, GREEN, BLUE, PURPLE, ORANGE, RED, WHITE, YELLOW, Level, Login
    }

    [System.Serializable]
    public struct MissionStruct
    {
        public TypeOfMission type;
        public SubTypeOfMission subType;
        public int target;
        public int targetState;
        public int coinsReward;
        public int xpReward;
        public bool isEnabled;
    }

    private void Update()
    {
        if (hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref velocityOpen, smoothTime);
            if (cg.alpha > 0.99f)
            {
                hasToOpen = false;
                cg.alpha = 1f;
            }
        }
        // Reaching near zero requests the replacement mission while the slot is invisible, then
        // starts the fade back in.
        if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref velocityClose, smoothTime);
            if(cg.alpha < 0.01f)
            {
                hasToClose = false;
                cg.alpha = 0f;
                SpawnNewMission();
                hasToOpen = true;
            }
        }
    }

    public MissionStruct GetMissionData()
    {
        return mission;
    }

    /// <summary>
    /// Stores targetState unclamped; the clamp below changes only what is shown, e.g. 7 of a target
    /// of 5 shows "5/5" and a full bar while 7 is kept. Ends by saving the struct to slot pos in
    /// SaveData.
    /// </summary>
    public void SetMission(int type, int subType, Sprite missionImage, int target, int targetState, int coins, int xp, int pos)
    {
        mission.type = (TypeOfMission)type;
        mission.subType = (SubTypeOfMission)subType;
        this.missionImage.sprite = missionImage;
        mission.target = target;
        mission.targetState = targetState;
        if (targetState >= target)
        {
            targetState = target;
            rewardButton.interactable = true;
        }
        else
        {
            rewardButton.interactable = false;
        }
        targetText.text = targetState.ToString() + "/" + target.ToString();
        targetImage.fillAmount = (float)targetState / target;
        mission.coinsReward = coins;
        coinsText.text = coins.ToString();
        mission.xpReward = xp;
        xpText.text = xp.ToString();
        mission.isEnabled = true;
        if (type == (int)TypeOfMission.Collect)
        {
            // jewelIds is indexed by the colour value, 1 to 7, so it needs at least eight entries.
            string currentJewelName = missionName.gameObject.GetComponent<GetLocation>().GetTranslate(jewelIds[(int)mission.subType]);
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCollectKey", target.ToString(), currentJewelName);
        }
        else if (type == (int)TypeOfMission.Clear)
        {
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCLearLvlKey", target.ToString(), "");
        }
        else if (type == (int)TypeOfMission.Daily)
        {
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDailyLogKey", "", "");
        }
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetMission(mission, pos);
    }

    /// <summary>
    /// Restores a saved mission; unlike the other overload it writes nothing back to SaveData and
    /// derives the sprite from subType through Missions.
    /// </summary>
    public void SetMission(MissionStruct mission)
    {
        this.mission = mission;
        missionImage.sprite = missionsParent.GetSpriteByIndex((int)mission.subType - 1);
        if (mission.targetState >= mission.target)
        {
            mission.targetState = mission.target;
            rewardButton.interactable = true;
        }
        else
        {
            rewardButton.interactable = false;
        }
        targetText.text = mission.targetState.ToString() + "/" + mission.target.ToString();
        targetImage.fillAmount = (float)mission.targetState / mission.target;
        coinsText.text = mission.coinsReward.ToString();
        xpText.text = mission.xpReward.ToString();
        mission.isEnabled = true;
        if (mission.type == TypeOfMission.Collect)
        {
            string currentJewelName = missionName.gameObject.GetComponent<GetLocation>().GetTranslate(jewelIds[(int)mission.subType]);
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCollectKey", mission.target.ToString(), currentJewelName);
        }
        else if (mission.type == TypeOfMission.Clear)
        {
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionCLearLvlKey", mission.target.ToString(), "");
        }
        else if (mission.type == TypeOfMission.Daily)
        {
            missionName.gameObject.GetComponent<GetLocation>().SetText("MissionDailyLogKey", "", "");
            // A daily mission already claimed today, as recorded by SpawnNewMission, is shown
            // disabled with its rewards hidden.
            if (SaveData.CurrentDay == GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().dailyMissionDay)
            {
                this.mission.isEnabled = false;
                rewardButton.interactable = false;
                coinsText.text = "";
                xpText.text = "";
                coinOnButton.enabled = false;
                fireOnButton.enabled = false;
            }
        }
    }

    /// <summary>
    /// The button is disabled first so a second tap during the fade cannot pay out again. Only
    /// non-daily missions fade and get replaced; a daily one is closed at once.
    /// </summary>
    public void TakeReward()
    {
        rewardButton.interactable = false;
        AddReward();
        if (mission.type != TypeOfMission.Daily)
        {
            hasToClose = true;
        }
        else
        {
            SpawnNewMission();
        }
    }

    /// <summary>
    /// Credits the whole xpReward to SaveData in one call.
    /// </summary>
    public void AddXP()
    {
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().AddXP(mission.xpReward);
    }

    /// <summary>
    /// Coin and XP rewards are each split into objects worth coinValue or xpValue, plus one for the
    /// remainder, spawned at the matching label. For example, coinsReward 50 with coinValue 20
    /// gives two coins of 20 and one of 10, with second arguments 0.15, 0.18 and 0.21.
    /// </summary>
    private void AddReward()
    {
        int coinsCount = Mathf.FloorToInt(mission.coinsReward / (float)coinValue);
        for (int i = 0; i < coinsCount; i++)
        {
            GameObject go = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = coinsText.transform.position;
            go.GetComponent<CoinObject>().SetCoin(coinValue, 0.15f + 0.03f * i, 0.35f);
        }
        int rest = mission.coinsReward - coinsCount * coinValue;
        if (rest > 0)
        {
            GameObject go = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = coinsText.transform.position;
            go.GetComponent<CoinObject>().SetCoin(rest, 0.15f + 0.03f * coinsCount, 0.35f);
        }
        int xpCount = Mathf.FloorToInt(mission.xpReward / (float)xpValue);
        for (int i = 0; i < xpCount; i++)
        {
            GameObject go = Instantiate(xpPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = xpText.transform.position;
            go.GetComponent<XPObject>().SetXP(xpValue, 0.15f + 0.03f * i);
        }
        int xpRest = mission.xpReward - xpCount * xpValue;
        if (xpRest > 0)
        {
            GameObject go = Instantiate(xpPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = xpText.transform.position;
            go.GetComponent<XPObject>().SetXP(xpRest, 0.15f + 0.03f * xpCount);
        }
    }

    private void SpawnNewMission()
    {
        // Writing the day here lets SetMission(MissionStruct) show the slot as claimed after a
        // reload on the same day.
        if (mission.type == TypeOfMission.Daily)
        {
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().dailyMissionDay = SaveData.CurrentDay;
            mission.isEnabled = false;
            rewardButton.interactable = false;
            coinsText.text = "";
            xpText.text = "";
            coinOnButton.enabled = false;
            fireOnButton.enabled = false;
        }
        else
        {
            // Subtracting one converts to CreateMission's numbering, so a Clear mission (2) asks
            // for case 1; the sibling index stands for the slot position, so it must match this
            // slot's index in the Missions array.
            missionsParent.gameObject.GetComponent<Missions>().CreateMission((int)mission.type - 1, transform.GetSiblingIndex());
        }
    }
}
