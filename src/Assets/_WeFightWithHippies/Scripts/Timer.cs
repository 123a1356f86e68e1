/*
 * Shows the countdown for a timed shop or chest held by SaveData and returns to the main menu once
 * it runs out. A non-button timer asks SaveData to reload the shop or chest when enabled. Reload
 * registers button instances with SaveData and passes the remaining seconds, end minus current
 * Unix time, to PrintTimeAndFill. That method updates a slider and a localized label or, at zero,
 * locks the offer and opens "MainMenu". PrintTime is a plainer mm:ss variant that hides the object
 * when time runs out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Timer : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;
    [SerializeField]
    protected bool isButton;
    [SerializeField]
    private Slider slider;
    [SerializeField]
    private OpenScene os;

    public bool isShop;

    private SaveData sd;

    /// <summary>
    /// Button instances skip the reload here and fetch SaveData lazily in Reload instead.
    /// </summary>
    private void OnEnable()
    {
        if (isButton)
            return;
        sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        sd.ReloadShopOrChest();
    }

    /// <summary>
    /// A locked offer sends only the non-button timer back to the main menu; a button timer just
    /// leaves its display unchanged.
    /// </summary>
    public void Reload(bool isShop = false)
    {
        this.isShop = isShop;
        if (sd == null)
        {
            sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        }
        if (isShop)
        {
            if (isButton)
            {
                sd.SetShopButton(gameObject);
            }
            if (sd.GetShop().isUnlocked)
            {
                PrintTimeAndFill((int)(sd.GetShop().endUnixTime - sd.GetShop().currentUnixTime));
            }
            else if (!isButton)
            {
                sd.LockShop();
                os.OpenSceneByName("MainMenu");
            }
        }
        else
        {
            if (isButton)
            {
                sd.SetChestButton(gameObject);
            }
            if (sd.GetChest().isUnlocked)
            {
                PrintTimeAndFill((int)(sd.GetChest().endUnixTime - sd.GetChest().currentUnixTime));
            }
            else if (!isButton)
            {
                sd.LockChest();
                os.OpenSceneByName("MainMenu");
            }
        }
    }

    public void PrintTime(int time)
    {
        if (time <= 0)
        {
            gameObject.SetActive(false);
            return;
        }
        string timeStr = "";
        // TimeSpan.Minutes is only the 0 to 59 component, so 3725 seconds shows as 02:05.
        int minutes = System.TimeSpan.FromSeconds(time).Minutes;
        if (minutes < 10)
        {
            timeStr += "0" + minutes.ToString();
        }
        else
        {
            timeStr += minutes.ToString();
        }
        int secounds = System.TimeSpan.FromSeconds(time).Seconds;
        if (secounds < 10)
        {
            timeStr += ":0" + secounds.ToString();
        }
        else
        {
            timeStr += ":" + secounds.ToString();
        }
        text.text = timeStr;
    }

    /// <summary>
    /// isShop, set by Reload, decides whether the shop or the chest is locked when the time is up.
    /// </summary>
    public void PrintTimeAndFill(int time)
    {
        if (time <= 0)
        {
            os.OpenSceneByName("MainMenu");
            if (sd == null)
            {
                sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
            }
            if (isShop)
            {
                sd.LockShop();
            }
            else
            {
                sd.LockChest();
            }
            return;
        }
        // Traced values: 810 seconds gives 1.0, 405 gives 0.5 and 900 gives about 1.11.
        slider.value = time / 900f * 100f / 90f;
        string timeStr = "";
        int minutes = System.TimeSpan.FromSeconds(time).Minutes;
        // Minutes are not padded but seconds are, so 125 seconds reads "2m 05s".
        timeStr += minutes.ToString() + "m ";
        int secounds = System.TimeSpan.FromSeconds(time).Seconds;
        if (secounds < 10)
        {
            timeStr += "0" + secounds.ToString() + "s";
        }
        else
        {
            timeStr += secounds.ToString() + "s";
        }
        text.gameObject.GetComponent<GetLocation>().SetAndAddText("SpecialOfferForKey", timeStr);
    }

}
