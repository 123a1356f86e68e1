/*
 * Fades a canvas group in when enabled and prices extra moves at 45% of the saved coins, rounded
 * down to a multiple of five. BuyMoves takes that price and closes the panel to continue play,
 * while ClosePanel closes it toward the lose screen. Update runs both fades, and once the panel is
 * fully faded out it either grants moves through the grid controller or shows the lose panel, then
 * disables itself.
 */
using UnityEngine;
using TMPro;

public class MoreMovesPanel : MonoBehaviour
{
    /// <summary>
    /// Shared by the fade-in and fade-out, since SmoothDamp keeps its running speed here.
    /// </summary>
    private float velocity = 0;
    [SerializeField] private float smoothTime = 0.1f;
    private bool hasToOpen = false;
    private bool hasToClose = false;
    
    private CanvasGroup cg;
    
    [SerializeField] private TMP_Text coinsText;
    [SerializeField] private GameObject losePanel;
    [SerializeField] private GridController gc;

    private bool closeAndPlay = false;
    
    private int price;

    private void OnEnable()
    {
        hasToOpen = true;

        cg = GetComponent<CanvasGroup>();

        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value = 
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value;
        price = Mathf.RoundToInt(
            GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value * 0.45f);
        // Integer division drops the remainder, so the price rounds down to a multiple of five: 37
        // coins gives 16.65, rounded to 17, then 15.
        price = Mathf.RoundToInt((price / 5) * 5);
            
        coinsText.text = price.ToString();
    }

    private void Update()
    {
        if (hasToOpen)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 1f, ref velocity, smoothTime);

            if (cg.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if (hasToClose)
        {
            cg.alpha = Mathf.SmoothDamp(cg.alpha, 0f, ref velocity, smoothTime);

            if (cg.alpha < 0.01f)
            {
                hasToClose = false;
                if (closeAndPlay)
                {
                    gc.AddMoves();
                    gc.ShowSuprisedAnim();
                }
                else
                {
                    losePanel.SetActive(true);
                    gc.SetCollectedJewelsToMission();
                    gc.SetLoseScreen();
                }
                gameObject.SetActive(false);
            }
        }
    }

    public void ToMainMenu()
    {
        GameObject.FindGameObjectWithTag("Transition").GetComponent<SceneTransition>().SetSceneToOpen("MainMenu",
            false);
    }

    public void BuyMoves()
    {
        // Once closing has started, further clicks return here, so the price is charged only once
        // per fade-out.
        if (hasToClose)
        {
            return;
        }
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().coins.Value -= price;
        hasToClose = true;
        closeAndPlay = true;
    }

    public void ClosePanel()
    {
        hasToClose = true;
    }
}
