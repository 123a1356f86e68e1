/*
 * Drives the summary panel. When enabled, its CanvasGroup fades in. It then fills in the level and
 * earned-coin texts and spawns coin objects that fly off to pay out the reward. SetValues starts a
 * delayed coroutine that splits the total into coins worth coinValue plus one remainder coin.
 * SetGoal adds goal rows and RemoveGoals clears them. The closing fade, when hasToClose is set,
 * ends by deactivating the panel.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class FinalPanel : MonoBehaviour
{

    [SerializeField]
    private float smoothTime = 0.1f;
    /// <summary>
    /// The SmoothDamp velocity is carried between frames and shared by both fades.
    /// </summary>
    private float velocity;

    private bool hasToOpen = false;
    private bool hasToClose = false;

    private CanvasGroup cg; 

    [SerializeField]
    private TMP_Text levelText;
    [SerializeField]
    private TMP_Text coinsText;

    [System.Serializable]
    public struct Goals
    {
        public GameObject goalPrefab;
        public Transform goalsParent;
    }
    [SerializeField]
    private Goals goals;

    [SerializeField]
    private GameObject coinPrefab;

    [SerializeField]
    private int coinValue;

    private void OnEnable()
    {
        hasToOpen = true;
        cg = GetComponent<CanvasGroup>();

        SaveData.Coins coins = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins;
        coins.Value = coins.Value;
    }

    private void Update()
    {
        if (hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref velocity, smoothTime);
            // SmoothDamp only approaches 1 and never quite reaches it, so a threshold ends the
            // fade.
            if (cg.alpha > 0.99f) { hasToOpen = false; return; }
        }
        else if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref velocity, smoothTime);
            if (cg.alpha < 0.01f) { hasToClose = false; gameObject.SetActive(false); }
        }
    }

    /// <summary>
    /// Wychodzi do menu głównego.
    /// </summary>
    public void ToMainMenu()
    {
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu", false);
    }

    /// <summary>
    /// Ustawia wartość: "Level x" i "Coins xxx".
    /// </summary>
    public void SetValues(int coinsValue)
    {
        levelText.gameObject.GetComponent<GetLocation>().SetAndAddText("LevelKey", string.Format(" {0}", GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().ChoosenLevel.ToString()));
        coinsText.text = "+" + coinsValue.ToString();

        // Waits twice the fade time before spawning coins, for example 0.2 s when smoothTime is
        // 0.1.
        StartCoroutine(SetCoinsAfter(smoothTime * 2f, coinsValue));
    }

    private IEnumerator SetCoinsAfter(float time, int coinsValue)
    {
        yield return new WaitForSeconds(time);

        // Example: a coinsValue of 250 with a coinValue of 100 gives i = 2 full coins, and the
        // remainder k = 50 makes a third coin. Their travel times are 0.15, 0.18 and 0.21 s, so
        // they arrive one after another.
        int i = Mathf.FloorToInt((float)coinsValue / coinValue);
        for (int j = 0; j < i; j++)
        {
            GameObject gob = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            gob.transform.position = coinsText.transform.position;
            // Each coin pays out 0.35 s after its travel time, so coin j adds its value 0.5 +
            // 0.03*j seconds after it spawns.
            gob.GetComponent<CoinObject>().SetCoin(coinValue, 0.15f + 0.03f * j, 0.35f);
        }

        int k = coinsValue - i * coinValue;
        if (k > 0)
        {
            GameObject gob = Instantiate(coinPrefab, Vector3.zero, Quaternion.identity, transform);
            gob.transform.position = coinsText.transform.position;
            gob.GetComponent<CoinObject>().SetCoin(k, 0.15f + 0.03f * i, 0.35f);
        }

    }

    /// <summary>
    /// Dodaje cel do panelu.
    /// </summary>
    /// <param name="state">True jeżeli udało się go zdobyć.</param>
    public void SetGoal(bool state, int[] type)
    {
        GameObject goalObj = Instantiate(goals.goalPrefab, Vector3.zero, Quaternion.identity, goals.goalsParent);
        goalObj.transform.SetParent(goals.goalsParent);

        goalObj.GetComponent<GoalDataInPanel>().SetGoal(state, type);
    }

    /// <summary>
    /// Zniszcz cele.
    /// </summary>
    public void RemoveGoals()
    {
        // Destroy takes effect at the end of the frame, so destroying children while iterating
        // them does not disturb the loop.
        foreach (Transform childT in goals.goalsParent)
        {
            Destroy(childT.gameObject);
        }
    }

}
