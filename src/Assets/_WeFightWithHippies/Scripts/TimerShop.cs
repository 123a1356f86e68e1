/*
 * Registers as the shop button when isButton is set, then shows the shop's remaining seconds (end
 * minus current Unix time) or hides itself while the shop is locked.
 */
using UnityEngine;

public class TimerShop : Timer
{
    private void Awake()
    {
        SaveData sd = GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>();
        if (isButton)
        {
            sd.SetShopButton(gameObject);
        }
        if (sd.GetShop().isUnlocked)
        {
            PrintTime((int)(sd.GetShop().endUnixTime - sd.GetShop().currentUnixTime));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

}
