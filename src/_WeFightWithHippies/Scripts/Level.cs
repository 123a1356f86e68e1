/*
 * Shows the player's tier progress: current and next level, an XP bar, a coin prize and a house
 * picture built up in parts as XP grows. RefreshValues reads SaveData's TierSystem each time and
 * picks a random house when none is stored. It sets the house sprite by comparing currentXP to
 * per-part checkpoints, and makes the prize button usable once currentXP reaches requiredXP.
 * NewLevel pays the prize out as coin objects, advances the level in SaveData and refreshes
 * without rebuilding the house.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class Level : MonoBehaviour
{
    [SerializeField]
    private TMP_Text[] levelText = new TMP_Text[2];
    [SerializeField]
    private TMP_Text xpText;
    [SerializeField]
    private Image xpImage;
    [SerializeField]
    private TMP_Text coinsText;
    [SerializeField]
    private Button coinsButton;
    [SerializeField]
    private GameObject coinPrefab;
    [SerializeField]
    private int coinValue;
    [SerializeField]
    private float avgXP = 17.5f;
    [SerializeField]
    private float avgCoins = 60f;
    [SerializeField]
    private Image house;
    [SerializeField]
    private Houses[] houses;
    /// <summary>
    /// -1 means no house has been chosen yet, which makes RefreshValues pick a random one.
    /// </summary>
    [SerializeField]
    private int currentHouseIndex = -1;
    /// <summary>
    /// One threshold per house part; checkpoint i selects houseParts[i]. Rebuilt by SetNewHouse.
    /// </summary>
    [SerializeField]
    private List<float> checkpoints = new List<float>();
    [SerializeField]
    private int prize;
    [System.Serializable]
    public struct Houses
    {
        public Sprite[] houseParts;
    }

    private void Start()
    {
        RefreshValues();
    }

    /// <summary>
    /// NewLevel passes false, which keeps the existing checkpoints and house unless none is stored.
    /// </summary>
    public void RefreshValues(bool isStart = true)
    {
        SaveData.TierSystem tierSystem = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().GetTierSystem();
        currentHouseIndex = tierSystem.currentHouseIndex;

        if (currentHouseIndex == -1)
        {
            SetNewHouse();
        }
        else if(isStart)
        {
            SetNewHouse(currentHouseIndex);
        }

        levelText[0].text = (tierSystem.currentLevel).ToString();
        levelText[1].text = (tierSystem.currentLevel + 1).ToString();
        // The label is capped at requiredXP, so 130 XP of 100 reads "100/100".
        if (tierSystem.currentXP >= tierSystem.requiredXP)
        {
            xpText.text = tierSystem.requiredXP.ToString() + "/" + tierSystem.requiredXP.ToString();
        }
        else
        {
            xpText.text = tierSystem.currentXP.ToString() + "/" + tierSystem.requiredXP.ToString();
        }
        xpImage.fillAmount = (float)tierSystem.currentXP / tierSystem.requiredXP;

        // With reqXPForCalculations 100 and the default averages: 100 / 17.5 * 60 / 4 ≈ 85.7,
        // rounded to 86, then to the nearest multiple of 5, giving 85.
        int coins = Mathf.RoundToInt(tierSystem.reqXPForCalculations / avgXP * avgCoins/4f);
        coins = Mathf.RoundToInt(coins / 5f) * 5;
        prize = coins;
        coinsText.text = coins.ToString();
        // Searching from the highest checkpoint down, the first one not above currentXP picks the
        // part, and the break keeps lower parts from overriding it.
        for (int i = checkpoints.Count - 1; i >= 0; i--)
        {
            if (tierSystem.currentXP >= checkpoints[i])
            {
                house.sprite = houses[currentHouseIndex].houseParts[i];
                break;
            }
        }
        if (tierSystem.currentXP >= tierSystem.requiredXP)
        {
            coinsButton.interactable = true;
            house.sprite = houses[currentHouseIndex].houseParts[houses[currentHouseIndex].houseParts.Length - 1];
        }
        else
        {
            coinsButton.interactable = false;
        }
    }

    /// <summary>
    /// The prize is split into coins worth coinValue plus one coin for any remainder; e.g. prize 85
    /// and coinValue 20 gives four coins of 20 and one of 5. The second SetCoin argument rises by
    /// 0.05 per coin, reaching 0.5 for the last one here.
    /// </summary>
    public void NewLevel()
    {
        int coinsCount = Mathf.FloorToInt(prize / (float)coinValue);
        for (int i = 0; i < coinsCount; i++)
        {
            GameObject go = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = coinsText.transform.position;
            go.GetComponent<CoinObject>().SetCoin(coinValue, 0.3f + 0.05f * i, 0.35f);
        }
        int rest = prize - coinsCount * coinValue;
        if (rest > 0)
        {
            GameObject go = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            go.transform.position = coinsText.transform.position;
            go.GetComponent<CoinObject>().SetCoin(rest, 0.3f + 0.05f * coinsCount, 0.35f);
        }
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().SetNextLevel();
        RefreshValues(false);
    }

    public void SetNewHouse(int pos = -1)
    {
        checkpoints = new List<float>();
        if (pos == -1)
        {
            currentHouseIndex = Random.Range(0, houses.Length);
        }
        else
        {
            currentHouseIndex = pos;
        }
        for (int i = 0; i < houses[currentHouseIndex].houseParts.Length;i++)
        {
            // Integer division spaces the checkpoints over 0 to 100: five parts give 0, 25, 50,
            // 75, 100, and four parts give 0, 33, 66, 99.
            checkpoints.Add((100 / (houses[currentHouseIndex].houseParts.Length - 1)) * i);
        }
        // Lowers the final checkpoint by one, so five parts end at 99 instead of 100.
        checkpoints[checkpoints.Count - 1] = checkpoints[checkpoints.Count - 1] - 1;
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        SaveData.TierSystem tierSystem = sd.GetTierSystem();
        for (int i = checkpoints.Count - 1; i >= 0; i--)
        {
            if (tierSystem.currentXP >= checkpoints[i])
            {
                house.sprite = houses[currentHouseIndex].houseParts[i];
            }
        }
        tierSystem.currentHouseIndex = currentHouseIndex;
    }
}
